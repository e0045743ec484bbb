// Stand-in for the client's language service (PELDEBEX.Client.Language, absent): texts come from the
// key=text file Language.txt next to the assembly; an unknown key gives an empty string.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace PELDEBEX.Client.Language
{
    public delegate void LanguageChangedDlg(object sender, string languageCode);

    public static class LanguageService
    {
        private const string FileName = "Language.txt";

        private static readonly object s_lock = new object();
        private static Dictionary<string, string> s_texts;

        public static event LanguageChangedDlg LanguageChanged;

        public static string ProductName => GetString("PRODUCT_NAME");

        public static string GetString(string key)
        {
            if (key == null)
            {
                return string.Empty;
            }
            return Texts.TryGetValue(key, out string text) ? text : string.Empty;
        }

        public static string GetString(string key, params object[] args)
        {
            string text = GetString(key);
            if (text.Length == 0 || args == null || args.Length == 0)
            {
                return text;
            }
            try
            {
                return string.Format(text, args);
            }
            catch (FormatException)
            {
                return text;
            }
        }

        // Replaces the texts by those of another file (a language switch) and tells the listeners.
        public static void Load(string path, string languageCode)
        {
            Dictionary<string, string> texts = Read(path);
            lock (s_lock)
            {
                s_texts = texts;
            }
            LanguageChanged?.Invoke(null, languageCode);
        }

        private static Dictionary<string, string> Texts
        {
            get
            {
                lock (s_lock)
                {
                    if (s_texts == null)
                    {
                        string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileName);
                        if (!File.Exists(path))
                        {
                            path = Path.Combine(Path.GetDirectoryName(typeof(LanguageService).Assembly.Location) ?? ".", FileName);
                        }
                        s_texts = File.Exists(path) ? Read(path) : new Dictionary<string, string>();
                    }
                    return s_texts;
                }
            }
        }

        // key=text per line; '#' starts a comment line; "\n" in a text is a line break.
        private static Dictionary<string, string> Read(string path)
        {
            var texts = new Dictionary<string, string>(StringComparer.Ordinal);
            foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
            {
                int pos = line.IndexOf('=');
                if (pos > 0 && !line.TrimStart().StartsWith("#"))
                {
                    texts[line.Substring(0, pos).Trim()] = line.Substring(pos + 1).Replace("\\n", Environment.NewLine);
                }
            }
            return texts;
        }
    }
}
