/*
 * Turns player actions into posts on an in-game social feed and keeps a follower count saved to
 * disk. On each tick, edge detectors watch for death, arrest, wanted-level changes, car-jacking,
 * sustained speed, airtime and nearby kills, with the kill scan throttled to every 250 ms. Every
 * detection goes through Emit, which applies a per-kind cooldown, updates the combo and the
 * follower total, sets nearby bystanders filming, pushes a post and saves the count. After
 * detection, the tick expires filming witnesses, ages and animates the posts, drops a stale combo
 * and draws the HUD.
 */
using System;
using System.Collections.Generic;
using GTA;
using GTA.Math;
using GTA.Native;
using GTA.UI;
using TropicalMod.Core;

namespace TropicalMod.Modules.SocialFeed
{
    /// <summary>
    /// Seus crimes viram posts numa rede social do jogo,
    /// curtidas/seguidores sobem no HUD e as testemunhas pegam o celular pra filmar.
    /// </summary>
    public class SocialFeedModule : ModuleBase
    {
        private const int MaxPostsOnScreen = 4;
        private const int PostLifetimeMs = 25000;
        private const int ComboWindowMs = 15000;
        private const int MaxCombo = 5;
        private const float WitnessRadius = 35f;
        private const int MaxWitnesses = 3;
        private const int FilmDurationMs = 10000;
        private const float SpeedingKmh = 160f;
        private const int SpeedingHoldMs = 3000;
        private const int AirHoldMs = 1500;
        private static readonly long[] Milestones = { 1_000, 10_000, 100_000, 1_000_000, 10_000_000 };
        /// <summary>
        /// The follower total is stored as a single decimal number in a plain text file in the mod
        /// folder.
        /// </summary>
        private static readonly string SavePath = System.IO.Path.Combine(Log.ModDir, "TropicalMod.followers.txt");

        private readonly Random _rng = new Random();
        private readonly SocialFeedHud _hud = new SocialFeedHud();
        private readonly List<FeedPost> _posts = new List<FeedPost>();
        /// <summary>
        /// Handles of dead peds that have already been evaluated, so each body is scored at most
        /// once while it is tracked here.
        /// </summary>
        private readonly HashSet<int> _handledDead = new HashSet<int>();
        /// <summary>
        /// Filming witnesses, keyed by ped handle, together with the game time at which their
        /// scenario gets cleared.
        /// </summary>
        private readonly Dictionary<int, (Ped Ped, int Until)> _filming = new Dictionary<int, (Ped, int)>();
        private readonly Dictionary<CrimeKind, int> _cooldownUntil = new Dictionary<CrimeKind, int>();

        private long _followers;
        private int _combo;
        /// <summary>
        /// These start far in the past so that the first event opens a fresh combo and no failure
        /// window is active at load.
        /// </summary>
        private int _lastEventAt = -999999;
        private int _nextScanAt;
        private int _lastFailAt = -999999;
        private int _lastWanted;
        private int _maxWantedThisChase;
        private int _speedingSince = -1;
        private int _airSince = -1;
        private bool _wasJacking;
        private bool _wasDead;
        private bool _wasBusted;

        public override string Name => "Bafafá (rede social)";
        public override string Description => "Seus crimes viram posts e rendem seguidores.";

        public override void OnStart()
        {
            _followers = LoadFollowers();
            Log.Info($"Bafafá: {_followers} seguidores carregados.");
        }

        public override void OnDisable() => StopAllFilming();
        public override void OnStop()
        {
            StopAllFilming();
            SaveFollowers();
        }

        public override void OnTick()
        {
            int now = Game.GameTime;
            Ped me = Game.Player.Character;
            // Without a valid player ped, nothing is detected, animated or drawn on this tick.
            if (me == null || !me.Exists()) return;

            DetectPlayerState(me, now);
            if (!me.IsDead)
            {
                DetectVehicleFeats(me, now);
                if (now >= _nextScanAt)
                {
                    _nextScanAt = now + 250;
                    DetectKills(me);
                }
            }
            UpdateFilming(now);
            UpdatePosts(now);

            // The combo falls back to zero 15 s after the last event of any kind.
            if (_combo > 0 && now - _lastEventAt > ComboWindowMs) _combo = 0;
            if (!Game.IsCutsceneActive && !Game.IsPaused)
                _hud.Draw(_posts, _followers, _combo, now);
        }

