/*
 * Supplies the installer's dark-themed WinForms controls and the data types it passes around.
 * DarkComboBox, DarkButton and DarkProgress paint themselves instead of using the system theme.
 * InstallManifest and InstalledFile are data contracts describing files already written to a game
 * folder. PayloadFile, InstallStep and InstallPlan describe what a new installation would write,
 * and for each step the earlier record it would replace.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Windows.Forms;
using ValheimModProject.Shared;

namespace ValheimModProject.Installer {
/// <summary>
/// Owner-drawn fixed-height items with DropDownList style, so the user can only pick existing
/// entries, never type text.
/// </summary>
sealed class DarkComboBox:ComboBox{
 public DarkComboBox(){DrawMode=DrawMode.OwnerDrawFixed;DropDownStyle=ComboBoxStyle.DropDownList;FlatStyle=FlatStyle.Flat;}
 /// <summary>
 /// Keeps the item height tied to the current font, with 8 pixels of padding, so vertically centred
 /// text is not clipped after a font change.
 /// </summary>
 protected override void OnFontChanged(EventArgs e){base.OnFontChanged(e);ItemHeight=Font.Height+8;}
 protected override void OnDrawItem(DrawItemEventArgs e){
  using(var b=new SolidBrush((e.State&DrawItemState.Selected)!=0?Color.FromArgb(48,68,71):BackColor))e.Graphics.FillRectangle(b,e.Bounds);
  // Index can be -1 when there is no selection, so the bounds check skips the text and only the
  // background is painted.
  if(e.Index>=0&&e.Index<Items.Count)TextRenderer.DrawText(e.Graphics,Items[e.Index].ToString(),Font,Rectangle.Inflate(e.Bounds,-4,0),ForeColor,TextFormatFlags.EndEllipsis|TextFormatFlags.VerticalCenter);
  if((e.State&DrawItemState.Focus)!=0)e.DrawFocusRectangle();
 }
}
sealed class DarkButton:Button{
 bool hovered;
 public DarkButton(){SetStyle(ControlStyles.UserPaint|ControlStyles.AllPaintingInWmPaint|ControlStyles.OptimizedDoubleBuffer,true);}
 protected override void OnMouseEnter(EventArgs e){hovered=true;Invalidate();base.OnMouseEnter(e);}
 protected override void OnMouseLeave(EventArgs e){hovered=false;Invalidate();base.OnMouseLeave(e);}
 protected override void OnPaint(PaintEventArgs e){
  // Disabled wins over hover, so a disabled button never lightens under the mouse.
  Color fill=!Enabled?Color.FromArgb(36,42,51):hovered?ControlPaint.Light(BackColor,0.08f):BackColor;
  using(var b=new SolidBrush(fill))e.Graphics.FillRectangle(b,ClientRectangle);
  TextRenderer.DrawText(e.Graphics,Text,Font,ClientRectangle,Enabled?ForeColor:Color.FromArgb(135,145,160),TextFormatFlags.EndEllipsis|TextFormatFlags.HorizontalCenter|TextFormatFlags.VerticalCenter);
  if(Focused&&ShowFocusCues)ControlPaint.DrawFocusRectangle(e.Graphics,Rectangle.Inflate(ClientRectangle,-5,-5),ForeColor,fill);
 }
}
sealed class DarkProgress:Control{
 int value=0;
 /// <summary>
 /// Clamps to the range 0 through Maximum at the moment it is set; with Maximum 100, setting 150
 /// stores 100 and setting -5 stores 0.
 /// </summary>
 public int Value {get{return value;}set{this.value=Math.Max(0,Math.Min(Maximum,value));Invalidate();}}
 public int Maximum {get;set;} = 100;
 public DarkProgress(){SetStyle(ControlStyles.UserPaint|ControlStyles.AllPaintingInWmPaint|ControlStyles.OptimizedDoubleBuffer,true);AccessibleName="Installation progress";}
 protected override void OnPaint(PaintEventArgs e){
  // A 6-pixel track centred vertically in the control, painted full width as the empty background.
  var track=new Rectangle(0,Height/2-3,Width,6);
  using(var b=new SolidBrush(Color.FromArgb(38,46,57)))e.Graphics.FillRectangle(b,track);
  // Fill width is proportional to Value; for Width 200, Value 50 and Maximum 100 it is 100 pixels.
  // Math.Max keeps a Maximum of 0 from dividing by zero.
  track.Width=Width*Value/Math.Max(1,Maximum);
  using(var b=new SolidBrush(Color.FromArgb(99,213,179)))e.Graphics.FillRectangle(b,track);
 }
}

/// <summary>
/// One file recorded in the install manifest, with its content hash and backup information,
/// persisted through DataContract serialization.
/// </summary>
[DataContract]
public sealed class InstalledFile{
 [DataMember]public string RelativePath;
 [DataMember]public string Component;
 [DataMember]public string Version;
 [DataMember]public string Hash;
 [DataMember]public bool Shared;
 [DataMember]public bool Owned;
 [DataMember]public string OriginalBackup;
}
/// <summary>
/// Defaults identify the project, schema 1 and version "1.0.2" when a new manifest is created.
/// </summary>
[DataContract]
public sealed class InstallManifest{
 [DataMember]public string Project="ValheimModProject";
 [DataMember]public int Schema=1;
 [DataMember]public string Version="1.0.2";
 [DataMember]public List<InstalledFile> Files=new List<InstalledFile>();
}
public sealed class PayloadFile{
 public string RelativePath;
 public string Component;
 public byte[] Data;
 public bool Shared;
 /// <summary>
 /// Computed from Data through InstallEngine.Hash each time the property is read; it is not cached.
 /// </summary>
 public string Hash {get{return InstallEngine.Hash(Data);}}
}
public sealed class InstallStep{
 public PayloadFile File;
 public string Action;
 public override string ToString(){return Action.ToUpperInvariant()+"  "+File.RelativePath;}
 public string PreviousHash;
 public InstalledFile Previous;
}
public sealed class InstallPlan{
 public string GamePath;
 public readonly List<string> Errors=new List<string>();
 public readonly List<InstallStep> Steps=new List<InstallStep>();
 public string DependencyStatus;
 /// <summary>
 /// Only Errors decide this, so a plan with no steps can still be installable.
 /// </summary>
 public bool CanInstall{get{return Errors.Count==0;}}
 /// <summary>
 /// Lists errors before steps, one per line, after the game path and dependency status.
 /// </summary>
 public override string ToString(){return "Installation: "+GamePath+Environment.NewLine+DependencyStatus+Environment.NewLine+string.Join(Environment.NewLine,Errors.Concat(Steps.Select(x=>x.ToString())));}
}
}
