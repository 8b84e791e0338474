/*
 * Keeps the menu's favorites, recent entries and bookmarks in a JSON file under the BepInEx config
 * folder, and applies changes to the local player. LocalStateStore loads the file once when it is
 * constructed and saves after every Recent or Favorite change. PlayerService records the original
 * god, ghost and fly flags and the noclip collision state before changing them, so Restore can put
 * them back. Field overrides are always scaled from their recorded original values. Player actions
 * use runtime's current player and report through Notify.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ValheimModProject.Shared;
namespace ValheimModProject.Services {
public sealed class LocalStateStore {
 readonly ValheimModProject.Core.RuntimeContext runtime;
 public string DirectoryPath=>System.IO.Path.Combine(BepInEx.Paths.ConfigPath,"ValheimModProject");
 public ValheimModProject.Models.LocalState Data=new ValheimModProject.Models.LocalState();
 /// <summary>
 /// A missing file keeps the default Data. Files over 16 MiB, unparseable files, and files with a
 /// schema other than 1 or a null list are rejected. The rejected file is copied aside with a UTC
 /// timestamp suffix and the exception is rethrown, so Data stays at its default.
 /// </summary>
 public LocalStateStore(ValheimModProject.Core.RuntimeContext runtime){this.runtime=runtime;runtime.Run("Load menu data",()=>{
  string path=System.IO.Path.Combine(DirectoryPath,"state.json");
  if(!System.IO.File.Exists(path)) return;
  try{
   if(new System.IO.FileInfo(path).Length>16*1024*1024) throw new System.IO.IOException("Menu data exceeds the supported file size.");
   var data=JsonUtility.FromJson<ValheimModProject.Models.LocalState>(System.IO.File.ReadAllText(path));
   if(data==null||data.Schema!=1||data.Favorites==null||data.Recent==null||data.Bookmarks==null) throw new System.IO.IOException("Invalid menu data.");
   Data=data;
  }catch{System.IO.File.Copy(path,path+".unreadable-"+System.DateTime.UtcNow.ToString("yyyyMMddHHmmss"),false);throw;}
 });}
 /// <summary>
 /// Writes state.json.tmp first, then swaps it in with File.Replace, which keeps the old file as
 /// state.json.previous. The first save uses Move instead, because Replace needs an existing
 /// destination.
 /// </summary>
 public void Save(){runtime.Run("Save menu data",()=>{
  System.IO.Directory.CreateDirectory(DirectoryPath);
  string path=System.IO.Path.Combine(DirectoryPath,"state.json"),temporary=path+".tmp";
  System.IO.File.WriteAllText(temporary,JsonUtility.ToJson(Data,true));
  if(System.IO.File.Exists(path)) System.IO.File.Replace(temporary,path,path+".previous");else System.IO.File.Move(temporary,path);
 });}
 /// <summary>
 /// Moves the id to the front and removes any earlier copy, so the list holds no duplicates. The
 /// list is capped at 100 entries: with 101 entries, RemoveRange(100,1) drops the oldest.
 /// </summary>
 public void Recent(string id){Data.Recent.Remove(id);Data.Recent.Insert(0,id);if(Data.Recent.Count>100)Data.Recent.RemoveRange(100,Data.Recent.Count-100);Save();}
 /// <summary>
 /// Works as a toggle: Remove returns false when the id is absent, and the id is then added.
 /// </summary>
 public void Favorite(string id){if(!Data.Favorites.Remove(id))Data.Favorites.Add(id);Save();}
}
public sealed class PlayerService {
 readonly ValheimModProject.Core.RuntimeContext runtime;
 readonly ValheimModProject.Config.MenuConfig settings;
 Player active;
 /// <summary>
 /// The applied flags mark which native modes this service has changed. The original flags hold
 /// each mode's state as first seen.
 /// </summary>
 bool godApplied, ghostApplied, flyApplied, originalGod, originalGhost, originalFly;
 Rigidbody noclipBody;
 bool oldCollisions;
 Vector3 safeNoclipPosition;
 readonly ValheimModProject.Core.FieldOverrides fields=new ValheimModProject.Core.FieldOverrides();
 public PlayerService(ValheimModProject.Core.RuntimeContext runtime,ValheimModProject.Config.MenuConfig settings){this.runtime=runtime;this.settings=settings;}
 /// <summary>
 /// The original is captured only on the first enable, so repeated calls keep the state from before
 /// the menu changed it. Disabling acts only if the mode was applied, and only while the mode is
 /// on. If god mode was already on beforehand, original is true and the mode stays on.
 /// </summary>
 void ToggleNative(bool on,ref bool applied,ref bool original,System.Func<bool> get,System.Action<bool> set){if(on){if(!applied){original=get();applied=true;}if(!get())set(true);}else if(applied){if(get())set(original);applied=false;}}
 /// <summary>
 /// Scaling from the original value stops repeated calls from compounding. For example, an original
 /// of 5 with a factor of 1.5 gives 7.5 every time.
 /// </summary>
 void ScaleField(object target,string name,string option){fields.Set(target,name,fields.OriginalFloat(target,name)*settings.Get(option),settings.Get(option)!=1f);}
 public void RefillDurability(Player player){
  if(!runtime.CanMutate||player!=runtime.Player)return;
  foreach(var item in player.GetInventory().GetAllItems()) if(item.m_shared.m_useDurability)
   if(settings.On("Durability")||(settings.On("Hammer")&&item.m_shared.m_buildPieces!=null)) item.m_durability=SafeValues.Clamp(item.GetMaxDurability(),0f,SafeValues.MaximumStat);
 }
 /// <summary>
 /// Runs every 0.2 seconds with the interval in game time. A new local player first gets the old
 /// one's changes restored. Native modes follow their toggles (noclip also flies), noclip keeps the
 /// rigidbody's collisions off and remembers where it began, and the bars and regeneration follow
 /// the PLAYER settings. Multipliers scale recorded originals; overrides of 0 restore them.
 /// </summary>
 public void Tick(float interval){
  var player=runtime.Player;if(player!=active){Restore();active=player;}
  if(player==null||!runtime.CanMutate)return;
  ToggleNative(settings.On("God"),ref godApplied,ref originalGod,player.InGodMode,player.SetGodMode);
  ToggleNative(settings.On("Ghost"),ref ghostApplied,ref originalGhost,player.InGhostMode,player.SetGhostMode);
  ToggleNative(settings.On("Fly")||settings.On("Noclip"),ref flyApplied,ref originalFly,player.InDebugFlyMode,on=>{if(player.InDebugFlyMode()!=on)player.ToggleDebugFly();});
  if(!settings.On("Noclip"))RestoreNoclip(true);else if(noclipBody==null&&(noclipBody=player.GetComponent<Rigidbody>())!=null){oldCollisions=noclipBody.detectCollisions;safeNoclipPosition=player.transform.position;noclipBody.detectCollisions=false;}
  if(settings.On("Health"))player.SetHealth(player.GetMaxHealth());else if(settings.Get("HealthRegen")>0f)player.Heal(Mathf.Min(settings.Get("HealthRegen")*interval,player.GetMaxHealth()-player.GetHealth()),false);
  if(settings.On("Stamina"))player.AddStamina(player.GetMaxStamina());
  if(settings.On("Eitr"))player.AddEitr(player.GetMaxEitr());
  if(settings.On("Rested"))player.GetSEMan().AddStatusEffect(SEMan.s_statusEffectRested,true,0,0f);
  RefillDurability(player);
  ScaleField(player,"m_staminaRegen","StaminaRegen");ScaleField(player,"m_eiterRegen","EitrRegen");ScaleField(player,"m_walkSpeed","MoveSpeed");ScaleField(player,"m_speed","MoveSpeed");ScaleField(player,"m_runSpeed","RunSpeed");ScaleField(player,"m_swimSpeed","SwimSpeed");ScaleField(player,"m_jumpForce","Jump");
  bool flying=player.InDebugFlyMode();fields.Set(player,"m_flySlowSpeed",settings.Get("FlySpeed"),flying);fields.Set(player,"m_flyFastSpeed",settings.Get("FlySpeed"),flying);
  fields.Set(player,"m_maxCarryWeight",settings.Get("Carry"),settings.Get("Carry")>0f);fields.Set(player,"m_autoPickupRange",settings.Get("Pickup"),settings.Get("Pickup")>0f);
  if(settings.On("PowerCooldown"))player.m_guardianPowerCooldown=0f;
 }
 /// <summary>
 /// Clearing noclipBody makes a second call return early.
 /// </summary>
 void RestoreNoclip(bool returnToSafePosition){if(noclipBody==null)return;noclipBody.detectCollisions=oldCollisions;if(active!=null&&returnToSafePosition){active.TeleportTo(safeNoclipPosition,active.transform.rotation,false);runtime.Notify("Noclip disabled. Returned to the position where it was enabled.");}noclipBody=null;}
 /// <summary>
 /// God and ghost mode are reset only if they are still on. Fly is toggled only if it differs from
 /// its original state. Clearing the flags makes a later Restore leave the native modes alone.
 /// </summary>
 public void Restore(){RestoreNoclip(false);fields.RestoreAll();if(active!=null){if(godApplied&&active.InGodMode())active.SetGodMode(originalGod);if(ghostApplied&&active.InGhostMode())active.SetGhostMode(originalGhost);if(flyApplied&&active.InDebugFlyMode()!=originalFly)active.ToggleDebugFly();}active=null;godApplied=ghostApplied=flyApplied=false;}
 public void Heal(){var p=runtime.RequirePlayer();p.Heal(p.GetMaxHealth(),true);runtime.Notify("Player healed.");}
 /// <summary>
 /// Levels are clamped to 0–100, so 150 becomes 100. The accumulator is reset to 0.
 /// </summary>
 public void SetSkill(Skills.SkillType type,float level){var skills=runtime.RequirePlayer().GetSkills(); if(!skills.m_skills.Any(x=>x.m_skill==type)) throw new System.ArgumentException("This skill is no longer registered."); var skill=(Skills.Skill)ValheimModProject.Core.Reflect.Call(skills,"GetSkill",type);skill.m_level=SafeValues.Clamp(level,0f,100f);skill.m_accumulator=0;runtime.Notify(type+" set to "+skill.m_level.ToString("0.##")+".");}
 public float SkillLevel(Skills.SkillType type){return runtime.Player==null?0:((Skills.Skill)ValheimModProject.Core.Reflect.Call(runtime.Player.GetSkills(),"GetSkill",type)).m_level;}
 /// <summary>
 /// Each SetSkill call sends its own notification before this summary.
 /// </summary>
 public void SetAllSkills(float level){var skills=runtime.RequirePlayer().GetSkills();foreach(var skill in skills.m_skills) SetSkill(skill.m_skill,level);runtime.Notify("All discovered skills updated.");}
 /// <summary>
 /// The count covers every database item, including materials that were already known.
 /// </summary>
 public void DiscoverItems(DatabaseService databases){var player=runtime.RequirePlayer();var known=ValheimModProject.Core.Reflect.Get<HashSet<string>>(player,"m_knownMaterial");foreach(var entry in databases.Items)known.Add(entry.Item.m_shared.m_name);ValheimModProject.Core.Reflect.Call(player,"UpdateKnownRecipesList");runtime.Notify("Discovered "+databases.Items.Count+" item materials.");}
 /// <summary>
 /// Null recipe entries are skipped.
 /// </summary>
 public void UnlockRecipes(DatabaseService databases){var player=runtime.RequirePlayer();if(ObjectDB.instance==null) throw new System.InvalidOperationException("Item database is unavailable.");foreach(var recipe in ObjectDB.instance.m_recipes)if(recipe!=null)ValheimModProject.Core.Reflect.Call(player,"AddKnownRecipe",recipe);runtime.Notify("Discovered current recipes. Crafting requirements still follow your selected settings.");}
 public void UnlockPieces(DatabaseService databases){var player=runtime.RequirePlayer();foreach(var entry in databases.Pieces)ValheimModProject.Core.Reflect.Call(player,"AddKnownPiece",entry.Piece);ValheimModProject.Core.Reflect.Call(player,"UpdateAvailablePiecesList");runtime.Notify("Discovered current build pieces.");}
 public void SelectPiece(ValheimModProject.Models.CatalogEntry entry){if(!runtime.RequirePlayer().SetSelectedPiece(entry.Piece))throw new System.InvalidOperationException("Equip the build tool whose piece table contains this piece, enter build mode, then select it again.");runtime.Notify("Selected "+entry.Name+". Close the menu to place it.");}
}
public sealed class SpawnBatch{public string Name;public System.DateTime Time;public readonly List<GameObject> Objects=new List<GameObject>();}
public sealed class EspEntry{public Transform Target;public string Label;public Vector3 LocalAnchor;}
}
