// Stand-in for ScriptHookVDotNet 3 and the game: the peds, vehicles and blips of one in-memory
// world, with only the members that TropicalMod and the host call.
using System.Collections.Generic;
using System.Linq;
using GTA.Math;
using GTA.Native;

namespace GTA
{
    public enum Gender { Male, Female }
    public enum BlipColor { White, Red, Green }
    public enum WeaponHash { Pistol, MicroSMG }

    public abstract class Entity
    {
        internal bool Gone;
        internal Blip Blip;

        internal Entity() { Handle = World.NextHandle(); }

        public int Handle { get; }
        public Vector3 Position { get; set; }
        public float Heading { get; set; }
        public bool IsPersistent { get; set; }

        /// <summary>
        /// Heading 0 faces +Y and grows counterclockwise.
        /// </summary>
        public Vector3 ForwardVector => Rotate(0f, 1f);
        public Vector3 RightVector => Rotate(1f, 0f);

        /// <summary>
        /// Uses Heading alone and keeps Z at 0, so both vectors stay flat. SHVDN reads them from
        /// the entity's full rotation, pitch included.
        /// </summary>
        private Vector3 Rotate(float x, float y)
        {
            double rad = Heading * System.Math.PI / 180;
            float cos = (float)System.Math.Cos(rad), sin = (float)System.Math.Sin(rad);
            return new Vector3(x * cos - y * sin, x * sin + y * cos, 0f);
        }

        public bool Exists() => !Gone;
        public Blip AddBlip() => Blip = new Blip();
        public void MarkAsNoLongerNeeded() { IsPersistent = false; }
    }

    public sealed class Ped : Entity
    {
        internal int PedType, Killer, Group = -1, RelationshipGroup;
        internal bool NeverLeavesGroup, Mission, Jacking;
        internal string TaskName;
        internal Entity TaskTarget;
        internal readonly HashSet<int> DamagedBy = new HashSet<int>();
        internal readonly SortedDictionary<string, bool> Attributes = new SortedDictionary<string, bool>();

        internal Ped(Vector3 position, bool female)
        {
            Position = position;
            Gender = female ? Gender.Female : Gender.Male;
            Task = new TaskInvoker(this);
        }

        public bool IsDead { get; internal set; }
        public bool IsHuman { get; internal set; } = true;
        public Gender Gender { get; }
        public int Armor { get; set; }
        public int Accuracy { get; set; }
        public Vehicle CurrentVehicle { get; private set; }
        public WeaponCollection Weapons { get; } = new WeaponCollection();
        public TaskInvoker Task { get; }

        public bool IsInVehicle() => CurrentVehicle != null;

        internal void SetTask(string name, Entity target) { TaskName = name; TaskTarget = target; }

        internal void Enter(Vehicle vehicle, bool driver)
        {
            LeaveVehicle();
            CurrentVehicle = vehicle;
            if (driver) { vehicle.Driver = this; }
        }

        internal void LeaveVehicle()
        {
            if (CurrentVehicle != null && CurrentVehicle.Driver == this) { CurrentVehicle.Driver = null; }
            CurrentVehicle = null;
        }
    }

    public sealed class Vehicle : Entity
    {
        internal Vehicle(string name) { DisplayName = name; }

        public string DisplayName { get; }
        public Ped Driver { get; internal set; }
        /// <summary>
        /// Metres per second.
        /// </summary>
        public float Speed { get; set; }
        public bool IsInAir { get; internal set; }
    }

    public sealed class Blip
    {
        private bool _deleted;

        public BlipColor Color { get; set; }
        public string Name { get; set; } = "";

        public bool Exists() => !_deleted;
        public void Delete() { _deleted = true; }
    }

    public sealed class Player
    {
        internal bool BeingArrested;

        internal Player(Ped character) { Character = character; }

        public Ped Character { get; }
        public int WantedLevel { get; set; }
    }

    public sealed class WeaponCollection
    {
        internal readonly List<string> Given = new List<string>();

        /// <summary>
        /// equipNow and isAmmoLoaded are ignored and nothing is returned, while SHVDN equips the
        /// weapon when asked and returns it.
        /// </summary>
        public void Give(WeaponHash hash, int ammoCount, bool equipNow, bool isAmmoLoaded)
        {
            Given.Add(hash + " " + ammoCount);
        }
    }

    public sealed class TaskInvoker
    {
        private readonly Ped _ped;

        internal TaskInvoker(Ped ped) { _ped = ped; }

        public void ClearAll() { _ped.SetTask(null, null); }
    }

    public struct Model
    {
        internal readonly string Name;

        public Model(string name) { Name = name; }

        /// <summary>
        /// Loads at once unless the host switched model loading off.
        /// </summary>
        public bool Request(int timeout) => World.ModelsLoad;
        /// <summary>
        /// Does nothing in this stub, while SHVDN releases the model. The stub's Request above also
        /// ignores its timeout, which SHVDN spends waiting for the load.
        /// </summary>
        public void MarkAsNoLongerNeeded() { }
    }

    public static class World
    {
        internal static readonly List<Ped> Peds = new List<Ped>();
        internal static bool ModelsLoad = true;
        private static int _lastHandle;

        internal static int NextHandle() => ++_lastHandle;

        /// <summary>
        /// Every ped within radius of the given one, the dead included, the given one left out.
        /// </summary>
        public static Ped[] GetNearbyPeds(Ped ped, float radius)
        {
            return Peds.Where(p => p != ped && p.Position.DistanceTo(ped.Position) <= radius).ToArray();
        }

        /// <summary>
        /// Creates the ped even when the host has switched model loading off. SHVDN's CreatePed
        /// requests the model and gives null if it does not load.
        /// </summary>
        public static Ped CreatePed(Model model, Vector3 position, float heading = 0f)
        {
            Ped ped = AddPed(position, model.Name.Contains("_f_"));
            ped.Heading = heading;
            return ped;
        }

        internal static Ped AddPed(Vector3 position, bool female)
        {
            var ped = new Ped(position, female);
            Peds.Add(ped);
            return ped;
        }

        /// <summary>
        /// Starts a new world: the old entities are gone, no native is set to fail, and the
        /// player stands at the origin in the relationship group PLAYER.
        /// </summary>
        internal static void Reset()
        {
            foreach (Ped ped in Peds) { ped.Gone = true; }
            Peds.Clear();
            _lastHandle = 0;
            ModelsLoad = true;
            Function.Failing.Clear();
            Function.HashNames.Clear();
            Ped me = AddPed(new Vector3(0f, 0f, 0f), false);
            me.RelationshipGroup = Function.HashKey("PLAYER");
            Game.Reset(new Player(me));
        }
    }
}