        // ---------- detectores ----------

        private void DetectPlayerState(Ped me, int now)
        {
            int wanted = Game.Player.WantedLevel;

            bool dead = me.IsDead;
            // Only the rising edge emits, so a death posts once however many ticks the ped stays
            // dead.
            if (dead && !_wasDead) { Emit(CrimeKind.Wasted, wanted); _lastFailAt = now; }
            _wasDead = dead;

            bool busted = IsBusted();
            if (busted && !_wasBusted) { Emit(CrimeKind.Busted, wanted); _lastFailAt = now; }
            _wasBusted = busted;
            // Failing covers the death or arrest itself plus the 15 s after it, because the wanted
            // level dropping to zero at that point is not a real escape.
            bool failing = dead || busted || now - _lastFailAt < ComboWindowMs;

            if (wanted > _lastWanted)
            {
                // Tracks the peak stars of the current chase, which become the star count of the
                // Escaped post.
                _maxWantedThisChase = Math.Max(_maxWantedThisChase, wanted);
                // A 3 s cooldown, so a fast climb of stars posts once.
                Emit(CrimeKind.WantedUp, wanted, 3000);
            }
            else if (wanted == 0 && _lastWanted > 0)
            {
                // a furada pesa no engajamento: não ganha like de escapada
                if (!failing) Emit(CrimeKind.Escaped, _maxWantedThisChase);
                _maxWantedThisChase = 0;
            }
            _lastWanted = wanted;

            // Roubo de carro do player: a transição ped-normal -> jacking é o próprio evento
            bool jacking = Function.Call<bool>(Hash.IS_PED_JACKING, me);
            if (jacking && !_wasJacking) Emit(CrimeKind.CarJack, wanted, 4000);
            _wasJacking = jacking;
        }

        private bool IsBusted() => Function.Call<bool>(Hash.IS_PLAYER_BEING_ARRESTED, Game.Player, true);

        private void DetectVehicleFeats(Ped me, int now)
        {
            // Feats count only while the player is driving; as a passenger or on foot, both timers
            // reset.
            Vehicle veh = me.IsInVehicle() ? me.CurrentVehicle : null;
            if (veh == null || veh.Driver != me)
            {
                _speedingSince = -1;
                _airSince = -1;
                return;
            }
            // Alta velocidade só conta se mantida por alguns segundos.
            if (veh.Speed * 3.6f >= SpeedingKmh)
            {
                // Speed is in m/s, so 160 km/h is about 44.4 m/s. The first fast tick starts the
                // timer, and 3 s of unbroken speed fires a post with a 45 s cooldown.
                if (_speedingSince < 0) _speedingSince = now;
                else if (now - _speedingSince >= SpeedingHoldMs)
                {
                    Emit(CrimeKind.Speeding, Game.Player.WantedLevel, 45000);
                    _speedingSince = -1; // reinicia a contagem
                }
            }
            else _speedingSince = -1;

            // Manobra ou capotagem de verdade: no ar por mais que alguns frames
            // (pular de mini-rampa dura menos que isso).
            if (veh.IsInAir)
            {
                if (_airSince < 0) _airSince = now;
            }
            else if (_airSince >= 0)
            {
                // Airtime of at least 1.5 s counts. A landing after 0.8 s clears the timer without
                // posting.
                if (now - _airSince >= AirHoldMs) Emit(CrimeKind.Stunt, Game.Player.WantedLevel, 8000);
                _airSince = -1;
            }
        }

