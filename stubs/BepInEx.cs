// Stand-in for the BepInEx loader: plugin attribute, base class, config file, paths, threading and logging.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx
{
    public class BepInPlugin(string GUID, string Name, string Version) : Attribute
    {
        public string GUID { get; } = GUID;
    }

    public class BaseUnityPlugin : MonoBehaviour
    {
        public ConfigFile Config { get; }

        protected BaseUnityPlugin() => Config = new ConfigFile(Path.Combine(Paths.ConfigPath, GetType().GetCustomAttribute<BepInPlugin>().GUID + ".cfg"));
    }

    public static class Paths
    {
        public static string ConfigPath = "config";
    }

    public static class ThreadingHelper
    {
        public static ISynchronizeInvoke SynchronizingObject { get; } = new Synchronizer();

        private class Synchronizer : ISynchronizeInvoke
        {
            public bool InvokeRequired => false;
            /// <summary>
            /// Invoke runs the delegate at once on the calling thread, and InvokeRequired is always
            /// false; BepInEx's object instead passes calls to Unity's main thread.
            /// </summary>
            public IAsyncResult BeginInvoke(Delegate method, object[] args) => Task.FromResult(Invoke(method, args));
            public object EndInvoke(IAsyncResult result) => ((Task<object>)result).Result;
            public object Invoke(Delegate method, object[] args) => method.DynamicInvoke(args);
        }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile(string path)
    {
        private readonly List<ConfigEntryBase> entries = new();

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            ConfigEntry<T> entry = new(section, key, defaultValue, configDescription);
            string text = Read().FirstOrDefault(line => line.Section == section && line.Key == key).Value;
            if (text != null) entry.Text = text;
            entries.Add(entry);
            Save();
            return entry;
        }

        public void Reload()
        {
            foreach ((string section, string key, string value) in Read())
                entries.Find(entry => entry.Section == section && entry.Key == key)?.Text = value;
        }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllLines(path, entries.GroupBy(entry => entry.Section).SelectMany(group =>
                group.SelectMany(entry => new[] { "", "## " + entry.Description.Description, $"{entry.Key} = {entry.Text}" }).Prepend($"[{group.Key}]").Append("")));
        }

        private IEnumerable<(string Section, string Key, string Value)> Read()
        {
            string section = null;
            foreach (string line in File.Exists(path) ? File.ReadAllLines(path) : [])
            {
                if (line.StartsWith("[")) section = line.Trim('[', ']');
                else if (!line.StartsWith("#") && line.Contains('='))
                    yield return (section, line.Split('=')[0].Trim(), line.Split('=')[1].Trim());
            }
        }
    }

    public abstract class ConfigEntryBase(string section, string key, ConfigDescription description)
    {
        public string Section { get; } = section;
        public string Key { get; } = key;
        public ConfigDescription Description { get; } = description;
        internal abstract string Text { get; set; }
    }

    public class ConfigEntry<T>(string section, string key, T defaultValue, ConfigDescription description) : ConfigEntryBase(section, key, description)
    {
        private static readonly TypeConverter converter = TypeDescriptor.GetConverter(typeof(T));
        private T value = defaultValue;
        public event EventHandler SettingChanged;

        public T Value
        {
            get => value;
            set
            {
                // In this stub every set clamps and raises SettingChanged, even when the value is
                // unchanged, and the file is never saved; BepInEx skips unchanged values and saves
                // after a change when SaveOnConfigSet is on.
                this.value = (T)(Description.AcceptableValues?.Clamp(value) ?? value);
                SettingChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        internal override string Text
        {
            get => converter.ConvertToInvariantString(value);
            set => Value = (T)converter.ConvertFromInvariantString(value);
        }
    }

    public class ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
    {
        public string Description { get; } = description;
        public AcceptableValueBase AcceptableValues { get; } = acceptableValues;
        public object[] Tags { get; } = tags;
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
    }

    public class AcceptableValueRange<T>(T minValue, T maxValue) : AcceptableValueBase where T : IComparable
    {
        public override object Clamp(object value) => minValue.CompareTo(value) > 0 ? minValue : maxValue.CompareTo(value) < 0 ? maxValue : value;
    }
}

namespace BepInEx.Logging
{
    public static class Logger
    {
        public static ManualLogSource CreateLogSource(string sourceName) => new(sourceName);
    }

    public class ManualLogSource(string sourceName)
    {
        public void LogDebug(object data) => Log("Debug", data);
        public void LogInfo(object data) => Log("Info", data);
        public void LogWarning(object data) => Log("Warning", data);
        public void LogError(object data) => Log("Error", data);
        /// <summary>
        /// Writes straight to the console, where BepInEx hands messages to its registered log
        /// listeners.
        /// </summary>
        private void Log(string level, object data) => Console.WriteLine($"[{level}: {sourceName}] {data}");
    }
}
