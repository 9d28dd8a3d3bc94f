/*
 * Static helpers that turn user text into HTML fragments: shortening with a trailing ellipsis,
 * escaping with whitespace turned into markup, and a UBB pass that escapes first and then converts
 * bracket tags and bare http links into anchors. ubbReplace repeats txtReplace's escaping before
 * any tag conversion, so the tag patterns run on text whose angle brackets and quotes are already
 * entities. UrlTagReplace is the match evaluator for url tags. No state is shared between calls.
 */
using System;

namespace Common
{
    public class Replace
    {
        #region 将大于num部分的字符串自动去掉，并加上“ . . .”
        /// <summary>
        /// 将大于num部分的字符串自动去掉，并加上“ . . .”
        /// </summary>
        /// <param name="str">需要处理的字符串</param>
        /// <param name="num">需要处理的长度</param>
        public static string OverflowReplace(string str, int num)
        {
            // Only strings longer than num are cut, so a length equal to num comes back unchanged;
            // for example "abcdef" with num 4 gives "abcd . . .".
            if (str.Length > num)
            {
                str = str.Substring(0, num);
                return str + " . . .";
            }
            else
            {
                return str;
            }
        }
        #endregion

        #region 过滤敏感字符
        /// <summary>
        /// 过滤敏感字符
        /// </summary>
        /// <param name="strInput">要过滤的字符串</param>
        /// <returns>已过滤的字符串</returns>
        public static string txtReplace(string strInput)
        {
            //先过滤特殊HTML字符
            strInput = System.Text.RegularExpressions.Regex.Replace(strInput, "&", "&amp;");
            // "&" is escaped before this step so the ampersands these entities add are not escaped
            // again: "<" ends as "&lt;", not "&amp;lt;".
            strInput = System.Text.RegularExpressions.Regex.Replace(strInput, "<", "&lt;");
            strInput = System.Text.RegularExpressions.Regex.Replace(strInput, ">", "&gt;");
            strInput = System.Text.RegularExpressions.Regex.Replace(strInput, "'", "&#39;");
            strInput = System.Text.RegularExpressions.Regex.Replace(strInput, "\"", "&#34;");

            //再进替换HTML语言
            strInput = System.Text.RegularExpressions.Regex.Replace(strInput, @"\n", "<br>");
            // \040 is the octal escape for a space, so every single space becomes its own &nbsp;;
            // the "<br>" added just above contains no space and is left intact.
            strInput = System.Text.RegularExpressions.Regex.Replace(strInput, @"\040", "&nbsp;");
            strInput = System.Text.RegularExpressions.Regex.Replace(strInput, @"\t", "&nbsp;&nbsp;&nbsp;&nbsp;");

            return strInput;
        }
        #endregion

        #region UBB代码转换
        /// <summary>
        /// UBB代码转换
        /// </summary>
        /// <param name="strInput">要过滤的字符串</param>
        /// <returns>已过滤的字符串</returns>
        public static string ubbReplace(string strInput)
        {
            //先过滤特殊HTML字符
            strInput = System.Text.RegularExpressions.Regex.Replace(strInput, "&", "&amp;");
            strInput = System.Text.RegularExpressions.Regex.Replace(strInput, "<", "&lt;");
            strInput = System.Text.RegularExpressions.Regex.Replace(strInput, ">", "&gt;");
            strInput = System.Text.RegularExpressions.Regex.Replace(strInput, "'", "&#39;");
            strInput = System.Text.RegularExpressions.Regex.Replace(strInput, "\"", "&#34;");

            //再进替换HTML语言
            strInput = System.Text.RegularExpressions.Regex.Replace(strInput, @"\n", "<br>");
            strInput = System.Text.RegularExpressions.Regex.Replace(strInput, @"\040", "&nbsp;");
            strInput = System.Text.RegularExpressions.Regex.Replace(strInput, @"\t", "&nbsp;&nbsp;&nbsp;&nbsp;");

            // The body excludes '[', so only innermost tags convert, and pattern order matters:
            // "[b][i]x[/i][/b]" becomes "[b]<i>x</i>[/b]" here, and the bold pass then matches
            // because its body no longer holds a '['.
            strInput = System.Text.RegularExpressions.Regex.Replace(strInput, @"(?:\[i\])(?<body>[^\[]+)(?:\[/i\])",
                        "<i>${body}</i>", System.Text.RegularExpressions.RegexOptions.IgnoreCase);


            strInput = System.Text.RegularExpressions.Regex.Replace(strInput, @"(?:\[b\])(?<body>[^\[]+)(?:\[/b\])",
                     "<b>${body}</b>", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            strInput = System.Text.RegularExpressions.Regex.Replace(strInput, @"(?:\[u\])(?<body>[^\[]+)(?:\[/u\])",
                      "<u>${body}</u>", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            // The body is handed to UrlTagReplace, which decides whether it becomes a link.
            strInput = System.Text.RegularExpressions.Regex.Replace(strInput, @"(?:\[url\])(?<body>[^\[]+)(?:\[/url\])",
                  UrlTagReplace, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            strInput = System.Text.RegularExpressions.Regex.Replace(strInput, @"(?:\[email\])(?<body>[^\[]+)(?:\[/email\])",
                      "<a href=\"mailto:${body}\">${body}</a>", System.Text.RegularExpressions.RegexOptions.IgnoreCase);


            strInput = System.Text.RegularExpressions.Regex.Replace(strInput, "^(http://[A-Za-z0-9\\./=\\?%\\-&_~`@´:+!]+)", "<a href=\"$1\" target=\"_blank\">$1</a>",System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            strInput = System.Text.RegularExpressions.Regex.Replace(strInput, "(http://[A-Za-z0-9\\./=\\?%\\-&_~`@´:+!]+)$", "<a target=_blank href=$1>$1</a>",System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            // The lookbehind skips addresses right after '>', '=' or '"', which is where earlier
            // passes placed them, so they are not wrapped twice; it also needs a preceding
            // character, leaving position 0 to the first pass.
            strInput = System.Text.RegularExpressions.Regex.Replace(strInput, "(?<=[^>=\"])(http://[A-Za-z0-9\\./=\\?%\\-&_~`@´:+!]+)", "<a target=_blank href=$1>$1</a>",System.Text.RegularExpressions.RegexOptions.IgnoreCase);

            return strInput;
        }

        private static string UrlTagReplace(System.Text.RegularExpressions.Match m)
        {
            string url = m.Groups["body"].Value;
            int colon = url.IndexOf(':');
            // A colon counts as a scheme separator only when no '/', '?' or '#' comes before it,
            // so "a.com/x:y" is linked as is, while "mailto:a" has scheme "mailto" and the tag is
            // kept as literal text.
            if (colon >= 0 && url.IndexOfAny(new char[] { '/', '?', '#' }, 0, colon) < 0)
            {
                string scheme = url.Substring(0, colon);
                if (!string.Equals(scheme, "http", StringComparison.OrdinalIgnoreCase)
                    && !string.Equals(scheme, "https", StringComparison.OrdinalIgnoreCase)
                    && !string.Equals(scheme, "ftp", StringComparison.OrdinalIgnoreCase))
                {
                    return m.Value;
                }
            }
            return "<a href=\"" + url + "\" target=\"_blank\">" + url + "</a>";
        }
        #endregion

        public Replace()
        {

        }
    }
}
