using System;
using System.IO;
using System.Linq;
using UnityEngine;
using ValheimModProject;
using Xunit;

// The engine, the game and the plug-in keep statics, so one session runs at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ValheimModMenu.Tests
{
    /// <summary>
    /// One stand-in host per test: the shipped world, the plug-in loaded as BepInEx loads it, and a
    /// data folder of its own. Tests drive the menu as a player does and check the game's state.
    /// </summary>
    public abstract class Session : IDisposable
    {
        protected readonly string Data = Path.Combine(Path.GetTempPath(), "vmm-" + Guid.NewGuid().ToString("N"));
        protected HostSession Host;
        protected Session() { Directory.CreateDirectory(Data); Host = Start(); }
        protected HostSession Start() => new HostSession(Path.Combine(AppContext.BaseDirectory, "world.json"), Data);
        public void Dispose() { Host?.Dispose(); try { Directory.Delete(Data, true); } catch (IOException) { } }

        internal Plugin P => Host.Plugin;
        protected Player Player => Player.m_localPlayer;
        protected string Screen => Host.Screen();
        protected void Open(string tab) { if (!P.Menu.IsOpen) Host.Press(KeyCode.Insert); Click(tab); }
        protected void Click(string text) => Assert.True(Host.Click(text), string.Join("; ", Host.LastUnmatched));
        protected void Type(string label, string text) => Assert.True(Host.Type(label, text), string.Join("; ", Host.LastUnmatched));
        protected void Slide(string label, float value) => Assert.True(Host.Slide(label, value), string.Join("; ", Host.LastUnmatched));
        protected void Confirm(string text) { Click(text); Click("CONFIRM"); }
        /// <summary>Lets the plug-in's 0.2-second ticks run.</summary>
        protected void Tick() => Host.Frames(6);
        protected static T Near<T>(string prefab) where T : Component => UnityEngine.Object.FindObjectsOfType<T>().First(x => x.gameObject.name.StartsWith(prefab));
        protected static HitData Hit(float damage, Character attacker = null)
        {
            var hit = new HitData(); hit.m_damage.m_slash = damage; hit.m_pushForce = 10f; hit.SetAttacker(attacker);
            return hit;
        }
    }
}
