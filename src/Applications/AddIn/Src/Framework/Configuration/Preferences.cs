using System.Collections.Generic;
using System.IO;

namespace Autodesk.DataManagement.Addin.Framework.Configuration
{
    /// <summary>
    /// Named values kept in a file, a "name=value" line each.
    /// </summary>
    public class Preferences
    {
        /// <summary>
        /// Holds the last value read per name until Save writes it back.
        /// </summary>
        private readonly string _path;
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        public Preferences(string path)
        {
            _path = path;
            if (File.Exists(path))
            {
                foreach (string line in File.ReadAllLines(path))
                {
                    int separator = line.IndexOf('=');
                    // Lines with no '=' or an empty name before it are skipped. When a name
                    // repeats, the later line wins.
                    if (separator > 0)
                    {
                        // Only the first '=' splits, so a value may contain '='. Name and value
                        // are both trimmed.
                        _values[line.Substring(0, separator).Trim()] = line.Substring(separator + 1).Trim();
                    }
                }
            }
        }

        /// <summary>
        /// The value of the name; null when absent.
        /// </summary>
        public string this[string name]
        {
            get
            {
                string value;
                return _values.TryGetValue(name, out value) ? value : null;
            }
        }

        /// <summary>
        /// Writes the values back to the file.
        /// </summary>
        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, string> pair in _values)
            {
                // Lines skipped on load are not written back, and the line order follows the
                // dictionary.
                lines.Add(pair.Key + "=" + pair.Value);
            }
            File.WriteAllLines(_path, lines);
        }
    }

    public static class VdfExtension
    {
        public static class Preferences
        {
            /// <summary>
            /// Whether the add-in logs in by itself at start; false when absent.
            /// </summary>
            public static bool IsAutoLogin(Configuration.Preferences preferences)
            {
                bool value;
                // A missing name gives null, which TryParse rejects, so false. "True" parses
                // regardless of case.
                return bool.TryParse(preferences["AutoLogin"], out value) && value;
            }
        }
    }
}
