// working replacement: INI text parsing into sections of key/value pairs.
using System;
using System.Collections.Generic;
using System.IO;

namespace SharpINI
{
    /// <summary>
    /// Keys of one section; lookups ignore case.
    /// </summary>
    public class INISection : Dictionary<string, string>
    {
        public INISection(string name)
            : base(StringComparer.OrdinalIgnoreCase)
        {
            this.Name = name;
        }

        public string Name { get; }
    }

    /// <summary>
    /// Sections of a file by name; lookups ignore case.
    /// </summary>
    public class INIFile : Dictionary<string, INISection>
    {
        public INIFile()
            : base(StringComparer.OrdinalIgnoreCase)
        {
        }
    }

    public static class INIReader
    {
        /// <summary>
        /// Reads "[Section]" headers and "key=value" lines. Blank lines and lines starting with ';'
        /// or '#' are skipped; keys and values are trimmed, and a value may itself contain '='.
        /// Keys before any header go to a section named "". A repeated key keeps its last value.
        /// </summary>
        public static INIFile ReadINI(string content)
        {
            var file = new INIFile();
            var section = new INISection(string.Empty);
            file[section.Name] = section;

            using (var reader = new StringReader(content ?? string.Empty))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    line = line.Trim();
                    if (line.Length == 0 || line[0] == ';' || line[0] == '#')
                    {
                        continue;
                    }

                    if (line[0] == '[' && line[line.Length - 1] == ']')
                    {
                        var name = line.Substring(1, line.Length - 2).Trim();
                        if (!file.TryGetValue(name, out section))
                        {
                            section = new INISection(name);
                            file[name] = section;
                        }

                        continue;
                    }

                    var separator = line.IndexOf('=');
                    if (separator <= 0)
                    {
                        continue;
                    }

                    section[line.Substring(0, separator).Trim()] = line.Substring(separator + 1).Trim();
                }
            }

            if (file[string.Empty].Count == 0)
            {
                file.Remove(string.Empty);
            }

            return file;
        }
    }
}
