// Stand-in for ScriptHookVDotNet 3 and the game: the host program. It loads a script assembly,
// creates its scripts, and turns typed commands into frames, keys and changes to the world.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Control = GTA.Control;
using GTA;
using GTA.Math;
using GTA.Native;

namespace ScriptHookVDotNet3
{
    public class Host
    {
        /// <summary>
        /// What the last frame drew, a line per text.
        /// </summary>
        internal static readonly List<string> Frame = new List<string>();
        private static TextWriter _out = Console.Out;

        private readonly List<Script> _scripts = new List<Script>();
        private readonly HashSet<Control> _nextControls = new HashSet<Control>();

        /// <summary>
        /// Starts a new world. The world is static, so only one host runs at a time.
        /// </summary>
        public Host(TextWriter output)
        {
            _out = output;
            Frame.Clear();
            World.Reset();
        }

        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: mono ScriptHookVDotNet3.exe TropicalMod.dll");
                return 2;
            }
            var host = new Host(Console.Out);
            host.Load(args[0]);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (!host.Execute(line)) { return 0; }
            }
            host.Execute("quit");
            return 0;
        }

        internal static void Print(string line) { _out.WriteLine(line); }

        /// <summary>
        /// Creates every non-abstract Script subclass of the assembly.
        /// </summary>
        public void Load(string assemblyPath)
        {
            foreach (Type type in Assembly.LoadFrom(assemblyPath).GetTypes())
            {
                if (typeof(Script).IsAssignableFrom(type) && !type.IsAbstract)
                {
                    _scripts.Add((Script)Activator.CreateInstance(type));
                }
            }
        }

        /// <summary>
        /// Runs one command line; false after quit, which has raised Aborted on every script.
        /// </summary>
        public bool Execute(string line)
        {
            string[] w = line.Split('#')[0].Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0) { return true; }
            Ped me = Game.Player.Character;
            bool on = w.Length > 1 && w[1] == "on";
            // An exception from a script's Tick or KeyDown ends up here as an error line and skips
            // the remaining scripts of that frame. SHVDN instead aborts the faulting script.
            try
            {
                switch (w[0])
                {
                    case "tick":
                        for (int i = w.Length > 1 ? int.Parse(w[1]) : 1; i > 0; i--) { RunFrame(); }
                        break;
                    case "key": PressKey(w[1], w.Length > 2 && w[2] == "shift"); break;
                    case "screen": Frame.ForEach(Print); break;
                    case "peds": World.Peds.ForEach(p => Print(Describe(p))); break;
                    case "spawn": Print("ped " + Spawn(w, me).Handle); break;
                    case "kill":
                        Ped dead = PedAt(w[1]);
                        dead.IsDead = true;
                        dead.Killer = w.Length < 4 ? 0 : w[3] == "player" ? me.Handle
                            : w[3] == "car" ? me.CurrentVehicle.Handle : PedAt(w[3]).Handle;
                        break;
                    case "hit": PedAt(w[1]).DamagedBy.Add(w.Length > 2 ? me.CurrentVehicle.Handle : me.Handle); break;
                    case "move": (w[1] == "player" ? me : PedAt(w[1])).Position = new Vector3(Number(w[2]), Number(w[3]), 0f); break;
                    case "heading": me.Heading = Number(w[1]); break;
                    case "wanted": Game.Player.WantedLevel = int.Parse(w[1]); break;
                    case "die": me.IsDead = true; break;
                    case "respawn": me.IsDead = false; break;
                    case "arrest": Game.Player.BeingArrested = on; break;
                    case "jack": me.Jacking = on; break;
                    case "car": me.Enter(new Vehicle(w[1]), w.Length < 3 || w[2] != "passenger"); break;
                    case "exit": me.LeaveVehicle(); break;
                    case "speed": me.CurrentVehicle.Speed = Number(w[1]) / 3.6f; break;
                    case "air": me.CurrentVehicle.IsInAir = on; break;
                    case "cutscene": Game.IsCutsceneActive = on; break;
                    case "pause": Game.IsPaused = on; break;
                    case "models": World.ModelsLoad = on; break;
                    case "fail": Function.Failing.Add((Hash)Enum.Parse(typeof(Hash), w[1])); break;
                    case "quit":
                        _scripts.ForEach(s => s.RaiseAborted());
                        return false;
                    default: Print("unknown command: " + w[0]); break;
                }
            }
            catch (Exception ex) { Print("error: " + ex.Message); }
            return true;
        }

        /// <summary>
        /// A frame: last frame's drawings cleared, 50 ms more GameTime, the menu controls of the
        /// keys given since the last frame, then Tick.
        /// </summary>
        private void RunFrame()
        {
            Frame.Clear();
            // Every frame adds exactly 50 ms, so 20 frames make one second, whereas the game's
            // frame time varies. Scripts tick once per frame in load order, not on their own
            // Interval as in SHVDN.
            Game.GameTime += 50;
            Game.Controls.Clear();
            Game.Controls.UnionWith(_nextControls);
            _nextControls.Clear();
            _scripts.ForEach(s => s.RaiseTick());
        }

        private void PressKey(string name, bool shift)
        {
            var key = (Keys)Enum.Parse(typeof(Keys), name, true);
            // Only these keys become menu controls, and only from the next frame on, while KeyDown
            // reaches the scripts at once.
            if (key == Keys.Up) { _nextControls.Add(Control.FrontendUp); }
            if (key == Keys.Down) { _nextControls.Add(Control.FrontendDown); }
            if (key == Keys.Enter) { _nextControls.Add(Control.FrontendAccept); }
            if (key == Keys.Back || key == Keys.Escape) { _nextControls.Add(Control.FrontendCancel); }
            var e = new KeyEventArgs(shift ? key | Keys.Shift : key);
            _scripts.ForEach(s => s.RaiseKeyDown(e));
        }

        private static Ped Spawn(string[] w, Ped me)
        {
            Ped ped = World.AddPed(new Vector3(Number(w[1]), Number(w[2]), 0f), w.Contains("female"));
            ped.PedType = w.Contains("cop") ? 6 : w.Contains("swat") ? 27 : w.Contains("army") ? 29 : 0;
            ped.IsHuman = !w.Contains("animal");
            ped.Mission = w.Contains("mission");
            if (w.Contains("combat")) { ped.SetTask("COMBAT_PED", me); }
            if (w.Contains("incar")) { ped.Enter(new Vehicle("car"), true); }
            return ped;
        }

        private static string Describe(Ped p)
        {
            string blip = p.Blip != null && p.Blip.Exists() ? p.Blip.Color + " " + p.Blip.Name : "-";
            return string.Format(CultureInfo.InvariantCulture,
                "ped {0} at {1:0.0} {2:0.0} heading {3:0} dead {4} incar {5} task {6} target {7} group {8} " +
                "neverleaves {9} rel {10} blip {11} weapons {12} armor {13} accuracy {14} persistent {15} attributes {16}",
                p.Handle, p.Position.X, p.Position.Y, p.Heading, p.IsDead, p.IsInVehicle(), p.TaskName ?? "-",
                p.TaskTarget?.Handle.ToString() ?? "-", p.Group, p.NeverLeavesGroup,
                Function.HashNames.TryGetValue(p.RelationshipGroup, out string rel) ? rel : p.RelationshipGroup.ToString(),
                blip, p.Weapons.Given.Count > 0 ? string.Join(",", p.Weapons.Given) : "-", p.Armor, p.Accuracy,
                p.IsPersistent, string.Join(",", p.Attributes.Select(kv => kv.Key + "=" + kv.Value)));
        }

        private static Ped PedAt(string handle)
        {
            return World.Peds.First(p => p.Handle == int.Parse(handle));
        }

        private static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);
    }
}
