// Stand-in for ScriptHookVDotNet 3 and the game: the natives that TropicalMod calls, each doing
// its job on the in-memory world.
using System;
using System.Collections.Generic;
using ScriptHookVDotNet3;

namespace GTA.Native
{
    public enum Hash
    {
        CLEAR_ENTITY_LAST_DAMAGE_ENTITY,
        CLEAR_PED_TASKS,
        GET_HASH_KEY,
        GET_PED_RELATIONSHIP_GROUP_HASH,
        GET_PED_SOURCE_OF_DEATH,
        GET_PED_TYPE,
        GET_PLAYER_GROUP,
        HAS_ENTITY_BEEN_DAMAGED_BY_ENTITY,
        IS_ENTITY_A_MISSION_ENTITY,
        IS_PED_A_PLAYER,
        IS_PED_IN_COMBAT,
        IS_PED_JACKING,
        IS_PLAYER_BEING_ARRESTED,
        PLAY_SOUND_FRONTEND,
        REMOVE_PED_FROM_GROUP,
        SET_PED_AS_GROUP_MEMBER,
        SET_PED_COMBAT_ATTRIBUTES,
        SET_PED_FLEE_ATTRIBUTES,
        SET_PED_NEVER_LEAVES_GROUP,
        SET_PED_RELATIONSHIP_GROUP_HASH,
        TASK_COMBAT_PED,
        TASK_LEAVE_ANY_VEHICLE,
        TASK_SMART_FLEE_PED,
        TASK_START_SCENARIO_IN_PLACE,
        TASK_WANDER_STANDARD,
    }

    public sealed class InputArgument
    {
        internal readonly object Value;

        private InputArgument(object value) { Value = value; }

        public static implicit operator InputArgument(int value) => new InputArgument(value);
        public static implicit operator InputArgument(float value) => new InputArgument(value);
        public static implicit operator InputArgument(bool value) => new InputArgument(value);
        public static implicit operator InputArgument(string value) => new InputArgument(value);
        public static implicit operator InputArgument(Entity value) => new InputArgument(value);
        public static implicit operator InputArgument(Player value) => new InputArgument(value);
    }

    public static class Function
    {
        /// <summary>
        /// The group every player's follower joins.
        /// </summary>
        internal const int PlayerGroup = 1;
        /// <summary>
        /// Natives whose next call throws, set by the host's fail command.
        /// </summary>
        internal static readonly HashSet<Hash> Failing = new HashSet<Hash>();
        internal static readonly Dictionary<int, string> HashNames = new Dictionary<int, string>();

        public static void Call(Hash hash, params InputArgument[] arguments) { Invoke(hash, arguments); }

        public static T Call<T>(Hash hash, params InputArgument[] arguments)
        {
            return (T)Convert.ChangeType(Invoke(hash, arguments), typeof(T));
        }

        /// <summary>
        /// Jenkins' one-at-a-time hash of the lower-cased text; the name is kept for the host's
        /// peds listing.
        /// </summary>
        internal static int HashKey(string text)
        {
            uint h = 0;
            foreach (char c in text.ToLowerInvariant())
            {
                h += c;
                h += h << 10;
                h ^= h >> 6;
            }
            h += h << 3;
            h ^= h >> 11;
            h += h << 15;
            HashNames[(int)h] = text;
            return (int)h;
        }

        private static object Invoke(Hash hash, InputArgument[] a)
        {
            // This switch exists only in the stub: the host's fail command makes one later call
            // throw, and Remove limits that to a single failure.
            if (Failing.Remove(hash)) { throw new InvalidOperationException("native " + hash + " failed"); }
            Ped ped = a.Length > 0 ? a[0].Value as Ped : null;
            switch (hash)
            {
                case Hash.IS_PED_JACKING: return ped.Jacking;
                case Hash.IS_PLAYER_BEING_ARRESTED: return ((Player)a[0].Value).BeingArrested;
                case Hash.GET_PED_SOURCE_OF_DEATH: return ped.Killer;
                case Hash.GET_PED_TYPE: return ped.PedType != 0 ? ped.PedType : ped.Gender == Gender.Female ? 5 : 4;
                case Hash.IS_PED_IN_COMBAT: return ped.TaskName == "COMBAT_PED" && ped.TaskTarget == (Entity)a[1].Value;
                case Hash.IS_PED_A_PLAYER: return ped == Game.Player.Character;
                case Hash.IS_ENTITY_A_MISSION_ENTITY: return ped.Mission;
                // Always 1 here, while the game returns the player's own group id.
                case Hash.GET_PLAYER_GROUP: return PlayerGroup;
                case Hash.SET_PED_AS_GROUP_MEMBER: ped.Group = (int)a[1].Value; break;
                case Hash.REMOVE_PED_FROM_GROUP: ped.Group = -1; break;
                case Hash.SET_PED_NEVER_LEAVES_GROUP: ped.NeverLeavesGroup = (bool)a[1].Value; break;
                case Hash.GET_PED_RELATIONSHIP_GROUP_HASH: return ped.RelationshipGroup;
                case Hash.SET_PED_RELATIONSHIP_GROUP_HASH: ped.RelationshipGroup = (int)a[1].Value; break;
                case Hash.SET_PED_FLEE_ATTRIBUTES: ped.Attributes["flee" + a[1].Value] = (bool)a[2].Value; break;
                case Hash.SET_PED_COMBAT_ATTRIBUTES: ped.Attributes["combat" + a[1].Value] = (bool)a[2].Value; break;
                case Hash.GET_HASH_KEY: return HashKey((string)a[0].Value);
                case Hash.HAS_ENTITY_BEEN_DAMAGED_BY_ENTITY: return ped.DamagedBy.Contains(((Entity)a[1].Value).Handle);
                case Hash.CLEAR_ENTITY_LAST_DAMAGE_ENTITY: ped.DamagedBy.Clear(); break;
                case Hash.CLEAR_PED_TASKS: ped.SetTask(null, null); break;
                case Hash.TASK_START_SCENARIO_IN_PLACE: ped.SetTask((string)a[1].Value, null); break;
                case Hash.TASK_LEAVE_ANY_VEHICLE: ped.LeaveVehicle(); ped.SetTask("LEAVE_ANY_VEHICLE", null); break;
                // Only printed as host output here; unlike the game, no sound plays.
                case Hash.PLAY_SOUND_FRONTEND: Host.Print("sound: " + a[1].Value + " " + a[2].Value); break;
                // The remaining TASK_ natives: wander, flee from and fight a ped.
                default: ped.SetTask(hash.ToString().Substring(5), a.Length > 1 ? a[1].Value as Entity : null); break;
            }
            return null;
        }
    }
}
