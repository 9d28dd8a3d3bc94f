using System;
using System.Collections.Generic;
using WeldaLor;
using WeldaLorStub;

namespace LibraryExample
{
    // Runs the library's calls on the text given on the command line and prints the results,
    // then sends each word through a WeldaLorHook session with the stand-in server.
    class Program
    {
        static void Main(string[] args)
        {
            string text = string.Join(" ", args);
            Console.WriteLine("OverflowReplace: " + Common.Replace.OverflowReplace(text, 10));
            Console.WriteLine("txtReplace: " + Common.Replace.txtReplace(text));
            Console.WriteLine("ubbReplace: " + Common.Replace.ubbReplace(text));
            string[] locked = new Only.Encryption().Lock(new string[] { text });
            Console.WriteLine("Lock: " + locked[0]);
            Console.WriteLine("Unlock: " + new Only.Encryption().Unlock(locked)[0]);

            WeldaLorServer server = new WeldaLorServer();
            WeldaLorHook hook = new WeldaLorHook("BIG5");
            Queue<byte[]> replies = new Queue<byte[]>();
            hook.OnDataSent = data => replies.Enqueue(server.Receive(data));
            hook.OnMessageReceived = msg => Console.WriteLine("received: " + msg);
            foreach (string word in args)
            {
                hook.SendMessage(word);
                while (replies.Count > 0)
                    hook.ReceiveData(replies.Dequeue());
            }
        }
    }
}
