// Stand-in for the mod loader (BepInEx 5), with only the members that the plug-in calls. Its
// settings file does its real work: read, clamp, write.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID;
        public string Name;

        public BepInPlugin(string guid, string name, string version) { GUID = guid; Name = name; }
    }

    public class BaseUnityPlugin : MonoBehaviour
    {
        protected ConfigFile Config;
        protected ManualLogSource Logger;

        // The settings file and the log are named from the plug-in's own attribute.
        protected BaseUnityPlugin()
        {
            BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>();
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
            Logger = new ManualLogSource(info.Name);
        }
    }

    public class ManualLogSource
    {
        string _sourceName;

        public ManualLogSource(string sourceName) { _sourceName = sourceName; }

        public void LogInfo(object data) { Console.WriteLine("[Info   :" + _sourceName + "] " + data); }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        string _path;
        // What the file held when it was opened, by "Section.Key".
        Dictionary<string, string> _read = new Dictionary<string, string>();
        // The settings bound so far, as they are written back.
        StringBuilder _text = new StringBuilder();
        string _section;

        public ConfigFile(string path)
        {
            _path = path;
            if (!File.Exists(path)) return;
            string section = "";
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (!line.StartsWith("#") && eq > 0) _read[section + "." + line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            return Bind(section, key, defaultValue, new ConfigDescription(description, null));
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            T value = defaultValue;
            string text;
            if (_read.TryGetValue(section + "." + key, out text))
            {
                // A value that cannot be read keeps the default.
                try { value = typeof(T) == typeof(KeyboardShortcut) ? (T)(object)KeyboardShortcut.Deserialize(text) : (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture); }
                catch (Exception) { }
            }
            if (configDescription.AcceptableValues != null) value = (T)configDescription.AcceptableValues.Clamp(value);

            if (section != _section) _text.AppendLine("[" + section + "]").AppendLine();
            _section = section;
            // Each setting is written as only its description line and its value line. BepInEx
            // also writes the setting's type and default value as comment lines.
            _text.AppendLine("## " + configDescription.Description);
            _text.AppendLine(key + " = " + Convert.ToString(value, CultureInfo.InvariantCulture)).AppendLine();
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            File.WriteAllText(_path, _text.ToString());
            return new ConfigEntry<T> { Value = value };
        }
    }

    public class ConfigEntry<T>
    {
        /// <summary>
        /// Setting Value here only stores it. In BepInEx the setter also clamps to the entry's
        /// acceptable values, raises SettingChanged and saves the file, so a value the host sets is
        /// neither clamped nor written here.
        /// </summary>
        public T Value { get; set; }
    }

    public class ConfigDescription
    {
        public string Description;
        public AcceptableValueBase AcceptableValues;

        public ConfigDescription(string description, AcceptableValueBase acceptableValues)
        {
            Description = description;
            AcceptableValues = acceptableValues;
        }
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        T _minValue;
        T _maxValue;

        /// <summary>
        /// BepInEx throws an ArgumentException when the minimum is not below the maximum; this stub
        /// accepts any pair.
        /// </summary>
        public AcceptableValueRange(T minValue, T maxValue) { _minValue = minValue; _maxValue = maxValue; }

        public override object Clamp(object value)
        {
            if (_minValue.CompareTo(value) > 0) return _minValue;
            return _maxValue.CompareTo(value) < 0 ? _maxValue : value;
        }
    }

    public struct KeyboardShortcut
    {
        public KeyCode MainKey;
        public KeyCode[] Modifiers;

        public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers) { MainKey = mainKey; Modifiers = modifiers; }

        // Written in the settings file as the main key, then its modifiers: "E + LeftShift".
        internal static KeyboardShortcut Deserialize(string text)
        {
            KeyCode[] keys = Array.ConvertAll(text.Split('+'), name => Enum.Parse<KeyCode>(name.Trim()));
            return new KeyboardShortcut(keys[0], keys[1..]);
        }

        public override string ToString()
        {
            string text = MainKey.ToString();
            foreach (KeyCode m in Modifiers) text += " + " + m;
            return text;
        }
    }
}
