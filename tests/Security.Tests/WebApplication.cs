/*
 * Shared xUnit fixture for the web tests. It finds the repository root, runs the start script once
 * before the web tests and its stop mode after them, and gives the tests a blocking HTTP client
 * for the local server. It also provides helpers that replay ASP.NET postbacks and read values out
 * of the returned HTML.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace Security.Tests
{
    // Starts the web application with start-web.sh for the tests of the "web" collection, and posts its forms.
    public class WebApplication : IDisposable
    {
        public static readonly string Root = FindRoot();
        public static readonly string RunDir = Path.Combine(Root, ".web");
        public const string Password = "PFX_PASSWORD_PLACEHOLDER";
        public const string JanePfx = "E:\\\\Domain\\\\Zenleno\\\\JANEDOE-ENCRY.pfx";
        readonly HttpClient client = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:8080/") };

        public WebApplication()
        {
            Bash("bash start-web.sh");
        }

        public void Dispose()
        {
            Bash("bash start-web.sh stop");
        }

        static string FindRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test binaries until a directory holds Security.slnx; if none does,
            // GetDirectoryName ends at null and Path.Combine throws.
            while (!File.Exists(Path.Combine(dir, "Security.slnx")))
                dir = Path.GetDirectoryName(dir);
            return dir;
        }

        public static string Bash(string command)
        {
            ProcessStartInfo info = new ProcessStartInfo("bash", "-c \"" + command + "\"")
            {
                WorkingDirectory = Root, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
            };
            using (Process process = Process.Start(info))
            {
                string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                process.WaitForExit();
                // Fails the test on any nonzero exit, showing the command and its combined output.
                Assert.True(process.ExitCode == 0, command + ": " + output);
                return output;
            }
        }

        public HttpResponseMessage Get(string page)
        {
            return client.GetAsync(page).Result;
        }

        // Gets the page, then posts its form back with its hidden fields, the given values and the button's name.
        public HttpResponseMessage PostBack(string page, string button, params string[] namesAndValues)
        {
            string html = Get(page).Content.ReadAsStringAsync().Result;
            // Picks up only hidden inputs whose attributes are written in the order type, name,
            // id, value, such as view state. Their values are HTML-decoded so they post back
            // exactly as the page sent them.
            Dictionary<string, string> form = Regex.Matches(html, "<input type=\"hidden\" name=\"([^\"]+)\" id=\"[^\"]*\" value=\"([^\"]*)\"")
                .Cast<Match>().ToDictionary(m => m.Groups[1].Value, m => WebUtility.HtmlDecode(m.Groups[2].Value));
            // Arguments come in name, value pairs, and a pair overrides any hidden field of the
            // same name.
            for (int i = 0; i < namesAndValues.Length; i += 2)
                form[namesAndValues[i]] = namesAndValues[i + 1];
            // Posting the button's name is how the page tells which button was clicked.
            form[button] = button;
            return client.PostAsync(page, new FormUrlEncodedContent(form)).Result;
        }

        public static string Html(HttpResponseMessage response)
        {
            return response.Content.ReadAsStringAsync().Result;
        }

        // The text of a TextBox or Label in the page.
        public static string Value(string html, string id)
        {
            Match tag = Regex.Match(html, "<(\\w+)[^>]* id=\"" + id + "\"[^>]*>");
            Assert.True(tag.Success, id + " not in the page");
            // An input's text is its value attribute; any other element's text is everything up to
            // the first matching closing tag after it.
            string text = tag.Groups[1].Value == "input" ? Regex.Match(tag.Value, "value=\"([^\"]*)\"").Groups[1].Value
                : html.Substring(tag.Index + tag.Length, html.IndexOf("</" + tag.Groups[1].Value + ">", tag.Index) - tag.Index - tag.Length);
            // Leading line breaks are dropped because a rendered textarea begins with one.
            return WebUtility.HtmlDecode(text).TrimStart('\r', '\n');
        }

        public string PostJson(string url, string json)
        {
            HttpResponseMessage response = client.PostAsync(url, new StringContent(json, Encoding.UTF8, "application/json")).Result;
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            // Page methods answer with {"d": ...}. This takes the string inside and unescapes its
            // forward slashes, leaving other JSON escapes as they are.
            return Regex.Match(Html(response), "^\\{\"d\":\"(.*)\"\\}$").Groups[1].Value.Replace("\\u002f", "/").Replace("\\/", "/");
        }
    }

    /// <summary>
    /// Binds the fixture to the web collection, so its tests share one server and do not run in
    /// parallel with one another.
    /// </summary>
    [CollectionDefinition("web")]
    public class WebCollection : ICollectionFixture<WebApplication> { }
}
