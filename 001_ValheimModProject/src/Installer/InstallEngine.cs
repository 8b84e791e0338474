/*
 * Installs, checks and removes the mod's files inside a game directory, and records what it wrote
 * in a JSON manifest under the metadata folder. LoadPayload unpacks the embedded zip and the
 * uninstaller into PayloadFile entries. Plan checks the directory and runtime, then compares each
 * payload file with the disk and the existing manifest to pick one action per file. Install runs
 * Plan again and stops unless the fresh steps match the approved ones. It then writes under an
 * exclusive lock file, with backups and rollback, and writes the manifest last. Uninstall removes
 * or restores only owned files that are unchanged, and every disk path first passes through
 * SafePath.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Text;
using ValheimModProject.Shared;

namespace ValheimModProject.Installer {
    public static class InstallEngine {
        public const string MetadataDirectory = "ValheimModProject";
        public const string ManifestPath = MetadataDirectory + "/InstalledFilesManifest.json";

        /// <summary>
        /// Produces uppercase hex SHA-256 with the dashes removed, always 64 characters. All hash
        /// checks here compare these strings exactly, so Hash and FileHash must keep the same
        /// format.
        /// </summary>
        public static string Hash(byte[] bytes) { using (var sha = SHA256.Create()) return BitConverter.ToString(sha.ComputeHash(bytes)).Replace("-", ""); }
        /// <summary>
        /// Streams the file instead of loading it into memory, and gives the same format as Hash so
        /// disk and payload hashes compare directly.
        /// </summary>
        public static string FileHash(string file) { using (var sha = SHA256.Create()) using (var s=File.OpenRead(file)) return BitConverter.ToString(sha.ComputeHash(s)).Replace("-", ""); }
        /// <summary>
        /// The deserialized value can be null, which ReadManifest checks.
        /// </summary>
        public static T ReadJson<T>(string path) { using (var s=File.OpenRead(path)) { var ser=new DataContractJsonSerializer(typeof(T)); return (T)ser.ReadObject(s); } }
        public static byte[] JsonBytes<T>(T value) { using (var s=new MemoryStream()) { var ser=new DataContractJsonSerializer(typeof(T)); ser.WriteObject(s, value); return s.ToArray(); } }

        /// <summary>
        /// Returns the full path under root or throws IOException. Empty, rooted and NUL-containing
        /// paths are rejected first, and so is any path with a colon, which covers drive letters
        /// and alternate data streams.
        /// </summary>
        public static string SafePath(string root, string relative) {
            if (string.IsNullOrWhiteSpace(relative) || Path.IsPathRooted(relative) || relative.IndexOf(':') >= 0 || relative.IndexOf('\0') >= 0) throw new IOException("Rejected unsafe installation path.");
            // Both separators are normalized before splitting, so "BepInEx\core/x.dll" becomes
            // three segments.
            var parts = relative.Replace('\\', '/').Split('/');
            // Every segment must be non-blank, not "." or "..", must not end in a dot or a space
            // (Windows strips these), and must hold no invalid filename characters. A doubled
            // slash yields an empty segment and fails.
            if (parts.Any(p => string.IsNullOrWhiteSpace(p) || p == "." || p == ".." || p.EndsWith(".", StringComparison.Ordinal) || p.EndsWith(" ", StringComparison.Ordinal) || p.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)) throw new IOException("Rejected unsafe installation path.");
            if (parts.Any(p => IsDeviceName(p))) throw new IOException("Reserved Windows device names are not valid installation paths.");
            // The trailing separator on prefix stops a sibling such as "GameX" from matching the
            // root "Game". The match ignores case, as Windows paths do.
            var rootFull=Path.GetFullPath(root).TrimEnd(Path.DirectorySeparatorChar); var prefix=rootFull+Path.DirectorySeparatorChar; var full=Path.GetFullPath(Path.Combine(prefix, Path.Combine(parts))); if(!full.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)) throw new IOException("Installation path escapes the game directory.");
            // Walks from the root through each segment, checking the root, every existing
            // directory and the final file for a reparse point, so a link anywhere on the route
            // aborts. Components that do not exist yet pass.
            var current=prefix.TrimEnd(Path.DirectorySeparatorChar); RejectReparse(current); foreach(var p in parts){ current=Path.Combine(current,p); RejectReparse(current);} return WindowsPath.Io(full);
        }
        private static bool IsDeviceName(string part) {
            // Only the text before the first dot counts, so "nul.txt" and "COM1.tar.gz" are both
            // treated as reserved.
            var stem=part.Split('.')[0].ToUpperInvariant();
            // COM and LPT need exactly one digit from 1 to 9 after them: "COM1" matches, while
            // "COM0" and "COM10" do not.
            return stem=="CON"||stem=="PRN"||stem=="AUX"||stem=="NUL"||(stem.Length==4&&(stem.StartsWith("COM",StringComparison.Ordinal)||stem.StartsWith("LPT",StringComparison.Ordinal))&&stem[3]>='1'&&stem[3]<='9');
        }
        /// <summary>
        /// Existence is checked first because GetAttributes throws for a missing path. The message
        /// holds only the last name.
        /// </summary>
        private static void RejectReparse(string path) { path=WindowsPath.Io(path); if((Directory.Exists(path)||File.Exists(path))&&(File.GetAttributes(path)&FileAttributes.ReparsePoint)!=0) throw new IOException("Installation through a symbolic link or junction is not supported: "+Path.GetFileName(path)); }

        /// <summary>
        /// Each prefix ends in a slash, so "ValheimModProjectX/a" is not a project path.
        /// </summary>
        public static bool ProjectPath(string relative) { var r=relative.Replace('\\','/'); return r.StartsWith("BepInEx/plugins/ValheimModProject/",StringComparison.OrdinalIgnoreCase)||r.StartsWith("ValheimModProject/",StringComparison.OrdinalIgnoreCase); }
        /// <summary>
        /// Runtime files are a fixed set of root and config files plus DLLs directly in
        /// BepInEx/core. "BepInEx/core/sub/a.dll" fails the no-further-slash test.
        /// </summary>
        public static bool RuntimePath(string relative) { var r=relative.Replace('\\','/'); return r.Equals("winhttp.dll",StringComparison.OrdinalIgnoreCase)||r.Equals("doorstop_config.ini",StringComparison.OrdinalIgnoreCase)||r.Equals(".doorstop_version",StringComparison.OrdinalIgnoreCase)||r.Equals("BepInEx/config/BepInEx.cfg",StringComparison.OrdinalIgnoreCase)||(r.StartsWith("BepInEx/core/",StringComparison.OrdinalIgnoreCase)&&r.EndsWith(".dll",StringComparison.OrdinalIgnoreCase)&&r.Substring("BepInEx/core/".Length).IndexOf('/')<0); }
        /// <summary>
        /// Shared destinations are never recorded as owned, so uninstall leaves them in place.
        /// </summary>
        public static bool SharedDestination(string relative) { var r=relative.Replace('\\','/'); return RuntimePath(r) || r.StartsWith("ValheimModProject/licenses/",StringComparison.OrdinalIgnoreCase) || r.StartsWith("ValheimModProject/dependencies/sources/",StringComparison.OrdinalIgnoreCase); }

        public static InstallManifest ReadManifest(string game) {
            // A missing manifest means nothing is installed and yields an empty manifest.
            var p=SafePath(game,ManifestPath); if(!File.Exists(p)) return new InstallManifest(); var m=ReadJson<InstallManifest>(p);
            // Requires the expected project name and schema 1, and caps the list at 10000 entries.
            if(m==null || m.Project!=MetadataDirectory || m.Schema!=1 || m.Files==null || m.Files.Count>10000) throw new IOException("The installed-files manifest is invalid.");
            // Each entry's path is checked again. Duplicates are found ignoring case after slash
            // normalization, owned entries must be unshared project paths, and backups must lie
            // under Backups. An edited manifest therefore cannot send uninstall to delete or
            // restore files elsewhere.
            var seen=new HashSet<string>(StringComparer.OrdinalIgnoreCase); foreach(var f in m.Files){ SafePath(game,f.RelativePath); if(!seen.Add(f.RelativePath.Replace('\\','/'))) throw new IOException("The installation manifest contains a duplicate path."); if(f.Owned && (!ProjectPath(f.RelativePath)||f.Shared)) throw new IOException("The installation manifest claims an unrelated or shared file."); if(!string.IsNullOrEmpty(f.OriginalBackup)){ if(!f.OriginalBackup.Replace('\\','/').StartsWith("ValheimModProject/Backups/",StringComparison.OrdinalIgnoreCase)) throw new IOException("Invalid backup path in manifest."); SafePath(game,f.OriginalBackup);} }
            return m;
        }

        public static List<PayloadFile> LoadPayload() {
            var list=new List<PayloadFile>();
            using (var stream=Assembly.GetExecutingAssembly().GetManifestResourceStream("ValheimModProject.Payload")) {
                if(stream==null) throw new IOException("The offline payload is missing.");
                // Directory entries are skipped. Each entry may be at most 100 MiB uncompressed
                // and must target a project or runtime path. The component label is picked in
                // order: runtime, other shared, .dll as Mod, else Documentation.
                using (var zip=new ZipArchive(stream,ZipArchiveMode.Read)) foreach(var e in zip.Entries){ if(e.FullName.EndsWith("/",StringComparison.Ordinal)) continue; if(e.Length>100*1024*1024) throw new IOException("Payload entry exceeds the size limit."); if(!ProjectPath(e.FullName) && !RuntimePath(e.FullName)) throw new IOException("Unexpected payload destination."); using(var input=e.Open()) using(var ms=new MemoryStream()){input.CopyTo(ms); list.Add(new PayloadFile{RelativePath=e.FullName,Shared=SharedDestination(e.FullName),Component=RuntimePath(e.FullName)?"BepInEx runtime":(SharedDestination(e.FullName)?"Shared notices and source":(e.FullName.EndsWith(".dll",StringComparison.OrdinalIgnoreCase)?"Mod":"Documentation")),Data=ms.ToArray()});}}}
            byte[] uninstallerBytes;
            using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("ValheimModProject.Uninstaller")) {
                // Without an embedded uninstaller resource, the running executable's own bytes are
                // used.
                if (stream == null) uninstallerBytes = File.ReadAllBytes(Assembly.GetExecutingAssembly().Location);
                else using (var ms = new MemoryStream()) {stream.CopyTo(ms);uninstallerBytes=ms.ToArray();}
            }
            list.Add(new PayloadFile{RelativePath=MetadataDirectory+"/Uninstall.exe",Component="Uninstaller",Data=uninstallerBytes});
            return list;
        }

        /// <summary>
        /// Returns a status line. Sets error to null only when the existing runtime passes every
        /// check; any exception inside is caught and becomes the error.
        /// </summary>
        public static string CheckRuntime(string game, out string error) {
            // A missing core DLL is reported without throwing, so Plan can still choose to install
            // the bundled runtime.
            error=null; var core=SafePath(game,"BepInEx/core/BepInEx.dll"); if(!File.Exists(core)) { error="A compatible BepInEx 5 Mono runtime is required. The full setup includes one for a clean installation."; return "BepInEx: missing. Jotunn: optional and unused."; }
            try {
                var version=WindowsPath.AssemblyIdentity(core);
                // An older build is accepted only when both the core and the preloader hashes
                // equal the recorded values.
                var exactPack = version.Version==new Version(5,4,23,3) && FileHash(core)=="E9AC3A950E91E71B13DF5480B36CE06AF27E981A688F0E62125B674D03A0713A" && File.Exists(SafePath(game,"BepInEx/core/BepInEx.Preloader.dll")) && FileHash(SafePath(game,"BepInEx/core/BepInEx.Preloader.dll"))=="94A1EDC61FC60CE1C79EBA21BB95E0C6D0BF5A2A01857EA365B979B57BF34BD3";
                if(version.Name!="BepInEx" || version.Version.Major!=5 || (version.Version<new Version(5,4,23,5) && !exactPack)) throw new IOException("Existing BepInEx "+version.Version+" is outside this package's compatibility checks. Supported: Mono 5.4.23.5+ or the verified Valheim pack 5.4.2333 binaries. Existing runtime files are preserved; no automatic downgrade or replacement is performed.");
                // The identity read serves only as a throwing check that each required assembly
                // can be read.
                foreach(var relative in new[]{"BepInEx.Preloader.dll","0Harmony.dll","Mono.Cecil.dll","MonoMod.RuntimeDetour.dll","MonoMod.Utils.dll"}) { var p=SafePath(game,"BepInEx/core/"+relative); if(!File.Exists(p)) throw new IOException("Incomplete BepInEx runtime: "+relative+" is missing."); WindowsPath.AssemblyIdentity(p); }
                var harmony=WindowsPath.AssemblyIdentity(SafePath(game,"BepInEx/core/0Harmony.dll")); if(harmony.Version.Major!=2 || harmony.Version<new Version(2,9,0,0)) throw new IOException("HarmonyX 2.9 or a compatible newer 2.x version is required.");
                // 0x8664 is the PE machine value for x64.
                var loader=SafePath(game,"winhttp.dll"); if(!File.Exists(loader)||ValheimValidation.PeMachine(loader)!=0x8664) throw new IOException("The 64-bit Doorstop loader is missing or invalid.");
                var cfg=SafePath(game,"doorstop_config.ini"); if(!File.Exists(cfg)) throw new IOException("Doorstop configuration is missing."); var text=File.ReadAllText(cfg); bool enabled=false,target=false;
                // Skips # and ; comments and lines without '='. Section headers are ignored and a
                // later key overrides an earlier one. Quotes are trimmed and backslashes become
                // slashes, so a backslashed preloader path also matches.
                foreach(var line in text.Split('\n')) { var l=line.Trim(); if(l.StartsWith("#",StringComparison.Ordinal)||l.StartsWith(";",StringComparison.Ordinal)) continue; var eq=l.IndexOf('='); if(eq<0) continue; var key=l.Substring(0,eq).Trim(); var value=l.Substring(eq+1).Trim().Trim('"').Replace('\\','/'); if(key.Equals("enabled",StringComparison.OrdinalIgnoreCase)) enabled=value.Equals("true",StringComparison.OrdinalIgnoreCase); if(key.Equals("target_assembly",StringComparison.OrdinalIgnoreCase)) target=value.Equals("BepInEx/core/BepInEx.Preloader.dll",StringComparison.OrdinalIgnoreCase); }
                if(!enabled || !target) throw new IOException("Doorstop must be enabled and target the BepInEx preloader using its relative path.");
                // Jotunn is only reported; an unreadable copy does not fail the check.
                var jotunnVersion="not installed; not required"; var plugins=SafePath(game,"BepInEx/plugins"); if(Directory.Exists(plugins)) foreach(var dll in EnumeratePluginFiles(plugins)) if(Path.GetFileName(dll).Equals("Jotunn.dll",StringComparison.OrdinalIgnoreCase)) { try{jotunnVersion=WindowsPath.AssemblyIdentity(dll).Version+" (left untouched)";}catch{jotunnVersion="present, unreadable (left untouched)";}}
                return "BepInEx "+version.Version+" / HarmonyX "+harmony.Version+" — reuse existing runtime. Jotunn: "+jotunnVersion+". Unity 6 loader execution has not been verified by this installer.";
            } catch(Exception e) { error=e.Message; return "BepInEx: incompatible or incomplete."; }
        }

        /// <summary>
        /// Recursively yields .dll files, skipping any file or subdirectory that is a reparse point
        /// so the walk cannot follow links.
        /// </summary>
        private static IEnumerable<string> EnumeratePluginFiles(string directory) { foreach(var file in Directory.GetFiles(directory,"*.dll")) if((File.GetAttributes(file)&FileAttributes.ReparsePoint)==0) yield return file; foreach(var child in Directory.GetDirectories(directory)) if((File.GetAttributes(child)&FileAttributes.ReparsePoint)==0) foreach(var file in EnumeratePluginFiles(child)) yield return file; }

        /// <summary>
        /// Collects errors in the plan instead of throwing. Passing validate=false skips the
        /// directory, runtime and process checks.
        /// </summary>
        public static InstallPlan Plan(string game, IList<PayloadFile> payload, bool validate = true) {
            var plan=new InstallPlan{GamePath=Path.GetFullPath(game)}; bool createRuntime=false;
            if(validate) {
                var valheim=ValheimValidation.IsValidValheimDirectory(game); if(valheim!=null) {plan.Errors.Add(valheim); return plan;}
                string runtimeError; plan.DependencyStatus=CheckRuntime(game,out runtimeError);
                // createRuntime means the existing runtime passed, so runtime payload files are
                // only reused or skipped. If the check failed, the bundle may still go in when no
                // core DLL exists or the core DLL hashes equal to the bundled copy, as a repair.
                // Otherwise the check's error stands.
                if(runtimeError==null) createRuntime=true; else if(!File.Exists(SafePath(game,"BepInEx/core/BepInEx.dll"))||payload.Any(f=>f.Shared&&f.RelativePath.Equals("BepInEx/core/BepInEx.dll",StringComparison.OrdinalIgnoreCase)&&f.Hash==FileHash(SafePath(game,"BepInEx/core/BepInEx.dll")))) {
                    // The bundle counts as complete only if all nine named runtime files appear as
                    // shared payload entries.
                    if(new[]{"winhttp.dll","doorstop_config.ini","BepInEx/config/BepInEx.cfg","BepInEx/core/BepInEx.dll","BepInEx/core/BepInEx.Preloader.dll","BepInEx/core/0Harmony.dll","BepInEx/core/Mono.Cecil.dll","BepInEx/core/MonoMod.RuntimeDetour.dll","BepInEx/core/MonoMod.Utils.dll"}.All(name=>payload.Any(f=>f.Shared&&f.RelativePath.Equals(name,StringComparison.OrdinalIgnoreCase)))) plan.DependencyStatus="Install bundled BepInEx 5.4.23.5, HarmonyX 2.9, MonoMod, Cecil and Doorstop 4.5.0, or repair missing files from this matching bundle. No download is needed. Shared runtime files and notices are preserved on uninstall. Jotunn is not required."; else plan.Errors.Add("The bundled runtime payload is incomplete. Use the complete offline setup package.");
                } else plan.Errors.Add(runtimeError);
                // Adds at most one error; the first process found is disposed and the loop stops.
                foreach(var p in Process.GetProcessesByName("valheim")) { p.Dispose(); plan.Errors.Add("Close Valheim before installing, repairing, or uninstalling."); break; }
            }
            try {
                var manifest=ReadManifest(game); var seen=new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach(var file in payload) {
                    // Paths must be unique, and the shared flag must match the destination class.
                    // When the runtime passed, a runtime file absent on disk is left out of the
                    // plan entirely. Previous is the manifest entry for the same path, ignoring
                    // case.
                    var target=SafePath(game,file.RelativePath); if(!seen.Add(file.RelativePath.Replace('\\','/'))) throw new IOException("Duplicate payload destination."); if((file.Shared&&!SharedDestination(file.RelativePath))||(!file.Shared&&!ProjectPath(file.RelativePath))) throw new IOException("Unexpected shared or project payload destination."); if(createRuntime && RuntimePath(file.RelativePath) && !File.Exists(target)) continue; var previous=manifest.Files.FirstOrDefault(x=>x.RelativePath.Equals(file.RelativePath,StringComparison.OrdinalIgnoreCase)); var step=new InstallStep{File=file,Previous=previous};
                    if(!File.Exists(target)) step.Action="install"; else {
                        step.PreviousHash=FileHash(target);
                        // When the runtime passed, existing runtime files are reused, and an
                        // existing shared BepInEx.cfg is always reused. Identical content is kept
                        // if owned, else reused. A differing shared or unowned file blocks; a
                        // differing owned file is backed up and replaced.
                        if(createRuntime && RuntimePath(file.RelativePath) || (file.Shared && file.RelativePath.Equals("BepInEx/config/BepInEx.cfg",StringComparison.OrdinalIgnoreCase))) step.Action="reuse";
                        else if(step.PreviousHash==file.Hash) step.Action=previous!=null&&previous.Owned?"keep":"reuse";
                        else if(file.Shared) { step.Action="blocked"; plan.Errors.Add("A different shared file already exists at "+file.RelativePath+". It will not be overwritten."); }
                        else if(previous!=null&&previous.Owned) step.Action="backup and replace";
                        else { step.Action="blocked"; plan.Errors.Add("An unowned file already exists at "+file.RelativePath+". It will not be replaced."); }
                    }
                    plan.Steps.Add(step);
                }
            } catch(Exception e) { plan.Errors.Add(e.Message); }
            return plan;
        }

        /// <summary>
        /// Writes to a random temp file in the same directory, flushes it to disk, then swaps it in
        /// by Replace or Move, so readers see only old or new content. The finally deletes the temp
        /// file if the swap failed.
        /// </summary>
        private static void AtomicWrite(string destination, byte[] bytes) { Directory.CreateDirectory(Path.GetDirectoryName(destination)); var temp=Path.Combine(Path.GetDirectoryName(destination),Path.GetRandomFileName()); try{using(var s=new FileStream(temp,FileMode.CreateNew,FileAccess.Write,FileShare.None)){s.Write(bytes,0,bytes.Length);s.Flush(true);} if(File.Exists(destination)) File.Replace(temp,destination,null); else File.Move(temp,destination);} finally{if(File.Exists(temp)) File.Delete(temp);} }
        /// <summary>
        /// Gives the version stored in the manifest. DLLs report their assembly version, falling
        /// back to the native file version for the loader.
        /// </summary>
        private static string ComponentVersion(string destination, PayloadFile file) { if(!file.Shared) return "1.0.2"; if(!RuntimePath(file.RelativePath)) return "5.4.23.5 notices/source bundle"; if(file.RelativePath.Equals(".doorstop_version",StringComparison.OrdinalIgnoreCase)) return File.ReadAllText(destination).Trim(); if(!file.RelativePath.EndsWith(".dll",StringComparison.OrdinalIgnoreCase)) return "Shared configuration"; try { return WindowsPath.AssemblyIdentity(destination).Version.ToString(); } catch { try { return FileVersionInfo.GetVersionInfo(destination).FileVersion ?? "Unversioned native loader"; } catch { return "Native loader; see recorded hash"; } } }
        /// <summary>
        /// progress receives the step text and a percentage. testFault is called with the step
        /// count after each step, so a test can throw to exercise rollback.
        /// </summary>
        public static void Install(InstallPlan approvedPlan, Action<string,int> progress, Action<int> testFault=null, bool validate=true) {
            // Replans from the approved files and requires each step's prior hash and action to
            // match by position, so a disk change since review aborts before any write.
            var game=approvedPlan.GamePath; var fresh=Plan(game,approvedPlan.Steps.Select(s=>s.File).ToList(),validate); if(!approvedPlan.CanInstall || !fresh.CanInstall) throw new IOException(string.Join(Environment.NewLine,fresh.Errors.Concat(approvedPlan.Errors))); if(fresh.Steps.Count!=approvedPlan.Steps.Count || fresh.Steps.Where((s,i)=>s.PreviousHash!=approvedPlan.Steps[i].PreviousHash||s.Action!=approvedPlan.Steps[i].Action).Any()) throw new IOException("Files changed after review. Rescan before installing.");
            // The lock file is opened with no sharing, so a concurrent install or uninstall fails
            // to open it. DeleteOnClose removes it on dispose.
            var lockPath=SafePath(game,MetadataDirectory+"/operation.lock"); Directory.CreateDirectory(Path.GetDirectoryName(lockPath)); using(var gate=new FileStream(lockPath,FileMode.OpenOrCreate,FileAccess.ReadWrite,FileShare.None,1,FileOptions.DeleteOnClose)) {
            // The transaction id is a UTC timestamp plus 8 GUID hex characters and names one
            // backup folder per run. rollback pairs each written target with its prior bytes, or
            // null if it was absent.
            var oldManifest=ReadManifest(game); var manifest=new InstallManifest(); var rollback=new List<Tuple<string,byte[]>>(); string transaction=DateTime.UtcNow.ToString("yyyyMMdd-HHmmss")+"-"+Guid.NewGuid().ToString("N").Substring(0,8);
            try {
                // Each target must still hash to the planned value, which is null when the file is
                // absent. The manifest's existing backup carries forward by default.
                int count=0; foreach(var step in fresh.Steps) { var target=SafePath(game,step.File.RelativePath); var hash=File.Exists(target)?FileHash(target):null; if(hash!=step.PreviousHash) throw new IOException("A destination changed during installation."); string backup=step.Previous==null?null:step.Previous.OriginalBackup;
                    // Prior content is backed up under the first 16 hex characters of the
                    // lowercased path's hash. That new backup is recorded only when the previous
                    // entry had none and the disk content differed from its recorded hash. Each
                    // written file is then hash-verified.
                    if(step.Action=="install" || step.Action=="backup and replace") { byte[] previous=File.Exists(target)?File.ReadAllBytes(target):null; if(previous!=null) { var r="ValheimModProject/Backups/"+transaction+"/"+Hash(Encoding.UTF8.GetBytes(step.File.RelativePath.ToLowerInvariant())).Substring(0,16)+".bak"; AtomicWrite(SafePath(game,r),previous); if(step.Previous!=null&&step.Previous.Hash!=step.PreviousHash&&string.IsNullOrEmpty(backup))backup=r; } rollback.Add(Tuple.Create(target,previous)); AtomicWrite(target,step.File.Data); if(FileHash(target)!=step.File.Hash) throw new IOException("Installed file verification failed."); }
                    // Reused and shared files are never owned. The percentage is count*100/total;
                    // for example, step 3 of 8 reports 37.
                    manifest.Files.Add(new InstalledFile{RelativePath=step.File.RelativePath,Hash=step.Action=="reuse"?step.PreviousHash:step.File.Hash,Component=step.File.Component,Version=ComponentVersion(target,step.File),Shared=step.File.Shared,Owned=!step.File.Shared && step.Action!="reuse",OriginalBackup=backup}); count++; progress(step.ToString(),count*100/Math.Max(1,fresh.Steps.Count)); if(testFault!=null)testFault(count);
                }
                // Old entries for paths missing from this payload are carried over, so files from
                // earlier installs stay tracked.
                foreach(var old in oldManifest.Files) if(!manifest.Files.Any(f=>f.RelativePath.Equals(old.RelativePath,StringComparison.OrdinalIgnoreCase)))manifest.Files.Add(old);
                // A failed runtime check after copying throws into the rollback.
                if(validate) { string error; CheckRuntime(game,out error); if(error!=null) throw new IOException("Runtime validation after copying failed: "+error); }
                // The manifest is written last, so any earlier failure leaves the old manifest in
                // place.
                AtomicWrite(SafePath(game,ManifestPath),JsonBytes(manifest));
            } catch { foreach(var item in rollback.AsEnumerable().Reverse()) { if(item.Item2==null) { if(File.Exists(item.Item1)) File.Delete(item.Item1);} else AtomicWrite(item.Item1,item.Item2);} throw; }
            }
        }

        /// <summary>
        /// Returns the decision for each file. dryRun gives the same report without locking,
        /// writing or deleting.
        /// </summary>
        public static List<string> Uninstall(string game, bool dryRun, bool validate=true) {
            if(validate) { var valheim=ValheimValidation.IsValidValheimDirectory(game); if(valheim!=null) throw new IOException(valheim); foreach(var p in Process.GetProcessesByName("valheim")) { p.Dispose(); throw new IOException("Close Valheim before uninstalling."); } }
            var m=ReadManifest(game); var report=new List<string>(); var remaining=new List<InstalledFile>();
            if(!File.Exists(SafePath(game,ManifestPath))) { report.Add("No project installation manifest was found."); return report; }
            FileStream gate=null; if(!dryRun) gate=new FileStream(SafePath(game,MetadataDirectory+"/operation.lock"),FileMode.OpenOrCreate,FileAccess.ReadWrite,FileShare.None,1,FileOptions.DeleteOnClose);
            try {
            foreach(var f in m.Files) {
                // Shared or reused entries are reported and dropped from the manifest. Files
                // already gone are dropped silently. A hash mismatch means the file changed since
                // install, so both the file and its entry are kept.
                if(!f.Owned||f.Shared){report.Add("PRESERVE shared or reused "+f.RelativePath);continue;} var path=SafePath(game,f.RelativePath); if(!File.Exists(path)) continue; if(FileHash(path)!=f.Hash) { report.Add("PRESERVE modified "+f.RelativePath); remaining.Add(f); continue; }
                // When a backup is recorded, the original content is restored instead of deleting
                // the file. A missing backup keeps both the file and its entry.
                if(!string.IsNullOrEmpty(f.OriginalBackup)) { var backup=SafePath(game,f.OriginalBackup); if(!File.Exists(backup)) { report.Add("PRESERVE missing backup "+f.RelativePath); remaining.Add(f); continue; } report.Add("RESTORE backup "+f.RelativePath); if(!dryRun) AtomicWrite(path,File.ReadAllBytes(backup)); }
                else { report.Add("REMOVE "+f.RelativePath); if(!dryRun) try { File.Delete(path); } catch(Exception e) when (e is IOException || e is UnauthorizedAccessException) { remaining.Add(f); report.Add("RETAIN in-use file; rerun the original setup to finish: "+f.RelativePath); } }
            }
            // Deletes the manifest once nothing remains; otherwise rewrites it with only the
            // retained entries so a later run can finish them.
            if(!dryRun) { if(remaining.Count==0) File.Delete(SafePath(game,ManifestPath)); else { m.Files=remaining; AtomicWrite(SafePath(game,ManifestPath),JsonBytes(m)); } }
            report.Add("Shared dependencies, mod settings, bookmarks, backups, other mods and all saves are preserved."); return report;
            } finally { if(gate!=null) gate.Dispose(); }
        }
    }
}
