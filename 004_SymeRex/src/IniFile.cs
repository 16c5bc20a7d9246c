/*
 * Loads an INI file once into a case-insensitive dictionary keyed by the section and the key
 * joined with a newline. Lookups are answered from that dictionary, with an empty string for
 * anything missing.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace SymeRex
{
    /// <summary>
    /// Reads a Windows INI file ([section], key=value, ';' comments); names ignore case.
    /// </summary>
    public class IniFile
    {
        private readonly Dictionary<string, string> hodnoty = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public IniFile(string path)
        {
            string section = "";
            foreach (string radek in File.ReadAllLines(path))
            {
                string line = radek.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                }
                else if (!line.StartsWith(";") && line.Contains("="))
                {
                    // A newline cannot occur inside a line from ReadAllLines, so ("a","bc") and
                    // ("ab","c") stay distinct keys. Keys that come before any section header fall
                    // under section "".
                    string key = section + "\n" + line.Substring(0, line.IndexOf('=')).Trim();
                    // Only the first value of a key repeated within a section is kept.
                    if (!hodnoty.ContainsKey(key))
                    {
                        hodnoty[key] = line.Substring(line.IndexOf('=') + 1).Trim();
                    }
                }
            }
        }

        /// <summary>
        /// The value of key in section, "" when there is none.
        /// </summary>
        public string Read(string key, string section)
        {
            string value;
            return hodnoty.TryGetValue(section + "\n" + key, out value) ? value : "";
        }
    }
}
