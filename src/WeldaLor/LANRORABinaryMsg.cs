/*
 * Frames and unframes a binary message made of a 6-byte prefix, a header and a body. Byte 0 is 0,
 * byte 1 is the header size counting the 6-byte prefix, and bytes 2 to 5 hold the body size as a
 * big-endian integer. The constructors parse this layout into FHeader and FBody and set FIsInvalid
 * when the input does not fit. AsBuffer rebuilds the same layout. The static and protected helpers
 * convert between integers and big-endian byte runs for this class and its subclasses.
 */
using System;
using System.Text;

namespace WeldaLor
{
    class LANRORABinaryMsg
    {
        protected bool FIsInvalid;
        /// <summary>
        /// The getter returns dash-separated hex, while the setter encodes text with code page 950,
        /// so a value set here does not read back unchanged.
        /// </summary>
        public String Header
        {
            get { return BitConverter.ToString(FHeader); }
            set { FHeader = Encoding.GetEncoding(950).GetBytes(value); }
        }
        public String Body
        {
            get { return BitConverter.ToString(FBody); }
            set { FBody = Encoding.GetEncoding(950).GetBytes(value); }
        }
        public bool IsInvalid { get { return FIsInvalid; } set { FIsInvalid = value; } }

        protected byte[] FHeader = new byte[0];
        protected byte[] FBody = new byte[0];

        //Constructor for start new message
        public LANRORABinaryMsg()
        {
            FIsInvalid = false;
        }

        //Constructor for message 
        public LANRORABinaryMsg(String msg)
        {
            // The message stays invalid unless every check below passes.
            FIsInvalid = true;

            byte[] temp = Encoding.GetEncoding(950).GetBytes(msg);
            if (temp.Length < 6) return;
            if (temp[0] != 0) return;

            Int32 headersize = GetIntegerFromBuffer(temp, 1, 1);
            Int32 bodysize = GetIntegerFromBuffer(temp, 2, 4);
            // Example: 00 0A 00 00 00 03 with 7 more bytes gives a header size of 10 and a body
            // size of 3, so 13 bytes are needed.
            if (temp.Length < headersize + bodysize) return;

            // The header size counts the 6-byte prefix, so anything smaller would give a negative
            // header length.
            if (headersize < 6) return;
            FHeader = new byte[headersize - 6];
            Buffer.BlockCopy(temp, 6, FHeader, 0, headersize - 6);

            FBody = new byte[bodysize];
            Buffer.BlockCopy(temp, headersize, FBody, 0, bodysize);

            FIsInvalid = false;
        }

        //Constructor for receive message
        public LANRORABinaryMsg(byte[] msgbuf)
        {
            FIsInvalid = true;
            if (msgbuf.Length < 6) return;
            if (msgbuf[0] != 0) return;

            Int32 headersize = GetIntegerFromBuffer(msgbuf, 1, 1);
            Int32 bodysize = GetIntegerFromBuffer(msgbuf, 2, 4);
            // A 4-byte size with its top bit set comes back negative from GetIntegerFromBuffer.
            if (bodysize < 0) return;
            // The long cast keeps this sum from wrapping.
            if (msgbuf.Length < (long)headersize + bodysize) return;

            if (headersize < 6) return;
            FHeader = new byte[headersize - 6];
            Buffer.BlockCopy(msgbuf, 6, FHeader, 0, headersize - 6);

            FBody = new byte[bodysize];
            Buffer.BlockCopy(msgbuf, headersize, FBody, 0, bodysize);

            FIsInvalid = false;

        }



        //Convert Message to Buffer for sending
        public byte[] AsBuffer()
        {
            byte[] buf = new Byte[6 + FHeader.Length + FBody.Length];
            buf[0] = 0; //first byte = message 0x00 for LANRORA
            // The stored header size includes the 6-byte prefix, matching what the constructors
            // subtract.
            buf[1] = (byte)(FHeader.Length + 6); //second byte = header size
            Buffer.BlockCopy(GenerateInBuffer(FBody.Length, 4), 0, buf, 2, 4); //3th to 6th bytes = body size
            Buffer.BlockCopy(FHeader, 0, buf, 6, FHeader.Length); //the heder field
            Buffer.BlockCopy(FBody, 0, buf, 6 + FHeader.Length, FBody.Length); //the body field

            return buf;
        }

        //Convert Message to String for showing
        public override string ToString()
        {
            return BitConverter.ToString(AsBuffer());
        }

        //To get Integer in input message buffer
        //The representation of Integer in message buffer is big-endian
        //Index and Size are refered to the buffer in memory.
        public static Int32 GetIntegerFromBuffer(byte[] msgbuf, int index, int size)
        {
            Int32 ret = 0;
            if (size > 0)
            {
                // At most 4 bytes are read, because the result is an Int32.
                size = Math.Min(4, size);
                byte[] temp1 = new byte[size];
                Buffer.BlockCopy(msgbuf, index, temp1, 0, size);

                //reverse the bytes order for Intel representation
                Byte[] temp2 = new Byte[temp1.Length];
                // Reverses the big-endian bytes into the little-endian order that BitConverter
                // reads on common hosts.
                for (int i = 0; i < temp1.Length; i++) temp2[i] = temp1[temp1.Length - i - 1];

                temp1 = temp2;
                if (size < 4)
                {
                    //if size is less than 4 then fill zero for conversion
                    Byte[] temp3 = new Byte[4];
                    // Example: bytes 01 02 become 02 01 and are padded to 02 01 00 00, which reads
                    // as 258.
                    Buffer.BlockCopy(temp2, 0, temp3, 0, size);
                    temp1 = temp3;
                }
                ret = BitConverter.ToInt32(temp1, 0);
            }
            return ret;
        }

        //Convert an Integer to Byte[] with given size
        //The representation of Integer in message buffer is big-endian
        protected byte[] GenerateInBuffer(int value, int size)
        {
            Byte[] ret = new Byte[size];
            Byte[] temp = BitConverter.GetBytes(value);
            // Example: value 258 with size 2 gives 01 02; a size above 4 leaves the result all
            // zeros.
            if (size <= temp.Length)
            {
                for (int i = 0; i < size; i++)
                {
                    ret[i] = temp[size - i - 1];
                }
            }
            return ret;
        }
        //To write buffer into buffer at given index
        public void WriteBufferToBuffer(byte[] sBuf, ref byte[] dBuf, int index)
        {
            // Grows the destination to fit, keeping its old bytes, and then overwrites starting at
            // the given index.
            if (dBuf.Length < sBuf.Length + index)
            {
                byte[] newBuf = new byte[sBuf.Length + index];
                Buffer.BlockCopy(dBuf, 0, newBuf, 0, dBuf.Length);
                dBuf = newBuf;
            }
            Buffer.BlockCopy(sBuf, 0, dBuf, index, sBuf.Length);
        }

    }
}