        private void DetectKills(Ped me)
        {
            if (_handledDead.Count > 1000) _handledDead.Clear(); // evita crescer sem fim
            Vehicle veh = me.IsInVehicle() ? me.CurrentVehicle : null;

            foreach (Ped ped in World.GetNearbyPeds(me, 80f))
            {
                if (ped == null || !ped.Exists() || !ped.IsDead) continue;
                if (ped.Handle == me.Handle) continue;
                // HashSet.Add returns false for a handle already seen. Every newly dead ped gets
                // marked, whoever killed it.
                if (!_handledDead.Add(ped.Handle)) continue;
                int killer = Function.Call<int>(Hash.GET_PED_SOURCE_OF_DEATH, ped);
                // The source of death is compared with both the player ped and the player's
                // current vehicle, so run-over victims count too.
                if (killer == me.Handle ||
                    (veh != null && killer == veh.Handle))
                    Emit(IsCop(ped) ? CrimeKind.CopKill : CrimeKind.Kill, Game.Player.WantedLevel, 1500);
            }
        }

        private static bool IsCop(Ped p)
        {
            // Police, SWAT and army types count as cops, both for kill scoring and for excluding
            // witnesses.
            int pedType = Function.Call<int>(Hash.GET_PED_TYPE, p);
            return pedType == 6 ||              // PED_TYPE_COP
                   pedType == 27 ||             // SWAT
                   pedType == 29;               // exército
        }

        // ---------- feed ----------

        private void Emit(CrimeKind kind, int stars, int cooldownMs = 0)
        {
            int now = Game.GameTime;
            // The cooldown is checked before it is set, so calls during it are dropped without
            // extending it. Calls with cooldownMs 0 never start one.
            if (_cooldownUntil.TryGetValue(kind, out int until) && now < until) return;
            if (cooldownMs > 0) _cooldownUntil[kind] = now + cooldownMs;

            bool negative = kind == CrimeKind.Wasted || kind == CrimeKind.Busted;
            long delta;
            if (negative)
            {
                // A death or arrest costs 5% of followers, capped at 50,000: 200,000 followers
                // lose 10,000, while 2,000,000 lose 50,000.
                delta = -(long)Math.Min(_followers * 0.05, 50000);
                _combo = 0;
            }
            else
            {
                // viraliza: eventos seguidos dentro da janela multiplicam + fatores de impacto
                _combo = now - _lastEventAt <= ComboWindowMs ? Math.Min(_combo + 1, MaxCombo) : 1;
                // An event within 15 s of the previous one raises the combo by one, up to 5. For
                // example, a first kill at 2 stars gives a factor of 2 × 1 × 0.8–1.2, so the 40
                // base followers become 64 to 96.
                double factor = (1 + stars * 0.5) * _combo * (0.8 + _rng.NextDouble() * 0.4);
                delta = (long)(SocialFeedTexts.BaseFollowers(kind) * factor);
                MakeWitnessesFilm(now);
            }
            _lastEventAt = now;

            long before = _followers;
            _followers = Math.Max(0, _followers + delta);
            CheckMilestones(before, _followers);

            // The likes target is |delta| times 3 to 8, since Random.Next excludes 9, with a floor
            // of 12. A delta of 80 gives 240 to 640 likes.
            var post = new FeedPost
            {
                Handle = SocialFeedTexts.RandomHandle(_rng),
                Text = SocialFeedTexts.RandomText(_rng, kind, Math.Max(stars, 1)),
                LikesTarget = Math.Max(12, Math.Abs(delta) * _rng.Next(3, 9)),
                Likes = 0,
                CreatedAt = now,
                Negative = negative,
            };
            _posts.Insert(0, post);
            if (_posts.Count > MaxPostsOnScreen) _posts.RemoveAt(_posts.Count - 1);

            Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "Text_Arrive_Tone", "Phone_SoundSet_Default", true);
            // SaveFollowers catches write errors, so a failed save never throws out of Emit and
            // never trips Main's module shutdown.
            SaveFollowers(); // um evento não se perde por crash/alt+F4
        }

