// Stand-in for Valheim's assembly_valheim: the classes and members the mod calls, holding plain state.
// Input, camera, HUD, text and platform: ZInput (over UnityEngine.Input), GameCamera, Hud, Localization, Version,
// namespace Splatform.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

public enum GamepadInput
{
    None, DPadLeft, DPadRight, DPadDown, DPadUp, FaceButtonA, FaceButtonB, FaceButtonX, FaceButtonY,
    StickLHorizontal, StickLVertical, StickLButton, StickRHorizontal, StickRVertical, StickRButton,
    BumperL, BumperR, TriggerL, TriggerR, Select, Start
}

public partial class ZInput
{
    // KeyCode tables the game's input layer accepts: keyboard keys, five mouse buttons, joystick buttons 0-19 (not 15).
    static readonly Dictionary<KeyCode, KeyCode> s_keyCodeToKeyMap = new Dictionary<KeyCode, KeyCode>();
    static readonly Dictionary<KeyCode, int> s_keyCodeToMouseButtonMap = new Dictionary<KeyCode, int>();
    static readonly Dictionary<KeyCode, GamepadInput> s_keyCodeToGamepadButtonMap = new Dictionary<KeyCode, GamepadInput>();

    static ZInput()
    {
        foreach (KeyCode key in (KeyCode[])Enum.GetValues(typeof(KeyCode)))
        {
            int code = (int)key;
            if (code > 0 && code < (int)KeyCode.Mouse0) s_keyCodeToKeyMap[key] = key;
            else if (code >= (int)KeyCode.Mouse0 && code <= (int)KeyCode.Mouse4) s_keyCodeToMouseButtonMap[key] = code - (int)KeyCode.Mouse0;
        }
        GamepadInput[] buttons = { GamepadInput.FaceButtonA, GamepadInput.FaceButtonB, GamepadInput.FaceButtonX, GamepadInput.FaceButtonY,
            GamepadInput.BumperL, GamepadInput.BumperR, GamepadInput.Select, GamepadInput.Start, GamepadInput.StickLButton, GamepadInput.StickRButton };
        for (int i = 0; i < 20; i++)
            if (i != 15) s_keyCodeToGamepadButtonMap[KeyCode.JoystickButton0 + i] = buttons[i % buttons.Length];
    }

    public static Vector3 pointerPosition => Input.mousePosition;
    public static bool IsKeyCodeValid(KeyCode keyCode) { int code = (int)keyCode; return code != 0 && code <= 349 && code != 328 && code != 329; }
    public static bool GetKey(KeyCode key, bool logWarning = true) => IsKeyCodeValid(key) && Input.GetKey(key);
    public static bool GetKeyDown(KeyCode key, bool logWarning = true) => IsKeyCodeValid(key) && Input.GetKeyDown(key);
    public static bool GetMouseButtonDown(int button) => button >= 0 && button <= 4 && Input.GetMouseButtonDown(button);
}

public partial class GameCamera : MonoBehaviour
{
    static GameCamera m_instance;
    public static GameCamera instance => m_instance;
    public float m_fov = 65f, m_distance = 4f, m_minDistance = 1f, m_maxDistance = 6f, m_freeFlySpeed = 20f;
    public float m_pitch; // stand-in: how many degrees the camera looks down from the player's heading
    bool m_freeFly;
    Camera m_camera;

    void Awake() { m_instance = this; m_camera = GetComponent<Camera>(); }
    void OnDestroy() { if (m_instance == this) m_instance = null; }
    // Follows the local player from behind at m_distance, looking where it looks (m_pitch degrees down); free fly leaves the camera be.
    void LateUpdate()
    {
        if (m_camera != null) m_camera.fieldOfView = m_fov;
        Player player = Player.m_localPlayer;
        if (m_freeFly || player == null) return;
        float distance = Mathf.Clamp(m_distance, m_minDistance, m_maxDistance);
        transform.rotation = player.transform.rotation * Quaternion.Euler(m_pitch, 0f, 0f);
        transform.position = player.transform.position + Vector3.up * 2f - player.transform.forward * distance;
    }
    public static bool InFreeFly() => m_instance != null && m_instance.m_freeFly;
    public void ToggleFreeFly() => m_freeFly = !m_freeFly;
}

public partial class Hud : MonoBehaviour
{
    static Hud m_instance;
    public static Hud instance => m_instance;
    public GameObject m_rootObject;

    void Awake()
    {
        m_instance = this;
        if (m_rootObject == null) { m_rootObject = new GameObject("hudroot"); m_rootObject.transform.SetParent(transform, false); }
    }
    void OnDestroy() { if (m_instance == this) m_instance = null; }
}

public partial class Localization
{
    static Localization m_instance;
    public static Localization instance => m_instance ?? (m_instance = new Localization());
    static readonly Regex s_word = new Regex(@"\$[A-Za-z0-9_]+");
    readonly Dictionary<string, string> m_translations = new Dictionary<string, string>();

    public void AddWord(string key, string value) => m_translations[key] = value;
    // Replaces each "$token" by its translation; unknown tokens read "[token]" as in the game.
    public string Localize(string text) => string.IsNullOrEmpty(text) ? text ?? "" : s_word.Replace(text, m => Translate(m.Value.Substring(1)));
    public string Translate(string word) => m_translations.TryGetValue(word, out string value) ? value : "[" + word + "]";
}

public partial struct GameVersion
{
    public int m_major, m_minor, m_patch;
    public GameVersion(int major, int minor, int patch) { m_major = major; m_minor = minor; m_patch = patch; }
    public override string ToString() => m_major + "." + m_minor + "." + m_patch;
}

public partial class Version
{
    public static GameVersion CurrentVersion { get; } = new GameVersion(0, 220, 5);
    /// <summary>
    /// includeMercurialHash is ignored here, so the string is always just major.minor.patch. The
    /// game can append its build hash.
    /// </summary>
    public static string GetVersionString(bool includeMercurialHash = false) => CurrentVersion.ToString();
}

namespace Splatform
{
    public readonly partial struct Platform
    {
        public readonly string m_name;
        public static readonly Platform Unknown = new Platform("");
        public static readonly Platform Steam = new Platform("Steam");
        public Platform(string name) { m_name = name ?? ""; }
    }

    public readonly partial struct PlatformUserID
    {
        public readonly Platform m_platform;
        public readonly string m_userID;
        public static readonly PlatformUserID None = default;
        public PlatformUserID(Platform platform, string userID) { m_platform = platform; m_userID = userID ?? ""; }
    }

    public interface ILocalUser
    {
        PlatformUserID PlatformUserID { get; }
    }

    public interface IDistributionPlatform
    {
        ILocalUser LocalUser { get; }
    }

    // The stand-in platform: a host signs a user in by setting LocalUser.
    public partial class LocalDistributionPlatform : IDistributionPlatform
    {
        public Platform Platform { get; set; } = Platform.Steam;
        public ILocalUser LocalUser { get; set; }
    }

    public partial class LocalUser : ILocalUser
    {
        public PlatformUserID PlatformUserID { get; }
        public string DisplayName { get; }
        public LocalUser(PlatformUserID platformUserID, string displayName) { PlatformUserID = platformUserID; DisplayName = displayName ?? ""; }
    }

    public static partial class PlatformManager
    {
        public static IDistributionPlatform DistributionPlatform { get; } = new LocalDistributionPlatform();
    }
}
