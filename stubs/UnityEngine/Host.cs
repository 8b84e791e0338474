// Stand-in for Unity's player loop, for the stand-in host: EngineHost.Frame advances time and input by one frame
// and sends Start, FixedUpdate, Update, LateUpdate and one OnGUI pass to active, enabled MonoBehaviours.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class EngineHost
    {
        static readonly List<string> s_errors = new List<string>();
        static float s_fixedAccumulator;

        // Exceptions thrown by message methods (Unity logs them and carries on), oldest first.
        public static IReadOnlyList<string> Errors => s_errors;
        public static void ClearErrors() => s_errors.Clear();

        internal static void Report(Object source, string message, Exception e)
        {
            s_errors.Add($"{source?.GetType().Name}.{message}: {e.GetType().Name}: {e.Message}");
            Debug.LogException(e);
        }

        static void Send(IEnumerable<MonoBehaviour> behaviours, string message)
        {
            foreach (var mb in behaviours)
            {
                if (mb == null || !mb.isActiveAndEnabled) continue;
                try { Component.InvokeMessage(mb, message); }
                catch (Exception e) { Report(mb, message, e); }
            }
        }

        // One frame of `seconds` real time: Time.Step, Start (first frame of each behaviour), FixedUpdate (per
        // elapsed Time.fixedDeltaTime of game time, with deltaTime = fixedDeltaTime), Update, LateUpdate, then an
        // OnGUI pass through GUIHost.Pass when gui is true.
        public static void Frame(float seconds, bool gui = true)
        {
            Time.Step(seconds);
            var all = Object.Registry.OfType<MonoBehaviour>().ToArray();
            foreach (var mb in all)
            {
                if (mb == null || !mb.isActiveAndEnabled || mb.m_started) continue;
                mb.m_started = true;
                try { Component.InvokeMessage(mb, "Start"); }
                catch (Exception e) { Report(mb, "Start", e); }
            }
            s_fixedAccumulator += Time.deltaTime;
            while (Time.fixedDeltaTime > 0 && s_fixedAccumulator >= Time.fixedDeltaTime)
            {
                s_fixedAccumulator -= Time.fixedDeltaTime;
                Time.InFixedStep = true;
                try { Send(all, "FixedUpdate"); } finally { Time.InFixedStep = false; }
            }
            Send(all, "Update");
            Send(all, "LateUpdate");
            if (gui) GUIHost.Pass();
        }
    }
}
