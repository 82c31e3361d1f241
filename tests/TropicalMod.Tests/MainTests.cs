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
            string menu = s.Run("tick", "key F5", "tick", "screen");
            Assert.Contains("TropicalMod carregado.", Session.Log);
            Assert.Contains("[ ] Debug HUD", menu);
            Assert.Contains("[x] Bafafá (rede social)", menu);
            Assert.Contains("[x] Parceiro de crime", menu);
        }
    }
}
