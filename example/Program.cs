// The host's part, as a game with BepInEx does it: sets BepInEx's paths under GAMEDIR, loads the
// manager plugin and every enabled plugin .dll, then turns each typed line into a key press, a
// click or a slider value, runs one second of frames and prints what the last frame drew.
using System;
using System.Globalization;
using System.IO;
using BepInEx;
using BepInEx.Bootstrap;
using InGameModManager;
using UnityEngine;

if (args.Length != 1) { Console.Error.WriteLine("usage: dotnet run --project example -- GAMEDIR"); return 2; }
Paths.PluginPath = Directory.CreateDirectory(Path.Combine(args[0], "BepInEx", "plugins")).FullName;
Paths.ConfigPath = Directory.CreateDirectory(Path.Combine(args[0], "BepInEx", "config")).FullName;
Chainloader.LoadPlugin(typeof(ModManagerPlugin), typeof(ModManagerPlugin).Assembly.Location);
Chainloader.LoadPlugins();

string line;
while ((line = Console.ReadLine()) != null)
{
    string[] words = line.Split(' ', 3);
    string problem = null;
    Request request = null;
    if (words[0] == "click" && words.Length > 1)
        request = words.Length == 3 && int.TryParse(words[1], out int n) ? Engine.Click(words[2], n) : Engine.Click(line.Substring(6));
    else if (words[0] == "slider" && words.Length == 3 && int.TryParse(words[1], out int s) && float.TryParse(words[2], NumberStyles.Float, CultureInfo.InvariantCulture, out float value))
        request = Engine.Slide(s, value);
    else if (line.Length > 0 && Enum.TryParse(line, out KeyCode key) && Enum.IsDefined(key))
        Engine.Press(key);
    else if (line.Length > 0)
        problem = "unknown key: " + line;

    for (int i = 0; i < 60; i++) Engine.Step();
    if (request != null && !request.Taken)
    {
        Engine.Pending = null;
        problem = words[0] == "click" ? "nothing on screen took the click" : "no such slider on screen";
    }
    Console.WriteLine("--- " + line);
    if (problem != null) Console.WriteLine(problem);
    foreach (string drawn in Engine.Screen) Console.WriteLine(drawn);
}
return 0;
