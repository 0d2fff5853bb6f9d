using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace WordUtility
{
    /// <summary>
    /// Reads and writes an ini file. dictionary holds the file's entries in file order, keyed
    /// "[section]key"; a key repeated in its section is keyed "[section]key~2", "[section]key~3"
    /// and so on. Section and key names match in any case. A missing file reads as empty.
    /// </summary>
    public class IniFile
    {
        public Dictionary<string, string> dictionary = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly string path;
        private readonly List<string> lines = new List<string>();

        public IniFile(string path, string commentDelimiter)
        {
            this.path = path;
            if (File.Exists(path))
                lines.AddRange(File.ReadAllLines(path));
            string section = "";
            foreach (string line in lines)
            {
                string text = line.Trim();
                if (text == "" || (commentDelimiter != "" && text.StartsWith(commentDelimiter)))
                    continue;
                if (text.StartsWith("[") && text.EndsWith("]"))
                {
                    section = text.Substring(1, text.Length - 2).Trim();
                    continue;
                }
                int equals = text.IndexOf('=');
                if (equals < 0)
                    continue;
                string key = "[" + section + "]" + text.Substring(0, equals).Trim();
                string name = key;
                for (int count = 2; dictionary.ContainsKey(name); count++)
                    name = key + "~" + count;
                dictionary.Add(name, text.Substring(equals + 1).Trim());
            }
        }

        public string GetValue(string section, string key, string defaultValue = "")
        {
            string value;
            return dictionary.TryGetValue("[" + section + "]" + key, out value) ? value : defaultValue;
        }

        /// <summary>
        /// Every value of a key that may be repeated, in file order; empty when there is none.
        /// </summary>
        public string[] GetAllValues(string section, string key)
        {
            string name = "[" + section + "]" + key;
            return dictionary.Where(item => string.Equals(item.Key, name, StringComparison.OrdinalIgnoreCase) || item.Key.StartsWith(name + "~", StringComparison.OrdinalIgnoreCase))
                .Select(item => item.Value).ToArray();
        }

        /// <summary>
        /// Sets key=value in the section on disk, adding the key after the section's last entry,
        /// or the section at the end of the file.
        /// </summary>
        public void Write(string key, string value, string section)
        {
            int sectionLine = lines.FindIndex(line => string.Equals(line.Trim(), "[" + section + "]", StringComparison.OrdinalIgnoreCase));
            if (sectionLine < 0)
            {
                lines.Add("[" + section + "]");
                sectionLine = lines.Count - 1;
            }
            int insertAt = sectionLine + 1, found = -1;
            for (int i = sectionLine + 1; i < lines.Count && !lines[i].Trim().StartsWith("["); i++)
            {
                string text = lines[i].Trim();
                int equals = text.IndexOf('=');
                if (equals > 0 && string.Equals(text.Substring(0, equals).Trim(), key, StringComparison.OrdinalIgnoreCase))
                {
                    found = i;
                    break;
                }
                if (text != "")
                    insertAt = i + 1;
            }
            if (found >= 0)
                lines[found] = key + "=" + value;
            else
                lines.Insert(insertAt, key + "=" + value);
            File.WriteAllLines(path, lines);
            dictionary["[" + section + "]" + key] = value;
        }
    }
}
