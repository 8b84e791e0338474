// Stand-in for assorted Unity engine services (Screen, Cursor, Application, Camera, Physics, Rigidbody,
// Collider, ParticleSystem, Resources, textures, sprites, fonts, Matrix4x4, JsonUtility) used by the
// mod and the game stand-in under the stand-in host. Behaviour is plain and observable; the host sets the
// ground height for ray casts and the camera transform.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public static class Screen
    {
        /// <summary>
        /// Screen size is fixed at 1920 by 1080 in this stub, where Unity reports the actual
        /// display or window resolution.
        /// </summary>
        public static int width { get; } = 1920;
        public static int height { get; } = 1080;
        public static bool fullScreen { get; set; } = true;
    }

    public enum CursorLockMode { None = 0, Locked = 1, Confined = 2 }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; } = CursorLockMode.None;
        public static bool visible { get; set; } = true;
    }

    public static class Application
    {
        /// <summary>
        /// Returns a fixed text here, where Unity reports the running engine's version.
        /// </summary>
        public static string unityVersion => "6000.0 stand-in";
        public static string version { get; set; } = "0.0.0";
        public static string productName { get; set; } = "Valheim";
        public static string persistentDataPath { get; set; } = System.IO.Path.GetTempPath();
        public static int targetFrameRate { get; set; } = -1;
    }

    public sealed class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;

        // The first enabled camera on an active object tagged "MainCamera".
        public static Camera main => Registry.OfType<Camera>().FirstOrDefault(c => c.isActiveAndEnabled && c.gameObject.CompareTag("MainCamera"));

        // Pinhole projection: x/y in pixels from the bottom-left, z = depth along the camera's forward
        // (z <= 0 means the point is behind the camera).
        public Vector3 WorldToScreenPoint(Vector3 world)
        {
            var local = Quaternion.Inverse(transform.rotation) * (world - transform.position);
            float focal = Screen.height * 0.5f / (float)Math.Tan(fieldOfView * Mathf.Deg2Rad * 0.5f);
            // A point at or behind the camera maps to the screen centre here, keeping its negative
            // depth; Unity projects such points normally, and this stub also ignores the near and
            // far clip planes.
            if (local.z <= 1e-6f) return new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, local.z);
            return new Vector3(Screen.width * 0.5f + local.x * focal / local.z, Screen.height * 0.5f + local.y * focal / local.z, local.z);
        }
    }

    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
    }

    // Ray casts hit one flat, infinite ground plane (hit from above only) on layer GroundLayer.
    public static class Physics
    {
        public static float GroundHeight { get; set; } = 0f;   // stand-in: the host sets the ground height
        public static int GroundLayer { get; } = 0;       // stand-in: layer of the ground ("Default")
        public const int DefaultRaycastLayers = ~(1 << 2);
        public const int AllLayers = ~0;
        public static Vector3 gravity { get; set; } = new Vector3(0, -9.81f, 0);
        static Collider s_ground;

        // The ground's collider lives outside the object registry so searches do not find it.
        internal static Collider Ground
        {
            get
            {
                if (s_ground != null) return s_ground;
                var go = new GameObject("Ground");
                s_ground = go.AddComponent<MeshCollider>();
                Object.Registry.Remove(go); Object.Registry.Remove(go.transform); Object.Registry.Remove(s_ground);
                return s_ground;
            }
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = default;
            var d = direction.normalized;
            // Only the ground plane can be hit in this stub, and only by a downward ray starting
            // at or above it. Unity instead tests every collider in the scene.
            if ((layerMask & (1 << GroundLayer)) == 0 || d.y >= 0f || origin.y < GroundHeight) return false;
            float t = (origin.y - GroundHeight) / -d.y;
            if (t > maxDistance) return false;
            var g = Ground; g.transform.position = new Vector3(0, GroundHeight, 0);
            hitInfo = new RaycastHit { point = origin + d * t, normal = Vector3.up, distance = t, collider = g };
            return true;
        }
    }

    // Layer names: Unity's built-in ones plus names the game uses, at fixed stand-in indices.
    public struct LayerMask
    {
        static readonly string[] s_names = new string[32];
        static LayerMask()
        {
            // Layer names and indices come from this fixed table, while Unity reads them from the
            // project's tag and layer settings.
            string[] known = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "effect", "character",
                "piece", "terrain", "item", "ghost", "character_trigger", "static_solid", "piece_nonsolid", "character_net",
                "character_ghost", "hitbox", "character_noenv", "vehicle", "", "", "smoke", "viewblock", "WaterVolume", "", "pathblocker", "blocker", "", "" };
            for (int i = 0; i < 32; i++) s_names[i] = known[i];
        }
        public static int NameToLayer(string layerName) => Array.IndexOf(s_names, layerName) is var i && i >= 0 && layerName != "" ? i : -1;
        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (var n in layerNames) { int l = NameToLayer(n); if (l >= 0) mask |= 1 << l; }
            return mask;
        }
    }

    public class Rigidbody : Component
    {
        public bool detectCollisions { get; set; } = true;
        /// <summary>
        /// Velocity, gravity and mass are stored but never simulated in this stub, so nothing
        /// moves, unlike a Unity rigidbody.
        /// </summary>
        public Vector3 velocity { get; set; }
        public bool useGravity { get; set; } = true;
        public float mass { get; set; } = 1f;
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }
    public class MeshCollider : Collider { }

    public class ParticleSystem : Component
    {
        /// <summary>
        /// Always reports playing in this stub, where Unity reflects the system's actual state.
        /// </summary>
        public bool isPlaying { get; private set; } = true;
    }

    // Animation playback rate and parameters (no clips are played).
    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> m_parameters = new Dictionary<string, object>();
        public float speed { get; set; } = 1f;
        public void SetTrigger(string name) => m_parameters[name] = true;
    }

    public static class Resources
    {
        // Unlike FindObjectsOfType, includes inactive objects and assets.
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.Registry.OfType<T>().ToArray();
    }

    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, DXT1 = 10, DXT5 = 12, BGRA32 = 14 }
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    public sealed class Texture2D : Texture
    {
        Color[] m_pixels;
        public TextureFormat format { get; }
        public int AppliedCount { get; private set; } // stand-in: how many times Apply ran
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width; this.height = height; format = textureFormat;
            m_pixels = Enumerable.Repeat(new Color(1, 1, 1, 1), Math.Max(0, width * height)).ToArray();
        }
        public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < width && y < height) m_pixels[y * width + x] = color; }
        /// <summary>
        /// Apply only increments a counter here and uploads nothing; mipChain is also ignored,
        /// where Unity builds mipmaps.
        /// </summary>
        public void Apply() => AppliedCount++;
    }

    public sealed class Sprite : Object
    {
        /// <summary>
        /// The texture and rect are never assigned in this stub, so they stay null and empty, where
        /// a Unity sprite carries its texture and area.
        /// </summary>
        public Texture2D texture { get; }
        public Rect rect { get; }
        public Rect textureRect => rect;
        public float pixelsPerUnit { get; private set; } = 100f;
    }

    public sealed class Font : Object
    {
        public string[] fontNames { get; set; } = new string[0];
        public int fontSize { get; private set; }
        public Font() { }
        public static Font CreateDynamicFontFromOSFont(string[] fontnames, int size) =>
            new Font { name = fontnames.FirstOrDefault() ?? "", fontNames = fontnames.ToArray(), fontSize = size };
    }

    [Serializable]
    public struct Matrix4x4
    {
        public float m00, m10, m20, m30, m01, m11, m21, m31, m02, m12, m22, m32, m03, m13, m23, m33;

        public float this[int row, int column]
        {
            get => this[row + column * 4];
            set => this[row + column * 4] = value;
        }
        // Column-major index, like Unity.
        public float this[int i]
        {
            get
            {
                switch (i)
                {
                    case 0: return m00; case 1: return m10; case 2: return m20; case 3: return m30;
                    case 4: return m01; case 5: return m11; case 6: return m21; case 7: return m31;
                    case 8: return m02; case 9: return m12; case 10: return m22; case 11: return m32;
                    case 12: return m03; case 13: return m13; case 14: return m23; case 15: return m33;
                    default: throw new IndexOutOfRangeException();
                }
            }
            set
            {
                switch (i)
                {
                    case 0: m00 = value; break; case 1: m10 = value; break; case 2: m20 = value; break; case 3: m30 = value; break;
                    case 4: m01 = value; break; case 5: m11 = value; break; case 6: m21 = value; break; case 7: m31 = value; break;
                    case 8: m02 = value; break; case 9: m12 = value; break; case 10: m22 = value; break; case 11: m32 = value; break;
                    case 12: m03 = value; break; case 13: m13 = value; break; case 14: m23 = value; break; case 15: m33 = value; break;
                    default: throw new IndexOutOfRangeException();
                }
            }
        }

        public static Matrix4x4 zero => default;
        public static Matrix4x4 identity => new Matrix4x4 { m00 = 1, m11 = 1, m22 = 1, m33 = 1 };

        public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
        {
            var r = new Matrix4x4();
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                {
                    float s = 0;
                    for (int k = 0; k < 4; k++) s += a[i, k] * b[k, j];
                    r[i, j] = s;
                }
            return r;
        }

        public static Matrix4x4 Translate(Vector3 v) { var m = identity; m.m03 = v.x; m.m13 = v.y; m.m23 = v.z; return m; }
        public static Matrix4x4 Scale(Vector3 v) => new Matrix4x4 { m00 = v.x, m11 = v.y, m22 = v.z, m33 = 1 };
        public static Matrix4x4 Rotate(Quaternion q)
        {
            var x = q * Vector3.right; var y = q * Vector3.up; var z = q * Vector3.forward;
            return new Matrix4x4 { m00 = x.x, m10 = x.y, m20 = x.z, m01 = y.x, m11 = y.y, m21 = y.z, m02 = z.x, m12 = z.y, m22 = z.z, m33 = 1 };
        }
        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s) => Translate(pos) * Rotate(q) * Scale(s);

        public Vector3 MultiplyPoint3x4(Vector3 p) => new Vector3(
            m00 * p.x + m01 * p.y + m02 * p.z + m03, m10 * p.x + m11 * p.y + m12 * p.z + m13, m20 * p.x + m21 * p.y + m22 * p.z + m23);

        // Gauss-Jordan inverse; a singular matrix gives zero.
        public Matrix4x4 inverse
        {
            get
            {
                var a = new float[4, 8];
                for (int i = 0; i < 4; i++) { for (int j = 0; j < 4; j++) a[i, j] = this[i, j]; a[i, 4 + i] = 1; }
                for (int c = 0; c < 4; c++)
                {
                    int p = c;
                    for (int r = c + 1; r < 4; r++) if (Math.Abs(a[r, c]) > Math.Abs(a[p, c])) p = r;
                    if (Math.Abs(a[p, c]) < 1e-12f) return zero;
                    for (int j = 0; j < 8; j++) { var t = a[c, j]; a[c, j] = a[p, j]; a[p, j] = t; }
                    float d = a[c, c];
                    for (int j = 0; j < 8; j++) a[c, j] /= d;
                    for (int r = 0; r < 4; r++)
                    {
                        if (r == c) continue;
                        float f = a[r, c];
                        for (int j = 0; j < 8; j++) a[r, j] -= f * a[c, j];
                    }
                }
                var m = new Matrix4x4();
                for (int i = 0; i < 4; i++) for (int j = 0; j < 4; j++) m[i, j] = a[i, 4 + j];
                return m;
            }
        }
    }

    // Hands on to System.Text.Json with public fields included (Unity serialises public fields).
    public static class JsonUtility
    {
        static JsonSerializerOptions Options(bool pretty) => new JsonSerializerOptions { IncludeFields = true, WriteIndented = pretty };
        /// <summary>
        /// System.Text.Json also writes public properties and skips private SerializeField fields,
        /// whereas Unity's JsonUtility writes serializable fields only.
        /// </summary>
        public static string ToJson(object obj, bool prettyPrint) => obj == null ? "" : JsonSerializer.Serialize(obj, obj.GetType(), Options(prettyPrint));
        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            try { return JsonSerializer.Deserialize(json, type, Options(false)); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
        }
    }

    // Marks a non-public field for serialisation.
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
}
