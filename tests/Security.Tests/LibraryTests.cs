/*
 * Checks the Common.Replace text-to-HTML helpers and the Only.Encryption string-array lock. It
 * then runs the LibraryExample program under mono and searches its standard output.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Security.Tests
{
    public class LibraryTests
    {
        [Fact]
        public void OverflowReplaceCutsLongTextOnly()
        {
            // Text longer than the limit is cut to that many characters and has " . . ." appended;
            // shorter text is returned unchanged.
            Assert.Equal("abcde . . .", Common.Replace.OverflowReplace("abcdefgh", 5));
            Assert.Equal("abc", Common.Replace.OverflowReplace("abc", 5));
        }

        [Fact]
        public void TxtReplaceTurnsTextIntoHtml()
        {
            // Markup characters become entities, a newline becomes <br>, a space becomes one
            // &nbsp; and a tab becomes four.
            Assert.Equal("&lt;a&gt;&amp;&#39;&#34;<br>x&nbsp;y&nbsp;&nbsp;&nbsp;&nbsp;z",
                Common.Replace.txtReplace("<a>&'\"\nx y\tz"));
        }

        [Fact]
        public void UbbReplaceTurnsTagsAndLinksIntoHtml()
        {
            Assert.Equal("<b>B</b><i>I</i><u>U</u><a href=\"https://a.example/p\" target=\"_blank\">https://a.example/p</a>"
                + "<a href=\"mailto:m@a.example\">m@a.example</a>",
                Common.Replace.ubbReplace("[b]B[/b][i]I[/i][u]U[/u][url]https://a.example/p[/url][email]m@a.example[/email]"));
            Assert.Equal("<a href=\"http://a.example\" target=\"_blank\">http://a.example</a>",
                Common.Replace.ubbReplace("http://a.example"));
            // A javascript: address is left as the raw tag rather than turned into a link.
            Assert.Equal("[url]javascript:alert(1)[/url]", Common.Replace.ubbReplace("[url]javascript:alert(1)[/url]"));
        }

        [Fact]
        public void LockAndUnlockRoundTrip()
        {
            string[] locked = new Only.Encryption().Lock(new[] { "first", "第二" });
            Assert.NotEqual("first", locked[0]);
            Assert.Equal(new[] { "first", "第二" }, new Only.Encryption().Unlock(locked));
        }

        [Fact]
        public void EmptyArraysThrowWithTheirMessage()
        {
            // Empty input throws a plain Exception, and each direction has its own message.
            Assert.Equal("要加密的字符数据不能为空！", Assert.Throws<Exception>(() => new Only.Encryption().Lock(new string[0])).Message);
            Assert.Equal("要解密的字符数据不能为空！", Assert.Throws<Exception>(() => new Only.Encryption().Unlock(new string[0])).Message);
        }

        [Fact]
        public void UnlockKeepsNonBase64AndEmptiesWhatItsKeyDoesNotDecrypt()
        {
            // Text that is not Base64 comes back unchanged, while Base64 that the key cannot
            // decrypt comes back empty.
            Assert.Equal(new[] { "not base64!", "" }, new Only.Encryption().Unlock(new[] { "not base64!", "AAAAAAAAAAA=" }));
        }

        [Fact]
        public void ExampleProgramPrintsTheResultsAndTheSession()
        {
            // The example gets two arguments: ubbReplace shows them joined by &nbsp; and Unlock
            // shows them joined by a space, while each one is echoed on its own line in order.
            ProcessStartInfo info = new ProcessStartInfo("mono", "LibraryExample.exe [b]bold[/b] 中文")
            {
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory, UseShellExecute = false, RedirectStandardOutput = true
            };
            string output;
            using (Process example = Process.Start(info))
            {
                output = example.StandardOutput.ReadToEnd();
                example.WaitForExit();
            }
            Assert.Contains("ubbReplace: <b>bold</b>&nbsp;中文", output);
            Assert.Contains("Unlock: [b]bold[/b] 中文", output);
            Assert.Contains("received: echo: [b]bold[/b]" + Environment.NewLine + "received: echo: 中文", output);
        }
    }
}
