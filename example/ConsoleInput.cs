// Typed console lines feed the stand-in keyboard, mouse and pointer (UnityEngine.StandIn.Devices), on the loop thread.
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using SysaFen.Core;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using UnityEngine.UI;

namespace Town
{
    internal static class ConsoleInput
    {
        private const string Help = @"commands:
  press <key>          key down for one frame: I idle tour, F follow, Space rebuild the streets, Mouse0 left click at the pointer
  hold <key>           key held until 'release <key>': Mouse1 (right button: look), then W A S D fly, E up, Q/LeftShift down
  release <key>
  look <dx> <dy>       move the pointer (the mouse axes; with Mouse1 held the camera turns 3 degrees per unit)
  scroll <delta>       mouse wheel (0.1 per notch)
  mouse <x> <y>        pointer position in screen pixels (1920x1080, origin bottom left)
  click <name>         click an object by name, path end (Subscribers/List/PlayerButton(Clone)) or label text (a player's name)
  hover <name>         the pointer enters the object (and leaves the previous one)
  drag <name> <dx> <dy>  drag the object from the pointer by dx, dy pixels (drag Info 40 -20 moves the viewer panel)
  set <name> <value>   slider value 0..1, dropdown index or toggle true/false of the named control (set MasterVolume 0.5)
  buttons              the clickable objects on screen
  status               the characters, their activity, the camera, the lit selection and the panels that drag (street scene: the parts)
  say <text>           the bot's chat message through the core (Twitch or Mixer mode)
  wait <seconds>       pause reading input (for piped scripts)
  quit                 quit (also Ctrl+C in a terminal, or --seconds N)";

        private static Action status;
        private static GameObject hovered;

        public static void Start(Action printStatus)
        {
            status = printStatus;
            new Thread(Read) { IsBackground = true, Name = "console input" }.Start();
        }

        private static void Read()
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                {
                    continue;
                }
                if (words[0] == "wait" && words.Length > 1)
                {
                    Thread.Sleep((int)(Float(words[1]) * 1000));
                    continue;
                }
                string typed = line;
                Engine.MainThreadContext.Post(_ =>
                {
                    try
                    {
                        Run(words[0].ToLowerInvariant(), words.Skip(1).ToArray(), string.Join(" ", words.Skip(1)));
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("[input] " + typed + ": " + e.Message);
                    }
                }, null);
            }
        }

        private static void Run(string command, string[] args, string rest)
        {
            switch (command)
            {
                case "help": Console.WriteLine(Help); break;
                case "quit": Application.Quit(); break;
                case "press": Devices.PressKey(Key(rest)); break;
                case "hold": Devices.HoldKey(Key(rest)); break;
                case "release": Devices.ReleaseKey(Key(rest)); break;
                case "mouse": Devices.SetMousePosition(new Vector3(Float(args[0]), Float(args[1]), 0f)); break;
                case "look": Devices.MoveMouse(Float(args[0]), Float(args[1])); break;
                case "scroll": Devices.Scroll(Float(args[0])); break;
                case "status": status(); break;
                case "say": Console.WriteLine("[input] say: " + (MelraVia.IsInitialized && MelraVia.StreamChat.SendChatMessage(rest) ? "sent" : "not sent")); break;
                case "buttons":
                    foreach (var s in UnityEngine.Object.FindObjectsOfType<Selectable>().Where(s => s.isActiveAndEnabled))
                    {
                        var label = s.GetComponentInChildren<TMP_Text>();
                        Console.WriteLine("[input] " + ScreenPrinter.PathOf(s.gameObject) + (label != null && label.text != "" ? " \"" + label.text + "\"" : ""));
                    }
                    break;
                case "click":
                    var target = Find(rest);
                    Console.WriteLine("[input] click " + ScreenPrinter.PathOf(target));
                    if (!Devices.Click(target))
                    {
                        Console.WriteLine("[input] nothing handles the click");
                    }
                    break;
                case "hover":
                    if (hovered != null)
                    {
                        Devices.PointerExit(hovered);
                    }
                    hovered = Find(rest);
                    Devices.PointerEnter(hovered);
                    break;
                case "drag":
                    Devices.Drag(Find(string.Join(" ", args.Take(args.Length - 2))), new Vector2(Float(args[args.Length - 2]), Float(args[args.Length - 1])));
                    break;
                case "set":
                    Set(Find(string.Join(" ", args.Take(args.Length - 1))), args[args.Length - 1]);
                    break;
                default: Console.WriteLine("[input] unknown command '" + command + "'; type help"); break;
            }
        }

        private static KeyCode Key(string name)
        {
            return (KeyCode)Enum.Parse(typeof(KeyCode), name, true);
        }

        private static float Float(string text)
        {
            return float.Parse(text, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// An active object by name or path end (case-insensitive), else the object whose label text is the name, or its
        /// nearest parent that takes clicks. Objects that take clicks come first.
        /// </summary>
        private static GameObject Find(string name)
        {
            var all = UnityEngine.Object.FindObjectsOfType<Transform>().Select(t => t.gameObject).Where(go => go.activeInHierarchy).ToArray();
            var found = all.Where(go => ("/" + ScreenPrinter.PathOf(go)).EndsWith("/" + name, StringComparison.OrdinalIgnoreCase)).ToList();
            foreach (var text in all.Select(go => go.GetComponent<TMP_Text>()).Where(t => t != null && string.Equals(t.text, name, StringComparison.OrdinalIgnoreCase)))
            {
                var clickable = text.GetComponentInParent<IPointerClickHandler>() as Component;
                found.Add(clickable != null ? clickable.gameObject : text.gameObject);
            }
            var best = found.OrderBy(go => go.GetComponent<IPointerClickHandler>() != null ? 0 : 1).FirstOrDefault();
            if (best == null)
            {
                throw new ArgumentException("no active object named '" + name + "' (type 'buttons')");
            }
            return best;
        }

        private static void Set(GameObject target, string value)
        {
            var slider = target.GetComponentInChildren<Slider>();
            var dropdown = target.GetComponentInChildren<TMP_Dropdown>();
            var toggle = target.GetComponentInChildren<Toggle>();
            if (slider != null)
            {
                slider.value = Float(value);
            }
            else if (dropdown != null)
            {
                dropdown.value = int.Parse(value, CultureInfo.InvariantCulture);
                Console.WriteLine("[input] " + dropdown.name + " = " + dropdown.options[dropdown.value].text);
            }
            else if (toggle != null)
            {
                toggle.isOn = bool.Parse(value);
            }
            else
            {
                throw new ArgumentException(target.name + " has no slider, dropdown or toggle");
            }
        }
    }
}
