/*
 * Keeps license settings as child elements of a QLM element under the RTConfig root of an XML file
 * in the common application data folder. Every read reloads the file through ReadConfig. Every
 * write reloads it, changes one element and saves the whole document back, so nothing is cached
 * between calls and changes made to the file elsewhere are seen at once. The typed accessors all
 * go through StringValue and the indexer, which turn a missing key into an empty string, false or
 * zero.
 */
using System;
using System.IO;
using System.Xml.Linq;
using HIPAABase;
using HIPAABase.License;

namespace IxreNix.CoreServerAdmin.Models
{
    public class ConfigSettingsProvider : ILicenseSettingsProvider
    {
        /// <summary>
        /// The path ends in a backslash, so appending the file name directly gives the full file
        /// path.
        /// </summary>
        private readonly string _configPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\IxreNix\HIPAA RealTime Server Admin\Configuration\";
        private readonly string _configFile = @"RTConfig.xml";
        private readonly string _configFullPath;

        public ConfigSettingsProvider()
        {
            // A missing file is created with an empty root, to which ReadConfig adds the QLM element.
            _configFullPath = _configPath + _configFile;
            if (!File.Exists(_configFullPath))
            {
                Directory.CreateDirectory(_configPath);
                new XElement("RTConfig").Save(_configFullPath);
                ReadConfig();
            }
        }

        /// <summary>
        /// Returns the QLM element of a freshly loaded document, adding it and saving the file if
        /// it is absent, so callers get an element whose Parent is the root.
        /// </summary>
        private XElement ReadConfig()
        {
            var doc = XElement.Load(_configFullPath);
            var secureElement = doc.Element("QLM");
            if (secureElement == null)
            {
                secureElement = new XElement("QLM");
                doc.Add(secureElement);
                doc.Save(_configFullPath);
            }

            return secureElement;
        }

        // indexer declaration
        public object this[string key]
        {
            // A missing key yields null, which StringValue turns into an empty string.
            get => ReadConfig().Element(key)?.Value;
            set
            {
                var secureElement = ReadConfig();
                var element = secureElement.Element(key);
                if (element == null)
                {
                    element = new XElement(key, value);
                    secureElement.Add(element);
                    // Parent is the loaded root, so saving it writes the whole file rather than
                    // only the QLM element.
                    secureElement.Parent?.Save(_configFullPath);
                }
                else
                {
                    element.Value = value.ToString();
                    secureElement.Parent?.Save(_configFullPath);
                }
            }
        }

        public string StringValue(string settingsName)
        {
            return this[settingsName]?.ToString() ?? "";
        }

        public bool BooleanValue(string settingsName)
        {
            // Only text that bool.TryParse reads as true, such as "true" or "True", gives true; a
            // missing key, "yes" or "1" all give false.
            return bool.TryParse(StringValue(settingsName), out var boolValue) && boolValue;
        }

        public int IntegerValue(string settingsName)
        {
            // For example "42" gives 42, while a missing key or "abc" gives 0.
            return int.TryParse(StringValue(settingsName), out var intValue) ? intValue : 0;
        }

        public string GetEncryptedValue(string settingsName)
        {
            return EncryptionUtil.GetEncryptedString(StringValue(settingsName));
        }

        public void SetEncryptedValue(string settingsName, string value)
        {
            this[settingsName] = EncryptionUtil.SetEncryptedString(value);
        }
    }
}
