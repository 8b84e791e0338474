/*
 * Finds Valheim installations through Steam and checks that a chosen folder really holds the
 * 64-bit Windows game. RegistrySteamRoots collects Steam folders from the registry. Discover then
 * reads each root's libraryfolders.vdf to gather library paths, and each library's Valheim app
 * manifest to build candidate game folders. Every candidate goes through a validation callback,
 * and read or parse failures become warnings instead of exceptions. Vdf is a small size- and
 * depth-limited parser for Steam's key-value text format. WindowsPath adds the long-path prefix
 * and caches assembly identities that ValheimValidation uses for its file checks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Win32;

namespace ValheimModProject.Shared {
 public static class WindowsPath {
  /// <summary>
  /// Cache of assembly names keyed by the Base64 SHA-256 of the file bytes, shared across calls and
  /// guarded by a lock.
  /// </summary>
  static readonly Dictionary<string,System.Reflection.AssemblyName> identities=new Dictionary<string,System.Reflection.AssemblyName>();
  /// <summary>
  /// Only drive-letter paths of 240 or more characters get the \\?\ prefix; a 120-character path is
  /// returned fully qualified but unprefixed.
  /// </summary>
  public static string Io(string path){string full=Path.GetFullPath(path);if(full.Length<240||!SteamDiscovery.IsLocalAbsolute(full))return full;return @"\\?\"+full;}
  /// <summary>
  /// Short paths go straight to GetAssemblyName. Prefixed paths are read as bytes, capped at 100
  /// MiB, and reflection-only loaded. Identical content is loaded only once because the name is
  /// cached by hash.
  /// </summary>
  public static System.Reflection.AssemblyName AssemblyIdentity(string path){string full=Io(path);if(!full.StartsWith(@"\\?\",StringComparison.Ordinal))return System.Reflection.AssemblyName.GetAssemblyName(full);if(new FileInfo(full).Length>100*1024*1024)throw new IOException("Managed assembly exceeds the validation size limit.");byte[] bytes=File.ReadAllBytes(full);string key;using(var sha=System.Security.Cryptography.SHA256.Create())key=Convert.ToBase64String(sha.ComputeHash(bytes));lock(identities){System.Reflection.AssemblyName identity;if(!identities.TryGetValue(key,out identity)){identity=System.Reflection.Assembly.ReflectionOnlyLoad(bytes).GetName();identities.Add(key,identity);}return identity;}}
 }
/// <summary>
/// A node holds either a leaf Value or nested Children, and keys match case-insensitively.
/// </summary>
public sealed class VdfNode {
 public string Value;
 public readonly Dictionary<string,VdfNode> Children=new Dictionary<string,VdfNode>(StringComparer.OrdinalIgnoreCase);
 public VdfNode Get(string key){VdfNode node;return Children.TryGetValue(key,out node)?node:null;}
 public string Text(string key){VdfNode node=Get(key);return node==null?null:node.Value;}
}
public static class Vdf {
 /// <summary>
 /// The top level is read with nested false, so end of text finishes it and a stray closing brace
 /// is an error.
 /// </summary>
 public static VdfNode Parse(string text){var reader=new Reader(text);return reader.Read(0,false);}
 sealed class Reader {
  readonly string text;int offset;int tokens;
  /// <summary>
  /// A null input is treated as empty, and input longer than 8M characters is rejected before
  /// parsing.
  /// </summary>
  public Reader(string text){this.text=text??"";if(this.text.Length>8*1024*1024)throw new FormatException("Steam configuration is too large.");}
  string Next(){
   // Skips whitespace, byte-order marks and // comments that run to the end of the line.
   while(offset<text.Length){if(char.IsWhiteSpace(text[offset])||text[offset]==0xFEFF){offset++;continue;}if(text[offset]=='/'&&offset+1<text.Length&&text[offset+1]=='/'){while(offset<text.Length&&text[offset]!='\n')offset++;continue;}break;}
   if(offset>=text.Length)return null;
   // Each returned token counts toward the 200000 cap, including braces.
   if(++tokens>200000)throw new FormatException("Steam configuration has too many tokens.");
   char c=text[offset++];if(c=='{'||c=='}')return c.ToString();var sb=new StringBuilder();
   // Only \\ and \" are unescaped; any other backslash is kept, so a quoted a\nb stays four
   // characters.
   if(c=='"'){while(offset<text.Length){c=text[offset++];if(c=='"')return sb.ToString();if(c=='\\'&&offset<text.Length&&(text[offset]=='\\'||text[offset]=='"'))c=text[offset++];sb.Append(c);}throw new FormatException("Unterminated Steam configuration string.");}
   // Unquoted tokens end at whitespace or a brace, so key{ splits into "key" and "{".
   sb.Append(c);while(offset<text.Length&&!char.IsWhiteSpace(text[offset])&&text[offset]!='{'&&text[offset]!='}')sb.Append(text[offset++]);return sb.ToString();
  }
  public VdfNode Read(int depth,bool nested){
   if(depth>32)throw new FormatException("Steam configuration nesting limit exceeded.");
   var node=new VdfNode();
   // A repeated key overwrites the earlier one. A value of "{" recurses one level deeper, and
   // running past depth 32 throws.
   while(true){string key=Next();if(key==null){if(nested)throw new FormatException("Missing closing brace.");return node;}if(key=="}"){if(!nested)throw new FormatException("Unexpected closing brace.");return node;}if(key=="{")throw new FormatException("Missing key before object.");string value=Next();if(value==null||value=="}")throw new FormatException("Missing value for "+key+".");node.Children[key]=value=="{"?Read(depth+1,true):new VdfNode{Value=value};}
  }
 }
}
/// <summary>
/// Routes every check and read through WindowsPath.Io so long paths work.
/// </summary>
public sealed class LocalDiscoveryFiles:IDiscoveryFiles {
 public bool FileExists(string path){return File.Exists(WindowsPath.Io(path));}
 public string ReadText(string path){return File.ReadAllText(WindowsPath.Io(path));}
}
public sealed class GameLocation {
 public string Path;public string Manifest;public string BuildId;public string Version;
 public override string ToString(){return Path+"   |   "+Version;}
}
public sealed class DiscoveryResult {
 public readonly List<GameLocation> Games=new List<GameLocation>();
 public readonly List<string> Libraries=new List<string>();
 public readonly List<string> Warnings=new List<string>();
}
public static class SteamDiscovery {
 public const string AppId="892970";
 /// <summary>
 /// Checks both registry views and both hives for three value names, using the folder of SteamExe.
 /// Paths are normalised and their trailing separator trimmed so duplicates collapse in the
 /// case-insensitive set. Keys that cannot be read are skipped.
 /// </summary>
 public static List<string> RegistrySteamRoots(){var roots=new HashSet<string>(StringComparer.OrdinalIgnoreCase);foreach(var view in new[]{RegistryView.Registry32,RegistryView.Registry64})foreach(var hive in new[]{RegistryHive.CurrentUser,RegistryHive.LocalMachine})try{using(var baseKey=RegistryKey.OpenBaseKey(hive,view))using(var k=baseKey.OpenSubKey(@"Software\Valve\Steam")){if(k==null)continue;foreach(string name in new[]{"SteamPath","InstallPath","SteamExe"}){string v=k.GetValue(name) as string;if(string.IsNullOrWhiteSpace(v))continue;if(name=="SteamExe")v=Path.GetDirectoryName(v);v=Path.GetFullPath(v.Replace('/',Path.DirectorySeparatorChar));if(IsLocalAbsolute(v))roots.Add(v.TrimEnd(Path.DirectorySeparatorChar));}}}catch(IOException){}catch(UnauthorizedAccessException){}catch(System.Security.SecurityException){}catch(ArgumentException){}return roots.ToList();}
 /// <summary>
 /// Accepts only drive-letter absolute paths like C:\ or C:/ with no NUL character, so UNC and
 /// relative paths fail.
 /// </summary>
 public static bool IsLocalAbsolute(string path){return !string.IsNullOrWhiteSpace(path)&&path.Length>=3&&char.IsLetter(path[0])&&path[1]==':'&&(path[2]=='\\'||path[2]=='/')&&path.IndexOf('\0')<0;}
 public static DiscoveryResult Discover(IEnumerable<string> steamRoots,IDiscoveryFiles files,Func<string,string> validate){var result=new DiscoveryResult();var libraries=new HashSet<string>(StringComparer.OrdinalIgnoreCase);
  // Each root is itself a library. In libraryfolders only numeric keys are entries, and each gives
  // its path either as a direct value or as a "path" child.
  foreach(string root in steamRoots){if(!IsLocalAbsolute(root))continue;libraries.Add(Path.GetFullPath(root));string file=Path.Combine(root,"steamapps","libraryfolders.vdf");try{if(!files.FileExists(file))continue;VdfNode lib=Vdf.Parse(files.ReadText(file)).Get("libraryfolders");if(lib==null)throw new FormatException("Missing libraryfolders section.");foreach(var item in lib.Children){int n;if(int.TryParse(item.Key,out n)){string p=item.Value.Value??item.Value.Text("path");if(IsLocalAbsolute(p))libraries.Add(Path.GetFullPath(p));}}}
  catch(Exception ex) when (ex is IOException||ex is FormatException||ex is ArgumentException||ex is UnauthorizedAccessException){result.Warnings.Add("A Steam library configuration could not be read: "+ex.Message);}}
  // For each library the manifest's AppState appid must equal AppId. The folder is built under
  // steamapps\common from installdir, and validate returns null to accept or a warning message.
  // The games set removes the same folder reached through two libraries.
  var games=new HashSet<string>(StringComparer.OrdinalIgnoreCase);foreach(string lib in libraries){result.Libraries.Add(lib);try{string manifest=Path.Combine(lib,"steamapps","appmanifest_"+AppId+".acf");if(!files.FileExists(manifest))continue;VdfNode state=Vdf.Parse(files.ReadText(manifest)).Get("AppState");if(state==null||state.Text("appid")!=AppId)continue;string installDir=state.Text("installdir");if(!SafeInstallDirectory(installDir)){result.Warnings.Add("Rejected unsafe install directory in a Valheim manifest.");continue;}string path=Path.GetFullPath(Path.Combine(lib,"steamapps","common",installDir));string error=validate(path);if(error!=null){result.Warnings.Add(error);continue;}if(games.Add(path))result.Games.Add(new GameLocation{Path=path,Manifest=manifest,BuildId=state.Text("buildid"),Version="Steam build "+(state.Text("buildid")??"unknown")});}
   catch(Exception ex) when (ex is IOException||ex is FormatException||ex is ArgumentException||ex is UnauthorizedAccessException){result.Warnings.Add("A Valheim manifest could not be read: "+ex.Message);}}
  return result;
 }
 /// <summary>
 /// Allows a single path segment only; "Valheim" passes, while "..", "a\b" and "C:x" fail.
 /// </summary>
 public static bool SafeInstallDirectory(string value){return !string.IsNullOrWhiteSpace(value)&&value!="."&&value!=".."&&value.IndexOfAny(new[]{'/','\\',':','\0'})<0&&value.IndexOfAny(System.IO.Path.GetInvalidFileNameChars())<0;}
 public static DiscoveryResult DiscoverLocal(){return Discover(RegistrySteamRoots(),new LocalDiscoveryFiles(),ValheimValidation.IsValidValheimDirectory);}
}
public static class ValheimValidation {
 /// <summary>
 /// Returns null when the folder passes, otherwise a message for the user; any exception is also
 /// turned into a message.
 /// </summary>
 public static string IsValidValheimDirectory(string path){try{if(!SteamDiscovery.IsLocalAbsolute(path))return "Choose a local Windows game directory. Network shares and relative paths are not supported.";path=WindowsPath.Io(path);if(!Directory.Exists(path))return "The selected directory does not exist.";
  foreach(string required in new[]{"valheim.exe","UnityPlayer.dll","valheim_Data/globalgamemanagers","valheim_Data/Managed/assembly_valheim.dll","valheim_Data/Managed/UnityEngine.CoreModule.dll","MonoBleedingEdge/EmbedRuntime/mono-2.0-bdwgc.dll"})if(!File.Exists(WindowsPath.Io(Path.Combine(path,required.Replace('/',Path.DirectorySeparatorChar)))))return "This is not a complete supported Valheim installation. Missing "+required+". Select the folder containing valheim.exe.";
  // 0x8664 is the PE machine value for x64, and both the executable and UnityPlayer.dll must carry
  // it.
  if(PeMachine(Path.Combine(path,"valheim.exe"))!=0x8664||PeMachine(Path.Combine(path,"UnityPlayer.dll"))!=0x8664)return "Valheim must be the Windows 64-bit version.";
  if(WindowsPath.AssemblyIdentity(Path.Combine(path,"valheim_Data","Managed","assembly_valheim.dll")).Name!="assembly_valheim")return "The game assembly identity is invalid.";
  // steam_appid.txt is optional, but when present its trimmed text must equal AppId.
  string steamApp=Path.Combine(path,"steam_appid.txt");if(File.Exists(steamApp)&&File.ReadAllText(steamApp).Trim()!=SteamDiscovery.AppId)return "The Steam application ID does not identify Valheim.";
  return null;}catch(Exception ex){return "The selected game could not be validated: "+ex.Message;}}
 /// <summary>
 /// Requires the MZ signature and reads the PE header offset at 0x3C, which must lie between 64 and
 /// six bytes before the end. It then checks the PE\0\0 signature and returns the machine field, or
 /// 0 for any failed check.
 /// </summary>
 public static ushort PeMachine(string file){using(var stream=File.OpenRead(WindowsPath.Io(file)))using(var reader=new BinaryReader(stream)){if(stream.Length<128||reader.ReadUInt16()!=0x5A4D)return 0;stream.Position=0x3C;int offset=reader.ReadInt32();if(offset<64||offset>stream.Length-6)return 0;stream.Position=offset;if(reader.ReadUInt32()!=0x00004550)return 0;return reader.ReadUInt16();}}
}
}
