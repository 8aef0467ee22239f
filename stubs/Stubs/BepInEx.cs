// Stand-in for the BepInEx mod loader: plug-in attributes, the base plug-in class, logging and .cfg settings.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin(string GUID, string Name, string Version) : Attribute
    {
        public string GUID { get; } = GUID;
        public string Name { get; } = Name;
        public string Version { get; } = Version;
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class BepInDependency(string DependencyGUID) : Attribute
    {
        public string DependencyGUID { get; } = DependencyGUID;
    }

    public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>()!;
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"), true);
        }

        protected ManualLogSource Logger { get; }
        protected ConfigFile Config { get; }
    }
}

namespace BepInEx.Logging
{
    public sealed class ManualLogSource(string sourceName)
    {
        /// <summary>
        /// Writes straight to the console in a fixed format; real BepInEx hands messages to its log
        /// listeners instead.
        /// </summary>
        public void LogInfo(object data) => Console.WriteLine($"[Info : {sourceName}] {data}");

        public void LogError(object data) => Console.WriteLine($"[Error : {sourceName}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public sealed class ConfigEntry<T>(T value)
    {
        public T Value { get; set; } = value;
    }

    /// <summary>
    /// A .cfg file of [Section] headers, "# description" comments and "Key = value" lines. A value
    /// already in the file wins over the default; every bind writes the file back.
    /// </summary>
    public sealed class ConfigFile
    {
        private readonly string configPath;
        private readonly Dictionary<(string, string), string> fileValues = new();
        private readonly List<(string Section, string Key, string Description, Func<object?> Value)> entries = new();

        public ConfigFile(string configPath, bool saveOnInit)
        {
            this.configPath = configPath;
            string section = "";
            foreach (string line in File.Exists(configPath) ? File.ReadAllLines(configPath) : Array.Empty<string>())
            {
                string text = line.Trim();
                if (text.StartsWith('[') && text.EndsWith(']'))
                {
                    section = text[1..^1];
                }
                else if (!text.StartsWith('#') && text.Split('=', 2) is [var key, var value])
                {
                    fileValues[(section, key.Trim())] = value.Trim();
                }
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var entry = new ConfigEntry<T>(fileValues.TryGetValue((section, key), out string? text)
                ? (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture)
                : defaultValue);
            entries.Add((section, key, description, () => entry.Value));
            Save();
            return entry;
        }

        /// <summary>
        /// Writes only bound entries, each with a one-line description; the real ConfigFile also
        /// writes back file values that no bind asked for and adds type and default-value comment
        /// lines.
        /// </summary>
        private void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(configPath)!);
            File.WriteAllLines(configPath, entries.GroupBy(e => e.Section).SelectMany(group =>
                group.SelectMany(e => new[] { $"# {e.Description}", $"{e.Key} = {Convert.ToString(e.Value(), CultureInfo.InvariantCulture)}", "" })
                    .Prepend($"[{group.Key}]")));
        }
    }
}
