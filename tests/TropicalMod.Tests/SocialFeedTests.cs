/*
 * Drives the social feed module through a scripted Session: each test starts one, sometimes with
 * follower-file content, feeds it text commands such as "tick", "spawn", "kill", "wanted" and
 * "car", then checks the drawn screen, the log, ped tasks and the saved followers file. The
 * helpers split a screen into posts and sample the text catalogue, so a post can be matched to its
 * CrimeKind without fixing which random text was picked. Followers and Session.Log are read
 * through static members of Session, so each test reads what its own session last wrote.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TropicalMod.Modules.SocialFeed;
using Xunit;

namespace TropicalMod.Tests
{
    public class SocialFeedTests
    {
        private const string Milestone = "notification: ~p~Bafafá~s~: você chegou a ~y~1 mil~s~ seguidores!";

        /// <summary>
        /// The posts on screen, newest first: handle, text and likes lines.
        /// </summary>
        private static List<string[]> Posts(string screen)
        {
            // A post is found by its handle line starting with "@"; the text and likes lines are
            // taken as the next two lines, so a handle on one of the last two lines would throw
            // IndexOutOfRangeException.
            string[] lines = screen.Split('\n');
            return Enumerable.Range(0, lines.Length).Where(i => lines[i].StartsWith("@"))
                .Select(i => new[] { lines[i], lines[i + 1], lines[i + 2] }).ToList();
        }

        /// <summary>
        /// Every text the catalogue gives for a kind.
        /// </summary>
        private static HashSet<string> Texts(CrimeKind kind, int stars)
        {
            // Seeds 0 to 299 give a fixed, repeatable sample of RandomText, so a post text that
            // none of these seeds produce fails the Contains checks that use this set.
            return new HashSet<string>(Enumerable.Range(0, 300).Select(i => SocialFeedTexts.RandomText(new Random(i), kind, stars)));
        }

        /// <summary>
        /// long.Parse throws on a file that isn't a whole number, so these tests expect the session
        /// to always have written a plain count.
        /// </summary>
        private static long Followers() => long.Parse(File.ReadAllText(Session.FollowersPath));

        /// <summary>
        /// Drops the first three characters of the likes line and parses the number before the
        /// first space, so only the leading figure of a count is read.
        /// </summary>
        private static long Likes(string[] post) => long.Parse(post[2].Substring(3).Split(' ')[0]);

        [Fact]
        public void FollowersLoadFromTheFileAndAreSavedAfterEachEvent()
        {
            var s = new Session("5000");
            // 5000 is drawn through the shortened form, as FormatCount(1000) gives "1 mil".
            Assert.Contains("5 mil seguidores", s.Run("tick", "screen"));
            Assert.Contains("Bafafá: 5000 seguidores carregados.", Session.Log);
            s.Run("wanted 1", "tick");
            Assert.True(Followers() > 5000);
        }

        [Theory]
        [InlineData(null)]
        [InlineData("muitos")]
        public void AMissingOrNonNumericFollowerFileGivesZero(string content)
        {
            var s = new Session(content);
            // The leading newline makes this match a count of exactly 0 at the start of a line and
            // not, say, "10 seguidores".
            Assert.Contains("\n0 seguidores", s.Run("tick", "screen"));
        }

        [Fact]
        public void AKillByThePlayerBecomesAPost()
        {
            var s = new Session();
            List<string[]> posts = Posts(s.Run("tick", "spawn 5 0", "kill 2 by player", "tick 6", "screen"));
            Assert.Single(posts);
            Assert.Contains(posts[0][0], SocialFeedTexts.Handles);
            Assert.Contains(posts[0][1], Texts(CrimeKind.Kill, 1));
            Assert.EndsWith(" curtidas", posts[0][2]);
            Assert.True(Followers() > 0);
        }

        [Fact]
        public void KillsCountForThePlayerAndTheirCarOnlyOnceABody()
        {
            var s = new Session();
            s.Run("tick", "spawn 5 0", "spawn 6 0", "spawn 7 0 cop", "spawn 8 0 army", "car Banshee");
            // A ped killed by another ped, not the player, gives no post.
            Assert.Empty(Posts(s.Run("kill 2 by 3", "tick 6", "screen")));
            // The 40-tick gaps space the kills apart; a kill by the player's car counts as Kill,
            // and killing the cop or the army ped both give CopKill.
            s.Run("kill 3 by car", "tick 6", "kill 4 by player", "tick 40", "kill 5 by player", "tick 40");
            List<string[]> posts = Posts(s.Run("tick 40", "screen"));
            Assert.Equal(3, posts.Count);
            Assert.Contains(posts[0][1], Texts(CrimeKind.CopKill, 1));
            Assert.Contains(posts[1][1], Texts(CrimeKind.CopKill, 1));
            Assert.Contains(posts[2][1], Texts(CrimeKind.Kill, 1));
        }

        [Fact]
        public void WantedLevelAndEscapeBecomePosts()
        {
            var s = new Session();
            List<string[]> posts = Posts(s.Run("tick", "wanted 2", "tick", "wanted 0", "tick", "screen"));
            Assert.Contains(posts[0][1], Texts(CrimeKind.Escaped, 2));
            Assert.Contains(posts[1][1], Texts(CrimeKind.WantedUp, 2));
        }

        [Fact]
        public void NoEscapeWithin15SecondsOfADeathOrArrest()
        {
            var s = new Session();
            // The escape comes 282 ticks after the death, still inside the window, and the one on
            // the next line comes right after an arrest, so of the six events only the two
            // WantedUp, Wasted and Busted posts appear.
            s.Run("tick", "wanted 2", "tick", "die", "tick", "respawn", "tick 280", "wanted 0", "tick");
            s.Run("wanted 1", "tick", "arrest on", "tick", "arrest off", "wanted 0", "tick");
            Assert.Equal(4, Posts(s.Screen()).Count);
            // After 300 more ticks an escape posts again, now with one star.
            List<string[]> posts = Posts(s.Run("tick 300", "wanted 1", "tick", "wanted 0", "tick", "screen"));
            Assert.Contains(posts[0][1], Texts(CrimeKind.Escaped, 1));
        }

        [Fact]
        public void ACarJackPostsOncePerJackWithA4SecondCooldown()
        {
            var s = new Session();
            // The second jack comes only 12 ticks after the first, so it is swallowed; waiting 80
            // ticks before jacking again gives a second post.
            List<string[]> posts = Posts(s.Run("tick", "jack on", "tick 10", "jack off", "tick", "jack on", "tick", "screen"));
            Assert.Single(posts);
            Assert.Contains(posts[0][1], Texts(CrimeKind.CarJack, 1));
            Assert.Equal(2, Posts(s.Run("jack off", "tick 80", "jack on", "tick", "screen")).Count);
        }

        [Fact]
        public void SpeedingAndStuntsAsTheDriverBecomePosts()
        {
            var s = new Session();
            // Speed 170 held for 61 ticks gives Speeding and 30 ticks airborne give a Stunt,
            // newest first.
            List<string[]> posts = Posts(s.Run("tick", "car Banshee", "speed 170", "tick 61", "speed 0",
                "air on", "tick 30", "air off", "tick", "screen"));
            Assert.Equal(2, posts.Count);
            Assert.Contains(posts[0][1], Texts(CrimeKind.Stunt, 1));
            Assert.Contains(posts[1][1], Texts(CrimeKind.Speeding, 1));
        }

        [Fact]
        public void SlowDrivingShortJumpsPassengersAndTheCooldownGiveNoPost()
        {
            var s = new Session();
            // Each value sits just under what the previous test posted with: speed 159 instead of
            // 170, 29 airborne ticks instead of 30; a passenger in a Taxi posts nothing even above
            // those limits.
            s.Run("tick", "car Banshee", "speed 159", "tick 80", "air on", "tick 29", "air off", "tick");
            s.Run("car Taxi passenger", "speed 200", "tick 80", "air on", "tick 40", "air off", "tick");
            Assert.Empty(Posts(s.Screen()));
            s.Run("car Banshee", "speed 200", "tick 61");
            // Driving at 200 for 400 more ticks after the first Speeding post still leaves one
            // post.
            Assert.Single(Posts(s.Run("tick 400", "screen")));
        }

        [Fact]
        public void WastedAndBustedCostFivePercentAndEndTheCombo()
        {
            var s = new Session("1000");
            // A car jack and a wanted level on consecutive ticks chain into a x2 combo.
            Assert.Contains("VIRALIZANDO x2", s.Run("tick", "jack on", "tick", "wanted 1", "tick", "screen"));
            long before = Followers();
            string dead = s.Run("die", "tick", "screen");
            // The loss is 5% truncated to a whole follower: 1010 would lose 50, not 50.5.
            Assert.Equal(before - (long)(before * 0.05), Followers());
            Assert.DoesNotContain("VIRALIZANDO", dead);
            Assert.Contains(Posts(dead)[0][1], Texts(CrimeKind.Wasted, 1));
            // Wasted posts show " risadas" instead of " curtidas" on the likes line.
            Assert.EndsWith(" risadas", Posts(dead)[0][2]);
            before = Followers();
            string busted = s.Run("respawn", "tick", "arrest on", "tick", "screen");
            Assert.Equal(before - (long)(before * 0.05), Followers());
            Assert.Contains(Posts(busted)[0][1], Texts(CrimeKind.Busted, 1));
        }

        [Fact]
        public void TheLossIsCappedAt50000()
        {
            var s = new Session("2000000");
            s.Run("tick", "die", "tick");
            // 5% of 2,000,000 is 100,000, so the cap of 50,000 applies and 1,950,000 remain.
            Assert.Equal(1950000, Followers());
        }

        [Fact]
        public void ChainedEventsRaiseTheComboUpToFiveAndMilestonesNotifyOnce()
        {
            var s = new Session("990");
            // Starting at 990, the gain from wanted 1 crosses 1000, so the "1 mil" milestone
            // notifies once and plays its sound.
            string first = s.Run("tick", "wanted 1", "tick");
            Assert.Equal(1, Session.Count(first, Milestone));
            Assert.Contains("sound: CHECKPOINT_PERFECT HUD_MINI_GAME_SOUNDSET", first);
            // Events 61 ticks apart keep the chain going; six chained events would make x6, so x5
            // shows the cap, and 301 quiet ticks end the combo.
            string chain = s.Run("tick 61", "wanted 2", "tick 61", "wanted 3", "tick 61", "wanted 4",
                "tick 61", "wanted 5", "tick 61", "wanted 6", "tick", "screen");
            Assert.Contains("VIRALIZANDO x5", chain);
            Assert.DoesNotContain(Milestone, chain);
            Assert.DoesNotContain("VIRALIZANDO", s.Run("tick 301", "screen"));
        }

        [Fact]
        public void AMilestoneNotifiesAgainAfterFallingBelowIt()
        {
            var s = new Session("1010");
            // Loading above 1000 gives no notification; dying loses 50 of 1010, leaving 960, below
            // the mark.
            Assert.DoesNotContain(Milestone, s.Run("tick", "die", "tick", "respawn", "tick"));
            // Climbing back over 1000 fires the milestone again.
            Assert.Contains(Milestone, s.Run("wanted 1", "tick"));
        }

        [Fact]
        public void WitnessesFilmThePlayerFor10Seconds()
        {
            var s = new Session();
            s.Run("tick", "spawn 10 0", "wanted 1", "tick");
            // The ped spawned first is ped 2; the asserted line also pins its heading, that it is
            // alive and that it is on foot.
            Assert.Contains("heading 90 dead False incar False task WORLD_HUMAN_MOBILE_FILM_SHOCKING", s.Ped("2"));
            // Filming still runs 199 ticks after it started and stops on the next tick.
            s.Run("tick 199");
            Assert.Contains("task WORLD_HUMAN_MOBILE_FILM_SHOCKING", s.Ped("2"));
            s.Run("tick");
            Assert.Contains("task - ", s.Ped("2"));
        }

        [Fact]
        public void OnlyThreeFitWitnessesFilmAndSwitchingOffStopsThem()
        {
            var s = new Session();
            // Cops, a ped in a car, a fighting ped, an animal, a dead ped and distant or extra
            // peds are mixed, so the count of three shows both the filter and the limit.
            s.Run("tick", "spawn 1 0 cop", "spawn 1 1 incar", "spawn 2 0 combat", "spawn 2 1 animal",
                "spawn 3 0", "kill 7", "spawn 36 0", "spawn 5 0", "spawn 5 1", "spawn 5 2", "spawn 5 3", "wanted 1", "tick");
            string peds = s.Run("peds");
            Assert.Equal(3, Session.Count(peds, "WORLD_HUMAN_MOBILE_FILM_SHOCKING"));
            // A ped already in combat keeps its combat task instead of filming.
            Assert.Contains("task COMBAT_PED target 1", s.Ped("5"));
            Assert.DoesNotContain("FILM", s.Ped("7") + s.Ped("8"));
            // The F5, Down and Enter keys switch the feature off, and every filming task is
            // cleared.
            s.Run("key F5", "key Down", "tick", "key Enter", "tick");
            Assert.DoesNotContain("FILM", s.Run("peds"));
        }

        [Fact]
        public void QuitStopsTheFilming()
        {
            var s = new Session();
            s.Run("tick", "spawn 10 0", "wanted 1", "tick", "quit");
            // "task - " means the ped is left with no task after quit.
            Assert.Contains("task - ", s.Ped("2"));
        }

        [Fact]
        public void ThePanelShowsFourPostsNewestFirstWithRisingLikes()
        {
            var s = new Session();
            s.Run("tick", "jack on", "tick", "spawn 5 0", "kill 2 by player", "tick 6", "spawn 6 0 cop",
                "kill 3 by player", "tick 6", "wanted 1", "tick");
            s.Run("wanted 0", "tick");
            string screen = s.Screen();
            Assert.StartsWith("Bafafá\n", screen);
            List<string[]> posts = Posts(screen);
            Assert.Equal(4, posts.Count);
            Assert.Contains(posts[0][1], Texts(CrimeKind.Escaped, 1));
            Assert.Contains(posts[1][1], Texts(CrimeKind.WantedUp, 1));
            Assert.Contains(posts[2][1], Texts(CrimeKind.CopKill, 1));
            Assert.Contains(posts[3][1], Texts(CrimeKind.Kill, 1));

            s = new Session();
            // Likes are read 5, 45 and 85 ticks after the kill: they rise, then stop changing by
            // 125 ticks, and the post is gone after 390 more.
            long start = Likes(Posts(s.Run("tick", "spawn 5 0", "kill 2 by player", "tick 5", "screen"))[0]);
            long half = Likes(Posts(s.Run("tick 40", "screen"))[0]);
            long full = Likes(Posts(s.Run("tick 40", "screen"))[0]);
            Assert.True(start < half && half < full);
            Assert.Equal(full, Likes(Posts(s.Run("tick 40", "screen"))[0]));
            Assert.Empty(Posts(s.Run("tick 390", "screen")));
        }

        [Fact]
        public void NothingIsDrawnInCutscenesOrPauseWhilePostsAge()
        {
            var s = new Session();
            s.Run("tick", "jack on", "cutscene on", "tick");
            // An empty screen means nothing at all is drawn, not even the "Bafafá" header.
            Assert.Equal("", s.Screen());
            s.Run("cutscene off", "pause on", "tick 500");
            Assert.Equal("", s.Screen());
            // The jack post aged out during the 500 paused ticks, even though nothing was drawn.
            Assert.Empty(Posts(s.Run("pause off", "tick", "screen")));
        }

        [Fact]
        public void EveryKindHasTextsWithTheStarsFilledIn()
        {
            foreach (CrimeKind kind in Enum.GetValues(typeof(CrimeKind)))
            {
                // Sampling at 3 stars checks that every kind's templates have the {stars}
                // placeholder replaced.
                Assert.DoesNotContain(Texts(kind, 3), t => t.Contains("{stars}"));
            }
            Assert.Contains("3 estrelas e subindo, alguem para esse homem", Texts(CrimeKind.WantedUp, 3));
        }

        [Fact]
        public void CountsAreShortenedToMilAndMi()
        {
            Assert.Equal("999", SocialFeedTexts.FormatCount(999));
            Assert.Equal("1 mil", SocialFeedTexts.FormatCount(1000));
            // ToString uses the current culture, so the expected decimal separator matches
            // FormatCount's; 1,240,000 is 1.24 million, shown to one decimal as 1.2.
            Assert.Equal(1.2.ToString("0.#") + " mi", SocialFeedTexts.FormatCount(1240000));
        }
    }
}
