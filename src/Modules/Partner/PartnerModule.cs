using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using GTA;
using GTA.Math;
using GTA.Native;
using GTA.UI;
using TropicalMod.Core;

namespace TropicalMod.Modules.Partner
{
    /// <summary>
    /// Parceiro de crime. Apertando F6 perto de um NPC humano você o recruta
    /// (ou chama um novo se não tiver ninguém por perto): ele fica armado,
    /// entra no seu grupo e vai te seguindo. Cada aumento de procurado e cada
    /// fuga bem-sucedida sobem a lealdade. Se você for embora ou bater nele,
    /// a lealdade despenca. E aí, com a lealdade lá embaixo, ele pode te
    /// dedurar pra polícia ou partir pra cima de você.
    /// </summary>
    public class PartnerModule : ModuleBase
    {
        // Modelos usados quando não tem NPC recrutável por perto.
        private static readonly string[] SpawnModels =
        {
            "g_f_y_vagos_01",      // mulher do crime
            "g_m_y_mexgoon_01",    // bandidinho
            "a_f_y_hipster_02",    // mauricinha
            "a_m_y_beach_01",      // surfista playboy
            "g_m_y_ballaorig_01",  // vago de bairro
            "a_f_y_beach_01",      // patricinha
            "a_m_y_stbla_02",      // trombadinha
            "a_f_y_tourist_01"     // turista perdida
        };

        /// <summary>
        /// F6 alone toggles between recruiting when no partner exists and dismissing when one does.
        /// Shift+F6 is the debug shortcut and never toggles.
        /// </summary>
        private const Keys RecruitKey = Keys.F6;
        private const float RecruitRadius = 6f;
        // Distância a partir da qual o parceiro "se afastou" e a lealdade cai com o tempo.
        private const float AbandonDistance = 120f;
        // Tempo longe/afastado até o parceiro dar por dispensado e sumir (s).
        private const int AbandonLeaveMs = 45000;
        // Com a lealdade nisso ou abaixo, cada ciclo do relógio de traição
        // pode virar golpe.
        private const int BetrayalThreshold = 20;
        // De quanto em quanto tempo o jogo tenta a sorte pra trair.
        private const int BetrayalCheckMs = 20000;
        // Chance de trair na tentativa, desde que a lealdade esteja crítica.
        private const int BetrayalChancePercent = 35;
        // Lealdade em que o parceiro avisa que a confiança tá acabando.
        private const int WarningLoyalty = 35;
        // Cooldown entre falas ambiente (pra não virar metralhadora de tela).
        private const int ChatterCooldownMs = 6000;

        private readonly Random _rng = new Random();

        /// <summary>
        /// A null field and a ped that no longer exists both mean "no partner". HasPartner checks
        /// both, and OnTick clears a stale handle.
        /// </summary>
        private Ped _partner;
        private Blip _blip;
        private string _name = "";
        private int _loyalty;
        private int _lastWanted;
        /// <summary>
        /// Highest wanted level since the last escape. It feeds the escape bonus and resets to 0
        /// after paying out.
        /// </summary>
        private int _maxWanted;
        private int _farSince = -1;       // GameTime em que o parceiro se afastou
        private int _betrayAt = -1;       // GameTime em que o golpe bate (-1 = sem golpe)
        /// <summary>
        /// Starts at 0, so the first tick spent far away costs a point right away.
        /// </summary>
        private int _nextLoyaltyTickAt;
        private int _nextBetrayalCheckAt;
        private int _nextChatterAt;
        private readonly HashSet<int> _handledDead = new HashSet<int>();  // mortos já conferidos
        /// <summary>
        /// Kill scans run at most once every 300 ms of game time.
        /// </summary>
        private int _nextKillScanAt;

        private readonly TextElement _hud = new TextElement("", new PointF(640f, 8f), 0.4f, System.Drawing.Color.White, GTA.UI.Font.ChaletLondon, GTA.UI.Alignment.Center)
        {
            Outline = true
        };

        public override string Name { get { return "Parceiro de crime"; } }
        public override string Description { get { return "F6 recruta/dispensa. Cuidado com a lealdade."; } }

        private bool HasPartner { get { return _partner != null && _partner.Exists(); } }

