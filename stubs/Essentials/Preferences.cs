// Stand-in for Xamarin.Essentials.Preferences (the served package throws off a phone): the values
// are kept in an XML file under the user's Personal folder, so they stay across restarts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        static readonly object _lock = new object();
        static Dictionary<string, string> _values;

        static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.DoNotVerify), ".xamarin.essentials", "preferences.xml");

        public static string Get(string key, string defaultValue)
        {
            lock (_lock)
            {
                return Values().TryGetValue(key, out var value) ? value : defaultValue;
            }
        }

        /// <summary>
        /// Stores the value and writes the file; a null value removes the key.
        /// </summary>
        public static void Set(string key, string value)
        {
            lock (_lock)
            {
                if (value == null)
                    Values().Remove(key);
                else
                    Values()[key] = value;

                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                new XElement("map", _values.Select(v => new XElement("string", new XAttribute("name", v.Key), v.Value))).Save(FilePath);
            }
        }

        static Dictionary<string, string> Values()
        {
            if (_values == null)
            {
                _values = File.Exists(FilePath)
                    ? XElement.Load(FilePath).Elements("string").ToDictionary(e => (string)e.Attribute("name"), e => e.Value)
                    : new Dictionary<string, string>();
            }
            return _values;
        }
    }
}
