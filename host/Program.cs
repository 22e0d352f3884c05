// The start: does Unity's part for the game's scripts (see README.md).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

public static class Program
{
    public static int Main(string[] args)
    {
        // Commands come from standard input unless an argument names a script file. When several
        // file arguments are given, the last one wins; an unknown --platform name makes Enum.Parse
        // throw before the game boots.
        TextReader input = Console.In;
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--development") Debug.isDebugBuild = true;
            else if (args[i] == "--platform" && i + 1 < args.Length) Application.platform = (RuntimePlatform)Enum.Parse(typeof(RuntimePlatform), args[++i], true);
            else input = new StreamReader(args[i]);
        }
        // Boot runs before the first command is read.
        Boot.Start();
        string line;
        // The loop ends when the input runs out, when the game asks to quit, or when Run returns
        // false on "quit"; each command is followed by one engine frame.
        while (!Application.quitRequested && (line = input.ReadLine()) != null)
        {
            line = line.Trim();
            // Blank lines and lines starting with # are skipped without being echoed or given a
            // frame.
            if (line.Length == 0 || line.StartsWith("#")) continue;
            Console.WriteLine("> " + line);
            if (!Run(line)) break;
            if (!Application.quitRequested) EngineLoop.RunFrame();
        }
        Application.Quit();
        return 0;
    }

    public static bool Run(string line)
    {
        // The command word is split from the rest once. arg is the rest, trimmed, and a holds its
        // words: for "move 1 0.5 2", a[0] is 1, a[1] is 0.5 and a[2] is 2.
        var parts = line.Split(' ', 2);
        string arg = parts.Length > 1 ? parts[1].Trim() : "";
        var a = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        try
        {
            switch (parts[0])
            {
                case "press": ReInput.Press(Action(arg)); break;
                case "hold":
                    // The action stays held while EngineLoop.Run(a[1]) runs and is released
                    // afterwards; the move axes are likewise reset to 0.
                    ReInput.Hold(Action(a[0]), true);
                    EngineLoop.Run(Number(a[1]));
                    ReInput.Hold(Action(a[0]), false);
                    break;
                case "move":
                    ReInput.SetAxis(0, Number(a[0]));
                    ReInput.SetAxis(1, Number(a[1]));
                    EngineLoop.Run(Number(a[2]));
                    ReInput.SetAxis(0, 0f);
                    ReInput.SetAxis(1, 0f);
                    break;
                case "click":
                    Input.PressMouse();
                    var target = Look.Find(arg);
                    if (target == null || !EventSystem.Click(target)) Console.WriteLine("click: nothing to click named " + arg);
                    break;
                case "connect": ReInput.Connect(arg, Boot.Pads[arg]); break;
                case "disconnect": ReInput.Disconnect(); break;
                case "key": Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), arg, true)); break;
                case "scene":
                    if (Game.instance != null) Game.instance.sceneManager.PushScene(arg);
                    else SceneManager.LoadScene(arg);
                    break;
                case "wait": EngineLoop.Run(Number(arg)); break;
                case "look": Look.Print(); if (arg == "world") Look.World(); break;
                case "quit": return false;
                default: Console.WriteLine("unknown command: " + parts[0]); break;
            }
        }
        catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException || e is KeyNotFoundException)
        {
            // A missing argument, a bad number, an unknown action or KeyCode, or an unknown pad
            // name is reported here and the script goes on; any other exception propagates.
            Console.WriteLine("bad command: " + line + " (" + e.Message + ")");
        }
        return true;
    }

    /// <summary>
    /// The invariant culture makes "0.5" parse the same whatever the machine's locale.
    /// </summary>
    static float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    static int Action(string name)
    {
        // A numeric name is used as the action id directly; otherwise the first action matching
        // the name, ignoring case, wins, and a name with no match throws the ArgumentException
        // that Run reports.
        if (int.TryParse(name, out int id)) return id;
        foreach (var a in Boot.Actions) if (string.Equals(a.name, name, StringComparison.OrdinalIgnoreCase)) return a.id;
        throw new ArgumentException(name);
    }
}
