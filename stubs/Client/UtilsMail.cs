// Stand-in for the client's mail utilities (PELDEBEX.Utils.Mail, absent): plain text of an HTML body and
// a single-part MHT file holding a body.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace PELDEBEX.Utils.Mail
{
    public static class HtmlUtils
    {
        public static string GetInnerText(string html)
        {
            if (html == null)
            {
                return null;
            }
            string text = Regex.Replace(html, @"<(script|style)[^>]*>.*?</\1>", string.Empty, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            text = Regex.Replace(text, @"<br\s*/?>|</p>", Environment.NewLine, RegexOptions.IgnoreCase);
            text = Regex.Replace(text, "<[^>]+>", string.Empty);
            return WebUtility.HtmlDecode(text).Trim();
        }
    }

    public static class MhtUtils
    {
        // Writes the text as an HTML body into a new .mht file in the folder and returns the file's path.
        public static string ConvertHtmlBodyToMhtFile(string body, string folder)
        {
            const string boundary = "----=_NextPart_PELDEBEX";
            string path = Path.Combine(folder, Guid.NewGuid().ToString("N") + ".mht");
            var mht = new StringBuilder()
                .AppendLine("MIME-Version: 1.0")
                .AppendLine($"Content-Type: multipart/related; boundary=\"{boundary}\"; type=\"text/html\"")
                .AppendLine()
                .AppendLine("--" + boundary)
                .AppendLine("Content-Type: text/html; charset=\"utf-8\"")
                .AppendLine("Content-Transfer-Encoding: 8bit")
                .AppendLine()
                .AppendLine("<html><body><pre>" + WebUtility.HtmlEncode(body) + "</pre></body></html>")
                .AppendLine("--" + boundary + "--");
            File.WriteAllText(path, mht.ToString(), Encoding.UTF8);
            return path;
        }
    }
}
