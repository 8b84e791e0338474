// Stand-in for BepInEx 5 core types (BaseUnityPlugin, BepInPlugin, BepInProcess, Paths) used by the mod under the
// stand-in host: a plug-in gets its Config (<ConfigPath>/<GUID>.cfg) and Logger from its [BepInPlugin] attribute.
using System;
using System.IO;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID; this.Name = Name;
            this.Version = System.Version.TryParse(Version, out var v) ? v : null;
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInProcess : Attribute
    {
        public string ProcessName { get; }
        public BepInProcess(string ProcessName) { this.ProcessName = ProcessName; }
    }

    // Folders; the host sets them (defaults under ./BepInEx of the working directory).
    public static class Paths
    {
        /// <summary>
        /// These folders have public setters and fixed defaults under the working directory, unlike
        /// BepInEx, which sets them itself from the game's location and gives plug-ins read-only
        /// access.
        /// </summary>
        public static string BepInExRootPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx");
        public static string ConfigPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
        public static string PluginPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "plugins");
        public static string GameRootPath { get; set; } = Directory.GetCurrentDirectory();
        public static string ProcessName { get; set; } = "valheim";
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata { get; internal set; }
        public BaseUnityPlugin Instance { get; internal set; }
        public string Location { get; internal set; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var metadata = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            if (metadata == null) throw new InvalidOperationException($"Plugin type {GetType().FullName} has no BepInPlugin attribute.");
            Info = new PluginInfo { Metadata = metadata, Instance = this, Location = GetType().Assembly.Location };
            Logger = BepInEx.Logging.Logger.CreateLogSource(metadata.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, metadata.GUID + ".cfg"), false, metadata);
        }
        public PluginInfo Info { get; }
        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
    }
}
