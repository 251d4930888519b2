// Stand-in for the maker's library (not available here): written from what CALRIRIX.Business calls.
using System;
using System.Collections.Generic;

namespace CALRIRIX.GeneralFunctionLibrary.ConfigDatabase
{
    /// <summary>
    /// The user's configuration options, by section and key.
    /// </summary>
    public interface IConfigDatabase
    {
        /// <summary>The stored value, or null when the option was never set.</summary>
        string ConfigDBGetOption(string section, string key);

        void ConfigDBSetOption(string section, string key, string value);
    }

    /// <summary>
    /// The host's configuration database, held in memory for the life of the process. Section and
    /// key names are compared without regard to case.
    /// </summary>
    public sealed class ConfigDatabase : IConfigDatabase
    {
        private static readonly ConfigDatabase _instance = new ConfigDatabase();

        private readonly Dictionary<string, Dictionary<string, string>> _sections =
            new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        private ConfigDatabase()
        {
        }

        public static ConfigDatabase Instance
        {
            get { return _instance; }
        }

        public string ConfigDBGetOption(string section, string key)
        {
            lock (_sections)
            {
                Dictionary<string, string> options;
                string value;
                if (_sections.TryGetValue(section ?? string.Empty, out options)
                    && options.TryGetValue(key ?? string.Empty, out value))
                    return value;
                return null;
            }
        }

        public void ConfigDBSetOption(string section, string key, string value)
        {
            lock (_sections)
            {
                Dictionary<string, string> options;
                if (!_sections.TryGetValue(section ?? string.Empty, out options))
                {
                    options = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    _sections.Add(section ?? string.Empty, options);
                }
                options[key ?? string.Empty] = value;
            }
        }
    }
}