        public override void OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyCode != RecruitKey) { return; }

            // Com Shift: atalho de teste que derruba a lealdade e força a
            // checagem de traição no próximo ciclo.
            if (e.Shift)
            {
                if (HasPartner)
                {
                    // Set directly rather than through AddLoyalty, so no warning line is spoken.
                    // At 10 it is under BetrayalThreshold (20), so each roll has the 35% chance.
                    _loyalty = 10;   // crítico: libera traição imediatamente
                    // Makes the next TrackBetrayal call roll at once. It still won't run while the
                    // player is dead or a countdown is active.
                    _nextBetrayalCheckAt = Game.GameTime;
                    Notification.Show("~o~Debug:~s~ lealdade = 10");
                }
                return;
            }

            if (HasPartner) { Dismiss(); }
            else { Recruit(); }
        }

        /// <summary>
        /// Both shutdown paths release the partner, so no grouped, persistent ped outlives the
        /// module's tracking.
        /// </summary>
        public override void OnDisable() { Release(fleeing: false); }
        public override void OnStop() { Release(fleeing: false); }

        public override void OnTick()
        {
            if (!HasPartner)
            {
                // Covers a ped the game has already deleted. Dropping the stale reference lets F6
                // recruit again.
                _partner = null;
                return;
            }

            int now = Game.GameTime;
            Ped me = Game.Player.Character;

            // Parceiro morreu por acaso → libera (e avisa).
            if (_partner.IsDead)
            {
                Notification.Show("~r~" + _name + " morreu.~s~ F6 para recrutar outro parceiro.");
                Release(fleeing: false);
                return;
            }

            // Contagem regressiva de traição em andamento: quando estoura, o
            // parceiro vira no player onde quer que você esteja.
            if (_betrayAt >= 0)
            {
                // This is checked before the player-dead test, so the betrayal still lands while
                // the player is down. All loyalty tracking pauses during the countdown, so
                // distance can't release the partner mid-countdown.
                if (now >= _betrayAt) { Betray(me); }
                DrawHud();
                return;
            }

            // Player morto: só mostra o HUD e espera.
            if (me.IsDead)
            {
                DrawHud();
                return;
            }

            // TrackDistance may call Release, which is why HasPartner is checked again before the
            // kill scan and betrayal roll.
            TrackWanted(now);
            TrackFriendlyFire(me);
            TrackDistance(me, now);

            // TrackDistance pode ter largado o parceiro — confere de novo.
            if (!HasPartner) { return; }

            if (now >= _nextKillScanAt)
            {
                _nextKillScanAt = now + 300;
                TrackPartnerKills(me);
            }
            // Runs last, after this tick's loyalty changes are applied.
            TrackBetrayal(now);

            DrawHud();
        }

        // ───────────────────────── recrutar / dispensar ─────────────────────────

        /// <summary>
        /// O recrutado pode ser:
        ///  (a) o NPC humano mais próximo dos arredores — usado quando tem
        ///      alguém disponível; ou
        ///  (b) um spawn novo — quando não tem ninguém por perto.
        /// Em ambos os casos vira parceiro do player: armado, no grupo dele,
        /// do mesmo lado e com lealdade inicial de 60.
        /// </summary>
        private void Recruit()
        {
            Ped me = Game.Player.Character;
            // A nearby bystander is preferred. SpawnPartner is only tried when FindRecruitable
            // returns null.
            Ped picked = FindRecruitable(me);
            bool spawned = false;

            if (picked == null)
            {
                picked = SpawnPartner(me);
                spawned = true;
                if (picked == null)
                {
                    Notification.Show("~r~Não consegui chamar um parceiro agora.");
                    return;
                }
            }

            _partner = picked;
            // Keeps the game from despawning the ped while recruited. Release undoes it with
            // MarkAsNoLongerNeeded.
            _partner.IsPersistent = true;
            // Drops whatever ambient task the bystander had before group following takes over.
            Function.Call(Hash.CLEAR_PED_TASKS, _partner);

            int grp = Function.Call<int>(Hash.GET_PLAYER_GROUP, Game.Player);
            Function.Call(Hash.SET_PED_AS_GROUP_MEMBER, _partner, grp);
            Function.Call(Hash.SET_PED_NEVER_LEAVES_GROUP, _partner, true);
            int rel = Function.Call<int>(Hash.GET_PED_RELATIONSHIP_GROUP_HASH, me);
            // Joins the player's relationship group. Betray later moves the ped to HATES_PLAYER.
            Function.Call(Hash.SET_PED_RELATIONSHIP_GROUP_HASH, _partner, rel);
            Function.Call(Hash.SET_PED_FLEE_ATTRIBUTES, _partner, 0, false);
            Function.Call(Hash.SET_PED_COMBAT_ATTRIBUTES, _partner, 46, true);   // enfrenta armado mesmo sem arma
            Function.Call(Hash.SET_PED_COMBAT_ATTRIBUTES, _partner, 5, true);    // sempre luta

            // Arma o parceiro: pistola na mão e uma submetralhadora de reserva.
            _partner.Weapons.Give(WeaponHash.Pistol, 250, true, true);
            _partner.Weapons.Give(WeaponHash.MicroSMG, 300, false, true);
            _partner.Armor = 100;
            _partner.Accuracy = 45;

            _blip = _partner.AddBlip();
            _blip.Color = BlipColor.Green;
            _blip.Name = "Parceiro";

            bool female = _partner.Gender == Gender.Female;
            // The name list follows the ped's gender, and so does the "a" ending in the
            // notification below.
            _name = PartnerTexts.Pick(_rng, female ? PartnerTexts.FemaleNames : PartnerTexts.MaleNames);
            // Starts at 60, which is above the warning level. The HUD shows it yellow, since green
            // needs more than 60.
            _loyalty = 60;
            // Baseline is the current wanted level, so recruiting mid-chase doesn't count as a
            // rise. Escaping that chase still pays a bonus based on its level.
            _lastWanted = Game.Player.WantedLevel;
            _maxWanted = _lastWanted;
            _farSince = -1;
            _betrayAt = -1;
            // The first betrayal roll comes 20 s after recruiting, never immediately.
            _nextBetrayalCheckAt = Game.GameTime + BetrayalCheckMs;
            _handledDead.Clear();

            // Zera o dano antigo pra não contar como fogo amigo.
            Function.Call(Hash.CLEAR_ENTITY_LAST_DAMAGE_ENTITY, _partner);

            Notification.Show("~g~" + _name + "~s~ " + (spawned ? "chegou" : "topou") +
                                 " ser seu parceir" + (female ? "a" : "o") + ".");
            Say(PartnerTexts.Pick(_rng, PartnerTexts.Recruited), true, 2500);
            Log.Info("Parceiro recrutado: " + _name + " (spawned=" + spawned + ")");
        }

        /// <summary>
        /// Acha um NPC humano vivo perto que não seja polícia (cop/Swat/Army),
        /// outro jogador nem entidade de missão. Null se nada encaixar — aí a
        /// gente spawna um dos nossos.
        /// </summary>
        private Ped FindRecruitable(Ped me)
        {
            Ped closest = null;
            // Starting at the radius makes the strict < test skip anything at or beyond 6 m, even
            // if the query returns it.
            float best = RecruitRadius;

            foreach (Ped p in World.GetNearbyPeds(me, RecruitRadius))
            {
                if (p == null || !p.Exists() || p.IsDead || !p.IsHuman) { continue; }
                if (p.Handle == me.Handle) { continue; }

                // Cop/Swat/Army (pedType 6/27/29) é inimigo natural do player.
                if (IsCop(p)) { continue; }
                // Jogador e entidade de missão não servem.
                if (Function.Call<bool>(Hash.IS_PED_A_PLAYER, p)) { continue; }
                if (Function.Call<bool>(Hash.IS_ENTITY_A_MISSION_ENTITY, p)) { continue; }

                float d = p.Position.DistanceTo(me.Position);
                if (d < best) { best = d; closest = p; }
            }

            return closest;
        }

        // Parceiro novo quando não tem ninguém por perto: modelo sorteado,
        // nascendo do seu lado.
        private Ped SpawnPartner(Ped me)
        {
            Model model = new Model(SpawnModels[_rng.Next(SpawnModels.Length)]);
            // Waits up to 1500 ms for the model to load. On timeout, null makes Recruit show its
            // failure notice.
            if (!model.Request(1500)) { return null; }

            // Offset lateral pra ele não nascer em cima do seu corpo, mais um
            // recuo pra você poder ver ele te seguindo.
            Vector3 pos = me.Position + me.RightVector * 2.0f - (me.ForwardVector * 1.5f);
            // The new ped faces the player's heading, placed 2 m to the player's right and 1.5 m
            // behind.
            Ped ped = World.CreatePed(model, pos, me.Heading);
            // The model request can be released once the ped exists.
            model.MarkAsNoLongerNeeded();

            if (ped == null || !ped.Exists()) { return null; }
            return ped;
        }

        /// <summary>Diz tchau e libera o parceiro.</summary>
        private void Dismiss()
        {
            Say(PartnerTexts.Pick(_rng, PartnerTexts.Dismissed), true, 2500);
            Notification.Show("Você dispensou ~g~" + _name + "~s~.");
            Release(fleeing: false);
        }

        /// <summary>Tira o parceiro do grupo e deixa ele andando por aí.</summary>
        private void Release(bool fleeing)
        {
            // The blip is removed unconditionally, even when the ped is already gone.
            if (_blip != null && _blip.Exists()) { _blip.Delete(); }
            _blip = null;

            if (HasPartner)
            {
                Function.Call(Hash.REMOVE_PED_FROM_GROUP, _partner);

                // fleeing=true would keep the ped's current task instead of replacing it with
                // wandering. Every caller shown passes false.
                if (!fleeing && !_partner.IsDead)
                {
                    Function.Call(Hash.CLEAR_PED_TASKS, _partner);
                    Function.Call(Hash.TASK_WANDER_STANDARD, _partner, 10f, 10);
                }

                // Hands the ped back to the game's cleanup, undoing IsPersistent from Recruit.
                _partner.MarkAsNoLongerNeeded();
            }

            _partner = null;
            // Clearing the countdown keeps a pending betrayal from firing on the next partner.
            _betrayAt = -1;
        }

        // ───────────────────────── vigília de crime e lealdade ─────────────────────────

        private void TrackWanted(int now)
        {
            int wanted = Game.Player.WantedLevel;

            // Any rise pays once per tick, even several stars at once: 0→3 still gives a single
            // +3.
            if (wanted > _lastWanted)
            {
                _maxWanted = Math.Max(_maxWanted, wanted);
                AddLoyalty(+3);
                Say(PartnerTexts.Pick(_rng, PartnerTexts.WantedUp));
            }
            else if (wanted == 0 && _lastWanted > 0 && !_partner.IsDead)
            {
                // Escapou da polícia: bônus proporcional ao pico que o player atingiu.
                AddLoyalty(+5 + (_maxWanted * 4));
                Say(PartnerTexts.Pick(_rng, PartnerTexts.Escaped), true, 2500);
                // Resetting means the next chase's bonus uses only its own peak. Example: a peak
                // of 4 stars paid 5 + 4*4 = 21.
                _maxWanted = 0;
            }

            // Updated on every path, so a partial drop such as 3→1 only moves the baseline.
            _lastWanted = wanted;
        }

        /// <summary>
        /// Qualquer tiro ou hit do player no próprio parceiro diminui a
        /// lealdade na hora e ele reclama. Confere dano vindo do player e do
        /// carro em que o player está.
        /// </summary>
        private void TrackFriendlyFire(Ped me)
        {
            bool damagedByPlayer = Function.Call<bool>(Hash.HAS_ENTITY_BEEN_DAMAGED_BY_ENTITY, _partner, me, true);
            // Damage from the player's current vehicle also counts, so running the partner over is
            // penalized too.
            Vehicle veh = me.IsInVehicle() ? me.CurrentVehicle : null;
            if (!damagedByPlayer && veh != null)
            {
                damagedByPlayer = Function.Call<bool>(Hash.HAS_ENTITY_BEEN_DAMAGED_BY_ENTITY, _partner, veh, true);
            }

            if (!damagedByPlayer) { return; }

            // Zera o flag pra não recontar o mesmo dano no tick seguinte.
            Function.Call(Hash.CLEAR_ENTITY_LAST_DAMAGE_ENTITY, _partner);
            // One penalty per detection: several hits between ticks still cost 15 only once.
            AddLoyalty(-15);
            Say(PartnerTexts.Pick(_rng, PartnerTexts.HurtByPlayer), true, 2500);
        }

        /// <summary>
        /// Se o player se afastar pra > ~120 m, a lealdade começa a sumir a
        /// cada 3s; depois de uns 45s o parceiro desiste e libera o controle.
        /// Se ele voltar perto, a contagem reseta.
        /// </summary>
        private void TrackDistance(Ped me, int now)
        {
            float dist = _partner.Position.DistanceTo(me.Position);

            if (dist < AbandonDistance)
            {
                // Coming back under 120 m restarts the whole 45 s window.
                _farSince = -1;
                return;
            }

            if (_farSince < 0)
            {
                // Set only on the first far tick, so the complaint is spoken once per absence.
                _farSince = now;
                Say(PartnerTexts.Pick(_rng, PartnerTexts.Abandoned), true, 2500);
            }

            if (now >= _nextLoyaltyTickAt)
            {
                // Over a full 45 s absence this costs roughly 16 points, so a partner at 60 leaves
                // at about 44.
                _nextLoyaltyTickAt = now + 3000;
                AddLoyalty(-1);
            }

            // Measured from the first far tick, so the 45 s must pass without coming back under
            // 120 m.
            if (now - _farSince > AbandonLeaveMs)
            {
                Notification.Show("~g~" + _name + "~s~ cansou de esperar e foi embora.");
                Release(fleeing: false);
            }
        }

        /// <summary>
        /// Cada NPC morto no entorno do parceiro e abatido por ele vira +2 de
        /// lealdade. Cada morto só é conferido uma vez.
        /// </summary>
        private void TrackPartnerKills(Ped me)
        {
            // Limpa handles antigos periodicamente pra não acumular fantasma e ficar lento.
            if (_handledDead.Count > 500) { _handledDead.Clear(); }

            // The 60 m search is centered on the partner, not the player.
            foreach (Ped p in World.GetNearbyPeds(_partner, 60f))
            {
                if (p == null || !p.Exists() || !p.IsDead) { continue; }
                if (p.Handle == me.Handle) { continue; }
                if (_handledDead.Contains(p.Handle)) { continue; }
                // Marked before the killer test, so bodies killed by others aren't queried again
                // either.
                _handledDead.Add(p.Handle);

                int killer = Function.Call<int>(Hash.GET_PED_SOURCE_OF_DEATH, p);
                // Only the partner's own kills pay. Kills by the player or anyone else give
                // nothing.
                if (killer != _partner.Handle) { continue; }

                AddLoyalty(+2);
                Say(PartnerTexts.Pick(_rng, PartnerTexts.PartnerKill));
            }
        }

        private void AddLoyalty(int delta)
        {
            int before = _loyalty;
            // Clamped to 0..100. For example, 95 + 17 gives 100 and 5 - 15 gives 0.
            _loyalty = Math.Max(0, Math.Min(100, _loyalty + delta));

            // Se chegou na zona crítica agora, avisa a tensão.
            if (before > WarningLoyalty && _loyalty <= WarningLoyalty)
            {
                // Spoken only on the downward crossing. Further drops while already at or below 35
                // say nothing.
                Say(PartnerTexts.Pick(_rng, PartnerTexts.Warning), true, 2500);
            }
        }

        // ───────────────────────── traição ─────────────────────────

        /// <summary>
        /// Periódico (a cada ~20s): se a lealdade tá no threshold ou abaixo,
        /// o parceiro tem 35% de chance de armar o golpe. Ele solta uma fala
        /// e, 2,5s depois, trai de verdade.
        /// </summary>
        private void TrackBetrayal(int now)
        {
            if (now < _nextBetrayalCheckAt) { return; }
            // Rescheduled before the loyalty and chance tests, so a failed roll waits the full 20
            // s.
            _nextBetrayalCheckAt = now + BetrayalCheckMs;

            if (_loyalty > BetrayalThreshold) { return; }
            // Next(100) yields 0..99. Values under 35 pass, which is exactly 35 out of 100.
            if (_rng.Next(100) >= BetrayalChancePercent) { return; }

            Say(PartnerTexts.Pick(_rng, PartnerTexts.BetrayalWindup), true, 3000);
            // The wind-up line shows first. OnTick's countdown branch carries out the betrayal
            // once 2.5 s pass.
            _betrayAt = now + 2500;
        }

        private void Betray(Ped me)
        {
            // Cleared first so the countdown branch can't call Betray again.
            _betrayAt = -1;

            Ped partner = _partner;
            string name = _name;

            // Sorteia o tipo de golpe; dentro de carro ele sempre dedura.
            bool snitch = _rng.Next(2) == 0 || partner.IsInVehicle();

            // Solta do grupo do player antes de virar contra ele.
            Function.Call(Hash.REMOVE_PED_FROM_GROUP, partner);
            // Undoes the never-leaves-group flag Recruit set.
            Function.Call(Hash.SET_PED_NEVER_LEAVES_GROUP, partner, false);

            // Marca o blip de vermelho.
            if (_blip != null && _blip.Exists()) { _blip.Color = BlipColor.Red; }

            if (snitch)
            {
                // Dedura: o player ganha pelo menos 3 estrelas e o parceiro
                // foge pra longe dele.
                Game.Player.WantedLevel = Math.Max(Game.Player.WantedLevel, 3);

                // Sai do carro antes de fugir a pé.
                if (partner.IsInVehicle())
                {
                    Function.Call(Hash.TASK_LEAVE_ANY_VEHICLE, partner, 0, 256);
                }

                Function.Call(Hash.TASK_SMART_FLEE_PED, partner, me, 500f, -1, false, false);
                Notification.Show("~r~" + name + " te dedurou pra polícia!");
            }
            else
            {
                // Ataque direto: HATES_PLAYER + combate contra o player.
                int hates = Function.Call<int>(Hash.GET_HASH_KEY, "HATES_PLAYER");
                // The HATES_PLAYER relationship group turns the ped hostile, and the combat task
                // starts the attack immediately.
                Function.Call(Hash.SET_PED_RELATIONSHIP_GROUP_HASH, partner, hates);
                Function.Call(Hash.TASK_COMBAT_PED, partner, me, 0, 16);
                Notification.Show("~r~" + name + " te traiu!");
            }

            // Som de derrota.
            Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "LOSER", "HUD_AWARDS", true);

            Log.Info("Traição: " + name + " (" + (snitch ? "dedurou" : "atacou") + ")");

            if (_blip != null && _blip.Exists()) { _blip.Delete(); }
            _blip = null;

            // Blip vermelho no traidor pro player rastrear depois.
            Blip confront = partner.AddBlip();
            confront.Color = BlipColor.Red;
            partner.MarkAsNoLongerNeeded();
            // From here the module keeps no reference to the traitor or its red blip, and F6
            // recruits a new partner.
            _partner = null;
        }

        // ───────────────────────── falas ─────────────────────────

        private void Say(string line, bool force = false, int ms = 2500)
        {
            int now = Game.GameTime;
            // force skips the cooldown check but still restarts it, so a forced line also silences
            // ambient lines for 6 s.
            if (!force && now < _nextChatterAt) { return; }
            _nextChatterAt = now + ChatterCooldownMs;

            // ms is how long the subtitle stays on screen.
            GTA.UI.Screen.ShowSubtitle("~g~" + _name + ":~s~ " + line, ms);
        }

        private void DrawHud()
        {
            // Also runs during the betrayal countdown and while the player is dead, but never
            // during cutscenes or pause.
            if (!HasPartner || Game.IsCutsceneActive || Game.IsPaused) { return; }

            // Above 60 is green, above 35 yellow, otherwise red. So 60 shows yellow and 35 shows
            // red.
            string loyaltyColor = _loyalty > 60 ? "~g~" :
                                  _loyalty > WarningLoyalty ? "~y~" : "~r~";
            _hud.Caption = _name + "  |  Lealdade " + loyaltyColor + _loyalty + "%";
            _hud.Draw();
        }

        private static bool IsCop(Ped p)
        {
            int t = Function.Call<int>(Hash.GET_PED_TYPE, p);
            return t == 6 || t == 27 || t == 29;   // COP, SWAT, ARMY
        }
    }
}
