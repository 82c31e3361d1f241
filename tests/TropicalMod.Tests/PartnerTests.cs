/*
 * Exercises the partner module end to end: recruiting with F6, loyalty gains and losses, release
 * on dismissal, death, switch-off or quit, and both kinds of betrayal. The player is ped 1 and the
 * first ped spawned or called is ped 2.
 */
using System.Linq;
using System.Text.RegularExpressions;
using TropicalMod.Modules.Partner;
using Xunit;

namespace TropicalMod.Tests
{
    public class PartnerTests
    {
        /// <summary>
        /// The peds-listing tail of a released partner. It has left the group (-1), has no blip and
        /// is no longer persistent, but keeps the never-leaves flag, the PLAYER group, its weapons,
        /// armour and accuracy.
        /// </summary>
        private const string Released = "group -1 neverleaves True rel PLAYER blip - weapons Pistol 250,MicroSMG 300 armor 100 accuracy 45 persistent False";

        /// <summary>
        /// The first tick loads the mod. The bystander then stands 3 m from the player at the
        /// origin, and the tick after F6 handles the press.
        /// </summary>
        private static string Recruit(Session s, string spawn = "spawn 3 0") => s.Run("tick", spawn, "key F6", "tick");

        /// <summary>
        /// Takes the name from the recruit notice: "topou" when a bystander joins, "chegou" when a
        /// newcomer is called.
        /// </summary>
        private static string Name(string output) => Regex.Match(output, @"~g~(\w+)~s~ (topou|chegou)").Groups[1].Value;

        private static bool Says(string output, string[] lines) => lines.Any(l => output.Contains(":~s~ " + l));

        /// <summary>
        /// Shift+F6, then 20 s rolls until the wind-up line, then frames until the betrayal.
        /// </summary>
        private static string Betray(Session s)
        {
            string output = s.Run("key F6 shift");
            // The first pass runs one frame and each later pass 400 frames, which is 20 s at 50 ms
            // a frame, so the search covers at most 39 × 20 s = 13 minutes. The second loop then
            // allows up to 60 frames, 3 s, for the betrayal notice.
            for (int i = 0; i < 40 && !Says(output, PartnerTexts.BetrayalWindup); i++) { output += s.Run(i == 0 ? "tick" : "tick 400"); }
            for (int i = 0; i < 60 && !Regex.IsMatch(output, "te (dedurou|traiu)"); i++) { output += s.Run("tick"); }
            return output;
        }

        [Fact]
        public void F6RecruitsTheBystanderNearby()
        {
            var s = new Session();
            string output = Recruit(s, "spawn 3 0 female");
            string name = Name(output);
            Assert.Contains(name, PartnerTexts.FemaleNames);
            Assert.Contains("notification: ~g~" + name + "~s~ topou ser seu parceira.", output);
            Assert.True(Says(output, PartnerTexts.Recruited));
            Assert.Contains("group 1 neverleaves True rel PLAYER blip Green Parceiro weapons Pistol 250,MicroSMG 300 armor 100 accuracy 45 persistent True", s.Ped("2"));
            // Loyalty starts at 60. Across these tests, 45 to 60 show with ~y~, 62 and up with
            // ~g~, and 30 and 0 with ~r~.
            Assert.Contains(name + "  |  Lealdade ~y~60%", s.Screen());
        }

        [Fact]
        public void TheNearestFitBystanderUnder6MetresWins()
        {
            var s = new Session();
            // Handles run from 2 to 10 in spawn order. The cop, SWAT, army, mission and animal
            // peds within 2.3 m are passed over, as is the dead ped 7 at 2.8 m. Of the rest, ped 9
            // at 5 m beats ped 10 at 5.5 m and ped 8 at 6 m.
            s.Run("tick", "spawn 1 0 cop", "spawn 1 1 swat", "spawn 1 2 army", "spawn 2 0 mission", "spawn 2 1 animal",
                "spawn 2 2", "kill 7", "spawn 6 0", "spawn 5 0", "spawn 0 5.5");
            string output = s.Run("key F6", "tick");
            Assert.Contains("~s~ topou ser seu parceiro.", output);
            Assert.Contains(PartnerTexts.MaleNames, n => output.Contains("~g~" + n + "~s~"));
            Assert.Equal(1, Session.Count(s.Run("peds"), "group 1 "));
            Assert.Contains("group 1 ", s.Ped("9"));
        }

