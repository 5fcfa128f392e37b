// Stand-in for the BepInEx 6 IL2CPP loader (and HarmonyX's PatchAll(Type)): a plain version of
// what the plug-in calls, not the loader's code. The loader itself is the example program.
using System.ComponentModel;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version) => (this.GUID, this.Name) = (GUID, Name);

        public string GUID { get; }
        public string Name { get; }
    }

    public static class Paths
    {
        // The working directory stands for the game's folder.
        public static string BepInExRootPath => Path.Combine(Directory.GetCurrentDirectory(), "BepInEx");
    }
}

namespace BepInEx.Unity.IL2CPP
{
    public abstract class BasePlugin
    {
        protected BasePlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Log = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine(Paths.BepInExRootPath, "config", info.GUID + ".cfg"));
        }

        public ManualLogSource Log { get; }
        public ConfigFile Config { get; }

        public abstract void Load();

        // Creates the component through its pointer constructor and adds it to the frame loop.
        public T AddComponent<T>() where T : MonoBehaviour
        {
            var component = (T)Activator.CreateInstance(typeof(T), IntPtr.Zero);
            FrameLoop.Components.Add(component);
            return component;
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource(string sourceName)
    {
        public void LogInfo(object data) => Write("Info   ", data);
        public void LogWarning(object data) => Write("Warning", data);
        public void LogError(object data) => Write("Error  ", data);

        private void Write(string level, object data) => Console.WriteLine($"[{level}:{sourceName,10}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public class ConfigEntry<T>
    {
        public T Value { get; internal set; }
    }

    // A .cfg file of [Section] headers and "Key = value" lines. Bind reads the value found there and
    // rewrites the file with every bound entry, its description and default, keeping other entries.
    public class ConfigFile
    {
        private readonly string _path;
        private readonly Dictionary<(string Section, string Key), string> _read = new();
        private readonly Dictionary<(string Section, string Key), string> _written = new();

        public ConfigFile(string path)
        {
            _path = path;
            string section = "";
            foreach (var line in File.Exists(path) ? File.ReadAllLines(path) : Array.Empty<string>())
            {
                var text = line.Trim();
                int eq = text.IndexOf('=');
                if (text.StartsWith('[') && text.EndsWith(']'))
                    section = text[1..^1].Trim();
                else if (eq > 0 && !text.StartsWith('#'))
                {
                    _read[(section, text[..eq].Trim())] = text[(eq + 1)..].Trim();
                    _written[(section, text[..eq].Trim())] = text;
                }
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var converter = TypeDescriptor.GetConverter(typeof(T));
            var entry = new ConfigEntry<T> { Value = defaultValue };
            if (_read.TryGetValue((section, key), out var raw))
            {
                // A value that can't be read keeps the default, as the loader does.
                try { entry.Value = (T)converter.ConvertFromInvariantString(raw); }
                catch (Exception) { }
            }
            string Show(T value) => value is bool flag ? (flag ? "true" : "false") : converter.ConvertToInvariantString(value);
            _written[(section, key)] = $"## {description}\n# Setting type: {typeof(T).Name}\n" +
                $"# Default value: {Show(defaultValue)}\n{key} = {Show(entry.Value)}";
            Save();
            return entry;
        }

        private void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            var sections = _written.GroupBy(e => e.Key.Section).Select(s =>
                $"[{s.Key}]\n\n" + string.Join("\n\n", s.Select(e => e.Value)));
            File.WriteAllText(_path, string.Join("\n\n", sections) + "\n");
        }
    }
}

namespace HarmonyLib
{
    public static class HarmonyXExtensions
    {
        public static void PatchAll(this Harmony harmony, Type type) => harmony.CreateClassProcessor(type).Patch();
    }
}
