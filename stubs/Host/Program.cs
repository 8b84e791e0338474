// Stand-in host (the game's part): the console program. `ValheimModHost <world.json> <data-folder>` starts the game
// with the mod loaded and reads commands from standard input, one per line (end of input = quit):
//   press KEY | mouse X Y | click TEXT | type LABEL TEXT | slide LABEL VALUE | frames N | screen | scene [NAME] | quit
// LABEL may be "double quoted" when it has spaces; TEXT is the rest of the line (quotes optional). # starts a comment.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

static class Program
{
    static int Main(string[] args)
    {
        if (args.Length != 2) { Console.Error.WriteLine("usage: ValheimModHost <world.json> <data-folder>"); return 2; }
        // The game's own console output (BepInEx and Unity log lines) is shown through `screen` instead.
        TextWriter output = Console.Out;
        Console.SetOut(TextWriter.Null);
        using var session = new HostSession(args[0], args[1]);
        output.WriteLine("ValheimModHost: world " + ZNet.World.m_name + " loaded, player " + session.Player.GetPlayerName() + "; commands: press, mouse, click, type, slide, frames, screen, scene, quit");
        string line;
        while ((line = Console.In.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) continue;
            if (Console.IsInputRedirected) output.WriteLine("> " + line);
            string rest = line;
            string command = Next(ref rest).ToLowerInvariant();
            try
            {
                bool? matched = null;
                switch (command)
                {
                    case "press": session.Press(Enum.Parse<KeyCode>(Next(ref rest), true)); break;
                    // The pointer's screen position (bottom-left origin) for the following frames.
                    case "mouse": Input.mousePosition = new Vector3(float.Parse(Next(ref rest), CultureInfo.InvariantCulture), float.Parse(Next(ref rest), CultureInfo.InvariantCulture)); break;
                    case "click": matched = session.Click(Unquote(rest)); break;
                    case "type": { string label = Next(ref rest); matched = session.Type(label, Unquote(rest)); break; }
                    case "slide": { string label = Next(ref rest); matched = session.Slide(label, float.Parse(Next(ref rest), CultureInfo.InvariantCulture)); break; }
                    case "frames": session.Frames(int.Parse(Next(ref rest), CultureInfo.InvariantCulture)); break;
                    case "screen": output.WriteLine(session.Screen()); break;
                    case "scene": session.Scene(rest.Length > 0 ? Unquote(rest) : "main"); break;
                    case "quit": return 0;
                    default: output.WriteLine("unknown command: " + command); break;
                }
                if (matched == false) foreach (string reason in session.LastUnmatched) output.WriteLine("unmatched: " + reason);
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException)
            {
                output.WriteLine("bad command: " + e.Message);
            }
        }
        return 0;
    }

    // Takes the next token off the line: a "double quoted" string or a word.
    static string Next(ref string rest)
    {
        rest = rest.TrimStart();
        if (rest.Length == 0) return "";
        int end;
        string token;
        if (rest[0] == '"' && (end = rest.IndexOf('"', 1)) > 0) { token = rest.Substring(1, end - 1); rest = rest.Substring(end + 1); }
        else { end = rest.IndexOf(' '); token = end < 0 ? rest : rest.Substring(0, end); rest = end < 0 ? "" : rest.Substring(end + 1); }
        rest = rest.TrimStart();
        return token;
    }
    static string Unquote(string s) { s = s.Trim(); return s.Length >= 2 && s[0] == '"' && s[s.Length - 1] == '"' ? s.Substring(1, s.Length - 2) : s; }
}