        [Fact]
        public void F6CallsANewcomerBesideThePlayerWhenNobodyIsNear()
        {
            var s = new Session();
            string output = s.Run("tick", "heading 90", "key F6", "tick");
            string name = Name(output);
            bool female = PartnerTexts.FemaleNames.Contains(name);
            Assert.Contains("~g~" + name + "~s~ chegou ser seu parceir" + (female ? "a." : "o."), output);
            // At heading 90 the host's forward vector is (-1, 0) and its right vector is (0, 1).
            // So (1.5, 2.0) is 2 m to the player's right and 1.5 m behind, and the newcomer takes
            // the player's heading.
            Assert.Contains("ped 2 at 1.5 2.0 heading 90 ", s.Ped("2"));
            Assert.Contains("blip Green Parceiro", s.Ped("2"));
        }

        [Fact]
        public void WithoutModelsNoNewcomerComes()
        {
            var s = new Session();
            // With model loading off, the newcomer's model request fails, so the peds listing
            // keeps only the player's line.
            Assert.Contains("notification: ~r~Não consegui chamar um parceiro agora.", s.Run("tick", "models off", "key F6", "tick"));
            Assert.DoesNotContain("Lealdade", s.Screen());
            Assert.Single(s.Run("peds").Trim().Split('\n'));
        }

        [Fact]
        public void F6DismissesThePartnerAndThenRecruitsAgain()
        {
            var s = new Session();
            string name = Name(Recruit(s));
            string output = s.Run("key F6", "tick");
            Assert.True(Says(output, PartnerTexts.Dismissed));
            Assert.Contains("notification: Você dispensou ~g~" + name + "~s~.", output);
            Assert.Contains("task WANDER_STANDARD target - " + Released, s.Ped("2"));
            Assert.DoesNotContain("Lealdade", s.Screen());
            Assert.Contains("topou ser seu parceir", s.Run("key F6", "tick"));
        }

        [Fact]
        public void ChasesAndEscapesRaiseLoyalty()
        {
            var s = new Session();
            Recruit(s);
            // Traced loyalty: 60 becomes 63 when a chase starts, 66 when the chase rises to level
            // 3 and 83 on the escape. A further chase and escape from 83 stop at the cap of 100.
            Assert.Contains("Lealdade ~g~63%", s.Run("wanted 1", "tick", "tick", "screen"));
            Assert.Contains("Lealdade ~g~66%", s.Run("wanted 3", "tick", "screen"));
            Assert.Contains("Lealdade ~g~83%", s.Run("wanted 0", "tick", "screen"));
            Assert.Contains("Lealdade ~g~100%", s.Run("wanted 5", "tick", "wanted 0", "tick", "screen"));
        }

        [Fact]
        public void ThePartnersOwnKillsPayOnceABody()
        {
            var s = new Session();
            Recruit(s);
            // Peds 3 and 4 die, one killed by the partner (ped 2) and one by the player. Only the
            // partner's kill pays, +2, and twenty frames must not pay it twice.
            s.Run("spawn 10 0", "spawn 12 0", "kill 3 by 2", "kill 4 by player", "tick 20");
            Assert.Contains("Lealdade ~g~62%", s.Screen());
        }

        [Fact]
        public void HurtingThePartnerCostsLoyaltyOnceAHitAndWarnsOnce()
        {
            var s = new Session();
            string name = Name(Recruit(s));
            // Each hit costs 15 once, however many frames follow it. Loyalty goes 60, 45, then 30
            // with the single warning, then 15 for the car's hit and 0 for the player's, with no
            // second warning.
            Assert.Contains("Lealdade ~y~45%", s.Run("hit 2", "tick 3", "screen"));
            string warned = s.Run("hit 2", "tick");
            Assert.True(Says(warned, PartnerTexts.Warning));
            Assert.Contains("Lealdade ~r~30%", s.Screen());
            string again = s.Run("car Banshee", "hit 2 car", "tick", "hit 2", "tick");
            Assert.False(Says(again, PartnerTexts.Warning));
            Assert.Contains(name + "  |  Lealdade ~r~0%", s.Screen());
        }

        [Fact]
        public void LeftBehindThePartnerComplainsOnceLosesLoyaltyAndLeavesAfter45Seconds()
        {
            var s = new Session();
            string name = Name(Recruit(s));
            // The player moves 200 m away. After 121 frames loyalty is 57, down 3. After 901
            // frames in all there is exactly one complaint and no departure yet; the 902nd frame
            // brings the departure, and 900 frames make 45 s.
            string output = s.Run("move player 200 0", "tick", "tick 120", "screen");
            Assert.Contains("Lealdade ~y~57%", output);
            output += s.Run("tick 780");
            Assert.Equal(1, PartnerTexts.Abandoned.Sum(l => Session.Count(output, Regex.Escape(l))));
            Assert.DoesNotContain("cansou", output);
            Assert.Contains("notification: ~g~" + name + "~s~ cansou de esperar e foi embora.", s.Run("tick"));
            Assert.Contains(Released, s.Ped("2"));
        }

