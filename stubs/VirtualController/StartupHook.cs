// Loads the stand-in controller (VirtualController.cs) into an unchanged game through .NET's
// DOTNET_STARTUP_HOOKS, and plays the script named by CONTROLLER_SCRIPT: one event a line,
// "SECONDS NAME VALUE", the seconds counted from when the controller is attached, NAME a button
// (VALUE 1 presses it, 0 lets go), an axis (sticks -1 to 1 with up positive, triggers 0 to 1), or
// "connected" (0 unplugs the controller, 1 plugs it in again).
// Lines starting with # are comments.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using VirtualGamePad;

internal class StartupHook
{
    public static void Initialize()
    {
        string script = Environment.GetEnvironmentVariable("CONTROLLER_SCRIPT");
        if (string.IsNullOrEmpty(script))
            return;

        List<string[]> events = new List<string[]>();
        foreach (string line in File.ReadAllLines(script))
        {
            string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 3 && !words[0].StartsWith("#"))
                events.Add(words);
        }

        Thread player = new Thread(() =>
        {
            while (!VirtualController.SdlReady)
                Thread.Sleep(50);
            Thread.Sleep(500);
            VirtualController.Attach();
            Stopwatch clock = Stopwatch.StartNew();
            foreach (string[] e in events)
            {
                int wait = (int)(double.Parse(e[0], CultureInfo.InvariantCulture) * 1000 - clock.ElapsedMilliseconds);
                if (wait > 0)
                    Thread.Sleep(wait);
                VirtualController.Set(e[1], float.Parse(e[2], CultureInfo.InvariantCulture));
            }
        });
        player.IsBackground = true;
        player.Start();
    }
}
