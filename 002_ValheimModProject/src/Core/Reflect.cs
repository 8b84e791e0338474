/*
 * Reflection helpers that cache member lookups by type and name and can reach private members of
 * base classes. FieldOverrides tracks temporary field changes so they can be undone: it remembers
 * each field's first value and the last value written, and restores the original only while the
 * game still holds the written value.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace ValheimModProject.Core
{
public static class Reflect
{
    const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
    static readonly Dictionary<string, FieldInfo> fields = new Dictionary<string, FieldInfo>();
    static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();

    public static FieldInfo Field(Type type, string name)
    {
        string key = type.FullName + ":" + name;
        FieldInfo result;
        if (fields.TryGetValue(key, out result)) return result;
        // Walks the base types because GetField does not return private fields declared on a base
        // class; a hit is cached under the requested type's name.
        for (Type source = type; source != null; source = source.BaseType)
        {
            result = source.GetField(name, Any);
            if (result != null) { fields[key] = result; return result; }
        }
        // Misses are not cached, so each failed lookup walks the hierarchy again before throwing.
        throw new MissingFieldException(type.Name, name);
    }
    public static T Get<T>(object target, string field) { return (T)Field(target.GetType(), field).GetValue(target); }
    public static void Set(object target, string field, object value) { Field(target.GetType(), field).SetValue(target, value); }
    public static object Call(object target, string name, params object[] args)
    {
        Type type = target as Type ?? target.GetType();
        // The cache key includes each argument's runtime type, so one method name called with
        // different argument types resolves separately; null arguments key as null.
        string key = type.FullName + ":" + name + "(" + string.Join(",", Array.ConvertAll(args, delegate(object x)
        {
            return x == null ? "null" : x.GetType().FullName;
        })) + ")";
        MethodInfo method;
        if (!methods.TryGetValue(key, out method))
        {
            List<MethodInfo> matches = new List<MethodInfo>();
            for (Type source = type; source != null; source = source.BaseType)
                foreach (MethodInfo candidate in source.GetMethods(Any))
                {
                    // The walk meets an inherited or overridden method again on each base type;
                    // it counts once, as the most derived form met first.
                    if (candidate.Name != name || matches.Exists(delegate(MethodInfo match) { return match.GetBaseDefinition().MethodHandle == candidate.GetBaseDefinition().MethodHandle; })) continue;
                    ParameterInfo[] parameters = candidate.GetParameters();
                    if (parameters.Length != args.Length) continue;
                    bool accepted = true;
                    for (int i = 0; i < args.Length; i++)
                        if (args[i] != null && !parameters[i].ParameterType.IsInstanceOfType(args[i])) { accepted = false; break; }
                    if (accepted) matches.Add(candidate);
                }
            // Exactly one candidate must survive; no match or several matching overloads throw
            // rather than guess.
            if (matches.Count != 1) throw new MissingMethodException(type.Name, name + " (unambiguous current signature required)");
            method = matches[0];
            methods[key] = method;
        }
        // A Type target means a static call, so no instance is passed.
        return method.Invoke(target is Type ? null : target, args);
    }
}

public sealed class FieldOverrides
{
    private sealed class Entry
    {
        public object Target;
        public FieldInfo Field;
        public object Original;
        public object Last;
    }
    private readonly List<Entry> entries = new List<Entry>();

    public void Set(object target, string name, object value, bool enabled)
    {
        if (target == null) return;
        // Entries match by object reference and field name.
        Entry entry = entries.Find(delegate(Entry current) { return current.Target == target && current.Field.Name == name; });
        if (!enabled)
        {
            if (entry != null) { Restore(entry); entries.Remove(entry); }
            return;
        }
        // Only the first override records Original, so repeated sets keep the true starting value.
        if (entry == null)
        {
            FieldInfo field = Reflect.Field(target.GetType(), name);
            entry = new Entry { Target = target, Field = field, Original = field.GetValue(target) };
            entries.Add(entry);
        }
        entry.Field.SetValue(target, value);
        // Restore compares against Last. Example: an original of 300 is overridden to 1000, then
        // the game writes 500; the field stays at 500.
        entry.Last = value;
    }

    public float OriginalFloat(object target, string name)
    {
        Entry entry = entries.Find(delegate(Entry current) { return current.Target == target && current.Field.Name == name; });
        // Without an override this is the live field value.
        return entry == null ? Reflect.Get<float>(target, name) : (float)entry.Original;
    }

    private void Restore(Entry entry)
    {
        // Unity overrides == to recognize destroyed fields that are not C# null. A destroyed Player,
        // Character or ZNetView can no longer own a field, so its game object must not be dereferenced.
        UnityEngine.Object unityTarget = entry.Target as UnityEngine.Object;
        if ((object)unityTarget != null && unityTarget == null) return;
        // Another Valheim system may legitimately replace a value after we patch it. Never erase
        // that newer value with our old original; newly set values still remain owned by us.
        if (!object.Equals(entry.Field.GetValue(entry.Target), entry.Last)) return;
        entry.Field.SetValue(entry.Target, entry.Original);
    }

    public void RestoreAll()
    {
        foreach (Entry entry in entries)
            try { Restore(entry); } catch { /* The owning object may be gone or protected. */ }
        // Entries are cleared even when some restores failed, so nothing is retried.
        entries.Clear();
    }
}
}
