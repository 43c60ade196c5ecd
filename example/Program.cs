// The start: builds the game world, loads the plug-in as BepInEx does, then runs frames while
// reading one instruction a line from the file named as the first argument, or from standard
// input. Toasts are printed as they appear; log lines and network messages print themselves.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using HostStubs;
using Photon.Pun;
using UnityEngine;

namespace SelviRex.Example
{
    public static class Program
    {
        /// <summary>
        /// Appended to every caught parse error, so a bad line shows the accepted forms; the switch
        /// in Run decides what is actually accepted.
        /// </summary>
        private const string Usage = "instructions: frames N | press KEY | hold KEY N | click TEXT [#N] | type LABEL | TEXT | mouse X Y | mouseclick BUTTON X Y | host | client | leave | event CODE SENDER [VALUE...] | window | world | # comment";

        public static int Main(string[] args)
        {
            // A first argument names a file of instructions; without one, lines are read from
            // standard input until it closes.
            TextReader input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
            // A second argument sets the plug-in's config folder; otherwise it is
            // selvirex-example/config under the system temp folder.
            string configFolder = args.Length > 1 ? args[1] : Path.Combine(Path.GetTempPath(), "selvirex-example", "config");
            // The world is built before the plug-in is added, so what the plug-in looks up as it
            // wakes already exists; WatchToasts needs the loaded plug-in.
            World world = World.Build();
            MonoBehaviour plugin = PluginHost.Load(configFolder);
            WatchToasts(plugin);
            Engine.RunFrame();

            string line;
            while ((line = input.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#", StringComparison.Ordinal))
                {
                    continue;
                }
                Console.WriteLine("> " + line);
                // Only format, argument and index errors are reported and skipped, e.g. 'frames'
                // with no count fails at words[1]; any other exception leaves Main.
                try
                {
                    Run(line, world);
                }
                catch (Exception ex) when (ex is FormatException || ex is ArgumentException || ex is IndexOutOfRangeException)
                {
                    Console.WriteLine("! " + ex.Message + " (" + Usage + ")");
                }
            }
            return 0;
        }

        private static void Run(string line, World world)
        {
            // Words are split on runs of spaces, while rest keeps the inner spacing of everything
            // after the first word, so 'click Start  Game' looks for 'Start  Game'.
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            string rest = line.Substring(words[0].Length).Trim();
            switch (words[0].ToLowerInvariant())
            {
                case "frames":
                    Engine.RunFrames(int.Parse(words[1], CultureInfo.InvariantCulture));
                    break;
                case "press":
                    Engine.PressKey(ParseKey(words[1]));
                    break;
                case "hold":
                    Engine.HoldKey(ParseKey(words[1]), int.Parse(words[2], CultureInfo.InvariantCulture));
                    break;
                case "click":
                    // A trailing ' #N' picks among matching controls: 'click Buy #1' passes text
                    // 'Buy' and index 1, 'click Buy #1 #2' passes 'Buy #1' and 2, and no ' #'
                    // means index 0.
                    int hash = rest.LastIndexOf(" #", StringComparison.Ordinal);
                    int index = hash >= 0 ? int.Parse(rest.Substring(hash + 2), CultureInfo.InvariantCulture) : 0;
                    string text = hash >= 0 ? rest.Substring(0, hash) : rest;
                    if (!Engine.Click(text, index))
                    {
                        Console.WriteLine("! no enabled control starting with '" + text + "'");
                    }
                    break;
                case "type":
                    // Splits at the first '|' only, so the typed text may itself contain '|'; a
                    // line with no '|' fails on parts[1] and is reported.
                    string[] parts = rest.Split('|', 2);
                    if (!Engine.Type(parts[0].Trim(), parts[1].Trim()))
                    {
                        Console.WriteLine("! no field after '" + parts[0].Trim() + "'");
                    }
                    break;
                case "mouse":
                    Engine.MoveMouse(ParseFloat(words[1]), ParseFloat(words[2]));
                    break;
                case "mouseclick":
                    Engine.ClickMouse(int.Parse(words[1], CultureInfo.InvariantCulture), ParseFloat(words[2]), ParseFloat(words[3]));
                    break;
                case "host":
                    // One frame runs after each room change, so any toasts it raises print before
                    // the next instruction is read.
                    PhotonNetwork.JoinRoomAsHost();
                    Engine.RunFrame();
                    break;
                case "client":
                    PhotonNetwork.JoinRoomAsClient();
                    Engine.RunFrame();
                    break;
                case "leave":
                    PhotonNetwork.LeaveRoom();
                    Engine.RunFrame();
                    break;
                case "event":
                    // Values must be integers; exactly one is sent bare, any other count as an
                    // array: 'event 5 2 7' sends 7, 'event 5 2 7 8' sends {7, 8}, 'event 5 2' an
                    // empty array.
                    object[] values = words.Skip(3).Select(word => (object)int.Parse(word, CultureInfo.InvariantCulture)).ToArray();
                    object content = values.Length == 1 ? values[0] : values;
                    PhotonNetwork.DeliverEvent(byte.Parse(words[1], CultureInfo.InvariantCulture), int.Parse(words[2], CultureInfo.InvariantCulture), content);
                    Engine.RunFrame();
                    break;
                case "window":
                    foreach (DrawnControl control in Engine.Drawn)
                    {
                        Console.WriteLine("  " + control);
                    }
                    break;
                case "world":
                    // TrimEnd removes a carriage return that AppendLine may leave before each
                    // '\n'.
                    foreach (string fact in world.Describe().Split('\n'))
                    {
                        Console.WriteLine("  " + fact.TrimEnd());
                    }
                    break;
                default:
                    throw new FormatException("unknown instruction '" + words[0] + "'");
            }
        }

        /// <summary>
        /// Key names ignore case, so 'press f1' gives KeyCode.F1; an unknown name throws
        /// ArgumentException, which Main reports.
        /// </summary>
        private static KeyCode ParseKey(string name) => (KeyCode)Enum.Parse(typeof(KeyCode), name, true);

        /// <summary>
        /// Invariant culture, so '1.5' parses the same under every locale.
        /// </summary>
        private static float ParseFloat(string text) => float.Parse(text, CultureInfo.InvariantCulture);

        /// <summary>
        /// Prints each new line of the overlay's activity log at the end of the frame it appears
        /// in. The log is the plug-in's own state, read as the host sees it, by reflection.
        /// </summary>
        private static void WatchToasts(MonoBehaviour plugin)
        {
            object state = plugin.GetType().GetField("_state", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(plugin);
            PropertyInfo activityProperty = state.GetType().GetProperty("Activity");
            // Null until a frame ends with entries, so the first such frame prints the whole log.
            string newest = null;
            Engine.FrameEnded += () =>
            {
                IReadOnlyList<string> activity = (IReadOnlyList<string>)activityProperty.GetValue(state);
                // The log is read newest first; entries ahead of the one remembered are new and
                // are reversed to print oldest first: with [D, C, B, A] and B remembered, C then D
                // print.
                List<string> fresh = activity.TakeWhile(entry => !ReferenceEquals(entry, newest)).Reverse().ToList();
                foreach (string entry in fresh)
                {
                    // Skips up to the first ']' and the character after it, so a bracketed prefix
                    // and its space are not printed.
                    Console.WriteLine("[toast] " + entry.Substring(entry.IndexOf(']') + 2));
                }
                if (activity.Count > 0)
                {
                    // Matched by reference in TakeWhile, so a separately made later entry with the
                    // same text still counts as new.
                    newest = activity[0];
                }
            };
        }
    }
}
