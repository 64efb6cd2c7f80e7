// Stand-in for the Android device: starts the app as Android does, then is its screen. It prints
// the page on top after each command read from stdin (one per line, see Screen.Help) and exits
// non-zero when the app crashes, as a device shows a crash. The device is set to US English: the
// app runs under en-US, as on the route's phones.
//   AndroidHost [--data <folder>] [--set key=value]...
using System;
using System.Collections.Generic;
using System.Linq;

namespace AndroidHost
{
    static class Program
    {
        static int Main(string[] args)
        {
            var data = "device-data";
            var settings = new Dictionary<string, string>();
            for (var i = 0; i < args.Length; i++)
            {
                if (args[i] == "--data" && i + 1 < args.Length)
                    data = args[++i];
                else if (args[i] == "--set" && i + 1 < args.Length && args[i + 1].Contains('='))
                    settings[args[i + 1].Substring(0, args[i + 1].IndexOf('='))] = args[++i].Substring(args[i].IndexOf('=') + 1);
                else
                {
                    Console.Error.WriteLine("usage: AndroidHost [--data <folder>] [--set key=value]...");
                    return 2;
                }
            }
            try
            {
                Screen.Launch(data, settings);
                Console.Write(Screen.Show());
                string line;
                while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
                {
                    if (line.Trim() == "")
                        continue;
                    if (Console.IsInputRedirected)
                        Console.WriteLine("> " + line.Trim());
                    try
                    {
                        Screen.Do(line);
                    }
                    catch (ScreenException e)
                    {
                        Console.WriteLine(e.Message);
                    }
                    catch (Exception e) when (!(e is AppCrashException))
                    {
                        Console.WriteLine("app error: " + e.GetType().FullName + ": " + e.Message);
                        foreach (var frame in (e.StackTrace ?? "").Split('\n').Take(3))
                            Console.WriteLine(frame.TrimEnd());
                    }
                    Console.Write(Screen.Show());
                }
                return 0;
            }
            catch (AppCrashException e)
            {
                Console.WriteLine("CRASH: " + e.InnerException);
                return 1;
            }
        }
    }
}