        private void UpdatePosts(int now)
        {
            for (int i = _posts.Count - 1; i >= 0; i--)
            {
                FeedPost post = _posts[i];
                if (now - post.CreatedAt > PostLifetimeMs)
                {
                    _posts.RemoveAt(i);
                    continue;
                }
                // Likes ease out over 4 s. At 2 s, t = 0.5 and eased = 0.75, so a target of 400
                // shows 300; after that the count holds at the target until the post expires at 25
                // s.
                float t = Math.Min(1f, (now - post.CreatedAt) / 4000f);
                float eased = 1f - (1f - t) * (1f - t); // ease-out: curtidas aceleram no começo
                post.Likes = (long)(post.LikesTarget * eased);
            }
        }

        private void CheckMilestones(long before, long after)
        {
            foreach (long m in Milestones)
            {
                // One jump can cross several thresholds; going from 900 to 12,000 announces both
                // 1,000 and 10,000. Losses never announce anything.
                if (before < m && after >= m)
                {
                    Notification.Show("~p~Bafafá~s~: você chegou a ~y~" + SocialFeedTexts.FormatCount(m) + "~s~ seguidores!", false);
                    Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "CHECKPOINT_PERFECT", "HUD_MINI_GAME_SOUNDSET", true);
                }
            }
        }

        // ---------- testemunhas ----------

        private void MakeWitnessesFilm(int now)
        {
            Ped me = Game.Player.Character;
            int count = 0;
            foreach (Ped p in World.GetNearbyPeds(me, WitnessRadius))
            {
                // At most three new witnesses are added per event. Peds that are dead, non-human,
                // in vehicles, already filming, cops, or fighting the player are skipped.
                if (count >= MaxWitnesses) break;
                if (p == null || !p.Exists() || p.IsDead || !p.IsHuman) continue;
                if (p.IsInVehicle() || p.Handle == me.Handle || _filming.ContainsKey(p.Handle)) continue;
                if (IsCop(p)) continue; // policial não posta crime no feed
                if (Function.Call<bool>(Hash.IS_PED_IN_COMBAT, p, me)) continue; // brigando com o player: não filma

                // vira na direção do player e tasca a cena de celular
                Vector3 toMe = me.Position - p.Position;
                // Heading is in degrees, with 0 facing +Y. A player due north gives 0, and one due
                // west (toMe = (-1, 0)) gives 90.
                p.Heading = (float)(Math.Atan2(-toMe.X, toMe.Y) * 180 / Math.PI);
                Function.Call(Hash.TASK_START_SCENARIO_IN_PLACE, p, "WORLD_HUMAN_MOBILE_FILM_SHOCKING", 0, true);
                _filming[p.Handle] = (p, now + FilmDurationMs);
                count++;
            }
        }

        private void UpdateFilming(int now)
        {
            if (_filming.Count == 0) return;
            // Expired keys are collected first, because removing from a Dictionary while
            // enumerating it throws.
            var done = new List<int>();
            foreach (var kv in _filming)
            {
                if (now < kv.Value.Until) continue;
                Ped p = kv.Value.Ped;
                if (p != null && p.Exists() && !p.IsDead) p.Task.ClearAll();
                done.Add(kv.Key);
            }
            foreach (int key in done) _filming.Remove(key);
        }

        private void StopAllFilming()
        {
            foreach (var kv in _filming)
            {
                Ped p = kv.Value.Ped;
                if (p != null && p.Exists() && !p.IsDead) p.Task.ClearAll();
            }
            _filming.Clear();
        }

        // ---------- persistência ----------

        private static long LoadFollowers()
        {
            try
            {
                // A missing file or unparsable text yields 0 followers. Read exceptions are logged
                // and also yield 0.
                return System.IO.File.Exists(SavePath) &&
                       long.TryParse(System.IO.File.ReadAllText(SavePath).Trim(), out long v) ? v : 0;
            }
            catch (Exception ex) { Log.Error("Bafafá: falha ao ler seguidores", ex); return 0; }
        }

        private void SaveFollowers()
        {
            try { System.IO.File.WriteAllText(SavePath, _followers.ToString()); }
            catch (Exception ex) { Log.Error("Bafafá: falha ao salvar seguidores", ex); }
        }
    }
}