        [Fact]
        public void ComingBackRestartsTheWait()
        {
            var s = new Session();
            Recruit(s);
            // The player is away 600 frames, back for one, then away 600 more, and nobody leaves,
            // so coming back reset the wait. Then 302 more frames, 902 after leaving again, match
            // the previous test.
            Assert.DoesNotContain("cansou", s.Run("move player 200 0", "tick 600", "move player 0 0", "tick",
                "move player 200 0", "tick 600"));
            Assert.Contains("cansou", s.Run("tick 302"));
        }

        [Fact]
        public void WhenThePartnerDiesItIsReleased()
        {
            var s = new Session();
            string name = Name(Recruit(s));
            Assert.Contains("notification: ~r~" + name + " morreu.~s~ F6 para recrutar outro parceiro.", s.Run("kill 2", "tick"));
            Assert.Contains("blip - ", s.Ped("2"));
            Assert.Contains("persistent False", s.Ped("2"));
            Assert.Contains("group -1 ", s.Ped("2"));
        }

        [Fact]
        public void AtLowLoyaltyThePartnerBetraysThePlayer()
        {
            var s = new Session();
            // The Debug HUD goes on first, so the debug notice of loyalty 10 shows during the
            // betrayal.
            s.Run("tick", "key F5", "key Enter", "tick", "key F5");
            string name = Name(Recruit(s));
            string output = Betray(s);
            Assert.Contains("notification: ~o~Debug:~s~ lealdade = 10", output);
            Assert.True(Says(output, PartnerTexts.BetrayalWindup));
            Assert.Contains("sound: LOSER HUD_AWARDS", output);
            Assert.Contains("Traição: " + name, Session.Log);
            string ped = s.Ped("2");
            Assert.Contains("blip Red", ped);
            // Either outcome may happen. A snitch flees from the player (ped 1) and the wanted
            // level reads 3 on the next frame. An attacker fights the player, leaves the group and
            // turns HATES_PLAYER.
            if (output.Contains("notification: ~r~" + name + " te dedurou pra polícia!"))
            {
                Assert.Contains("task SMART_FLEE_PED target 1 ", ped);
                Assert.Contains("Wanted 3", s.Run("tick", "screen"));
            }
            else
            {
                Assert.Contains("notification: ~r~" + name + " te traiu!", output);
                Assert.Contains("task COMBAT_PED target 1 group -1 neverleaves False rel HATES_PLAYER", ped);
            }
            Assert.Contains("topou ser seu parceir", s.Run("key F6", "tick"));
        }

        [Fact]
        public void BetrayalIsEitherASnitchOrAnAttackButAlwaysASnitchFromACar()
        {
            for (int i = 0; i < 5; i++)
            {
                var s = new Session();
                // A partner recruited while driving must snitch in every one of five runs, and its
                // leave-vehicle task takes it out of the car.
                Recruit(s, "spawn 3 0 incar");
                Assert.Contains("te dedurou", Betray(s));
                Assert.Contains("incar False task SMART_FLEE_PED", s.Ped("2"));
            }
            bool snitched = false, attacked = false;
            for (int i = 0; i < 40 && !(snitched && attacked); i++)
            {
                var s = new Session();
                Recruit(s);
                string output = Betray(s);
                snitched |= output.Contains("te dedurou");
                attacked |= output.Contains("te traiu");
            }
            Assert.True(snitched && attacked);
        }

        [Fact]
        public void SwitchingTheModuleOffOrQuittingReleasesThePartner()
        {
            var s = new Session();
            Recruit(s);
            // F5 opens the menu at once. The two Downs need separate ticks, because the host
            // merges a repeated control given before one frame. Enter then lands on the partner
            // item at index 2.
            s.Run("key F5", "key Down", "tick", "key Down", "tick", "key Enter", "tick");
            Assert.Contains("task WANDER_STANDARD target - " + Released, s.Ped("2"));
            s = new Session();
            Recruit(s);
            s.Run("quit");
            Assert.Contains("task WANDER_STANDARD target - " + Released, s.Ped("2"));
        }
    }
}
