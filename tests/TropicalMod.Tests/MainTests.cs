/*
 * Drives the loaded mod through the host's text commands and checks what it shows on screen, in
 * notifications, in the log and in the followers file. "tick" runs 50 ms frames and "screen"
 * returns only what the last frame drew. A menu key is pressed before the tick that must see it,
 * because the host hands menu controls to the next frame only.
 */
using System.IO;
using Xunit;

namespace TropicalMod.Tests
{
    public class MainTests
    {
        [Fact]
        public void LoadLogsAndFillsTheMenu()
        {
            var s = new Session();
            // F5 makes the menu appear on the following tick, and "screen" holds only that frame,
            // since every frame clears the previous drawing.
            string menu = s.Run("tick", "key F5", "tick", "screen");
            Assert.Contains("TropicalMod carregado.", Session.Log);
            Assert.Contains("[ ] Debug HUD", menu);
            Assert.Contains("[x] Bafafá (rede social)", menu);
            Assert.Contains("[x] Parceiro de crime", menu);
        }

        [Fact]
        public void FirstFrameAnnouncesTheModOnce()
        {
            // Five frames run, yet the load notice must appear exactly once.
            string output = new Session().Run("tick 5");
            Assert.Equal(1, Session.Count(output,
                "notification: ~g~TropicalMod~s~ carregado. ~b~F5~s~ abre o menu."));
        }

        [Fact]
        public void F5MenuTogglesModulesAndHoldsTheModuleKeys()
        {
            var s = new Session();
            s.Run("tick", "spawn 3 0", "key F5", "tick");
            Assert.Contains("Módulos", s.Screen());

            // The selection starts on the first item, so one Down lands on Bafafá at index 1 and
            // Enter switches it off. Each key gets its own tick, because the host sends controls
            // only with the next frame.
            string off = s.Run("key Down", "tick", "key Enter", "tick", "screen");
            Assert.Contains("> [ ] Bafafá (rede social)", off);
            Assert.DoesNotContain("seguidores", off);
            string on = s.Run("key Enter", "tick", "screen");
            Assert.Contains("> [x] Bafafá (rede social)", on);
            Assert.Contains("seguidores", on);

            // While the menu is open, F6 must not reach the partner module. Once F5 closes the
            // menu, F6 recruits again.
            Assert.DoesNotContain("parceir", s.Run("key F6", "tick"));
            Assert.DoesNotContain("Módulos", s.Run("key F5", "tick", "screen"));
            Assert.Contains("parceir", s.Run("key F6", "tick"));
        }

        [Fact]
        public void AFailingModuleIsSwitchedOffAndTheOthersKeepTicking()
        {
            var s = new Session();
            // The host makes only the next IS_PED_JACKING call throw. That single failure must
            // switch Bafafá off for good, which the later screen without followers confirms.
            string output = s.Run("tick", "fail IS_PED_JACKING", "tick");
            Assert.Contains("notification: ~r~TropicalMod:~s~ módulo Bafafá (rede social) falhou (ver TropicalMod.log)", output);
            Assert.Contains("native IS_PED_JACKING failed", Session.Log);
            Assert.Contains("SocialFeedModule.DetectPlayerState", Session.Log);

            string screen = s.Run("spawn 3 0", "key F6", "tick", "screen");
            Assert.DoesNotContain("seguidores", screen);
            Assert.Contains("Lealdade", screen);
        }

        [Fact]
        public void UnloadStopsEveryModule()
        {
            var s = new Session();
            s.Run("tick", "quit");
            Assert.Equal("0", File.ReadAllText(Session.FollowersPath));
        }

        [Fact]
        public void DebugHudFollowsThePlayer()
        {
            var s = new Session();
            // Enter on the preselected first item turns the Debug HUD on, and the second F5 closes
            // the menu.
            s.Run("tick", "key F5", "key Enter", "tick", "key F5");
            string onFoot = s.Run("move player 12.5 -3", "heading 90", "wanted 2", "tick", "screen");
            Assert.Contains("X 12.5  Y -3.0  Z 0.0", onFoot);
            Assert.Contains("Heading 90  |  a pé  |  Wanted 2", onFoot);
            Assert.Contains("|  Banshee  |", s.Run("car Banshee", "tick", "screen"));
            Assert.Contains("|  a pé  |  Wanted 0", s.Run("exit", "wanted 0", "tick", "screen"));
        }
    }
}
