// Stand-in for one managed file of the BepInEx runtime that the offline setup bundles (the real
// BepInEx 5.4.23.5 pack, HarmonyX, MonoMod and Doorstop are not served here). It holds nothing but
// the assembly name, version and, for winhttp.dll, the 64-bit machine type that
// InstallEngine.CheckRuntime inspects. Installer.csproj compiles it once per file.
using System.Reflection;
#if PRELOADER
[assembly: AssemblyVersion("5.4.23.5")]
#elif HARMONY
[assembly: AssemblyVersion("2.9.0.0")]
#elif MONOMOD
[assembly: AssemblyVersion("22.7.31.1")]
#else
[assembly: AssemblyVersion("4.5.0.0")]
#endif
