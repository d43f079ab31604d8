using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace bioPDF.Configuration
{
    /// <summary>
    /// Reads a settings file of [Section] headers and key=value lines. Lines before the first
    /// header form the null section. Section and key names match regardless of case.
    /// </summary>
    public class ConfigurationFile
    {
        private Dictionary<string, string> _NullSection;
        private readonly Dictionary<string, Dictionary<string, string>> _Sections = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        public string FileName { get; set; }

        /// <summary>
        /// The encoding used by Load. When it is not set the file is read as UTF-8, which is how
        /// File.WriteAllText writes the job .ini files.
        /// </summary>
        public Encoding Encoding { get; set; }

        public void Load()
        {
            _Sections.Clear();
            var section = _NullSection = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            foreach (var rawLine in File.ReadAllLines(FileName, Encoding ?? Encoding.UTF8))
            {
                var line = rawLine.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    var name = line.Substring(1, line.Length - 2).Trim();
                    if (!_Sections.TryGetValue(name, out section))
                        _Sections[name] = section = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    continue;
                }

                var sep = line.IndexOf('=');
                if (sep > 0)
                    section[line.Substring(0, sep).Trim()] = line.Substring(sep + 1);
            }
        }

        /// <summary>
        /// Returns the value of key in section, or defaultValue when either is not there. A null
        /// section reads the lines before the first header.
        /// </summary>
        public string ReadSetting(string section, string key, string defaultValue)
        {
            Dictionary<string, string> values = _NullSection;
            if (section != null)
                _Sections.TryGetValue(section, out values);

            string value;
            if (values != null && values.TryGetValue(key, out value))
                return value;

            return defaultValue;
        }
    }
}
