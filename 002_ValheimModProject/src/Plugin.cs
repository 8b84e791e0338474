/*
 * Loads the menu plugin and drives its services. Awake builds the config, runtime context, state
 * store, services and window in dependency order, then installs patches and subscribes to scene
 * changes. Update reads menu input every frame but runs the database, player and world ticks at
 * most once per 0.2 seconds of real time. Each step runs through Runtime.Run under a label. Scene
 * changes and shutdown close the menu and restore player, world and attack-speed state.
 */
using BepInEx; using BepInEx.Configuration; using HarmonyLib; using System; using UnityEngine; using ValheimModProject.Config; using ValheimModProject.Core; using ValheimModProject.Patches; using ValheimModProject.Services; using ValheimModProject.UI;
namespace ValheimModProject {
    [BepInPlugin(Id,"Valheim Mod Menu",Version)][BepInProcess("valheim.exe")]
    public sealed class Plugin : BaseUnityPlugin {
        public const string Id="com.valheimmodproject.menu", Version="1.0.2";
        internal static Plugin Instance; internal MenuConfig Settings; internal RuntimeContext Runtime;
        internal DatabaseService Databases; internal ItemService Items; internal WorldService World; internal PlayerService Players; internal LocalStateStore State; internal MenuWindow Menu;
        Harmony harmony; float nextTick;
        /// <summary>
        /// Order matters here: State needs Runtime, Items and World need State, and World also
        /// needs Databases. Menu receives the plugin itself, so it is built after every service
        /// field is set.
        /// </summary>
        void Awake(){ Instance=this; Settings=new MenuConfig(Config); Runtime=new RuntimeContext(Logger); State=new LocalStateStore(Runtime); Databases=new DatabaseService(Runtime); Items=new ItemService(Runtime,Settings,State); World=new WorldService(Runtime,Databases,State); Players=new PlayerService(Runtime,Settings); Menu=new MenuWindow(this); harmony=new Harmony(Id); PatchInstaller.Install(harmony,Runtime); UnityEngine.SceneManagement.SceneManager.activeSceneChanged+=SceneChanged;
            Logger.LogInfo("Valheim Mod Menu "+Version+" loaded. Press "+Settings.ToggleKey.Value+". Live feature validation is recorded separately from compilation."); }
        void SceneChanged(UnityEngine.SceneManagement.Scene oldScene,UnityEngine.SceneManagement.Scene newScene){ Runtime.Run("Scene cleanup",delegate{Menu.Close();Players.Restore();World.Restore();AttackSpeed.Restore();Databases.Clear();}); }
        /// <summary>
        /// Menu input is read before the throttle so presses are never skipped. The throttle uses
        /// unscaled time, so ticks continue while the world is paused. For example, at unscaledTime
        /// 10.05 with nextTick 10.0, ticks run and nextTick becomes 10.25.
        /// </summary>
        void Update(){ if(Runtime==null)return; Runtime.Run("Menu input",delegate{Menu.Update();}); if(Time.unscaledTime<nextTick)return; nextTick=Time.unscaledTime+0.2f;
            // Players gets the interval in game time: at timeScale 0.5 it receives 0.1, and while
            // paused it receives 0.
            Runtime.Run("Database cache",delegate{Databases.Tick();}); Runtime.Run("Player effects",delegate{Players.Tick(0.2f*Time.timeScale);}); Runtime.Run("World utilities",delegate{World.Tick(Settings);}); }
        /// <summary>
        /// This runs in LateUpdate, after this frame's Update work, so an open menu always ends the
        /// frame with a free, visible cursor.
        /// </summary>
        void LateUpdate(){ if(Menu!=null&&Menu.IsOpen){Cursor.lockState=CursorLockMode.None;Cursor.visible=true;} }
        /// <summary>
        /// ExitGUIException is rethrown because IMGUI uses it to abort a GUI pass. Any other error
        /// is logged and closes the menu, so a failing draw does not repeat on every GUI event.
        /// </summary>
        void OnGUI(){ if(Menu==null)return; try{Menu.Draw();}catch(ExitGUIException){throw;}catch(Exception ex){Runtime.Error("Menu rendering",ex);Menu.Close();} }
        /// <summary>
        /// Fields are null-checked because Awake may have stopped partway. Settings are saved only
        /// after services restore their state.
        /// </summary>
        void OnDestroy(){ UnityEngine.SceneManagement.SceneManager.activeSceneChanged-=SceneChanged; if(Runtime!=null)Runtime.Run("Shutdown",delegate{if(Menu!=null){Menu.Close();Menu.Dispose();}if(Players!=null)Players.Restore();if(World!=null)World.Restore();if(State!=null)State.Save();Config.Save();});
            // Animation cleanup runs in its own labeled call, apart from the shutdown block.
            // Patches are removed last, after every restore step.
            if(Runtime!=null)Runtime.Run("Animation cleanup",AttackSpeed.Restore); if(harmony!=null)harmony.UnpatchAll(Id); Instance=null; } }
}
