using System.Drawing;
using GTA;
using GTA.Math;
using GTA.UI;
using TropicalMod.Core;

namespace TropicalMod.Modules
{
    /// <summary>
    /// Overlay de debug: exercita posição do player, veículo atual, estado
    /// (on/off) e atalho de teclado. Desligado por padrão — é ferramenta.
    /// </summary>
    public class DebugHudModule : ModuleBase
    {
        public override string Name => "Debug HUD";
        public override string Description => "Mostra coordenadas e info do jogador na tela.";
        public override bool EnabledByDefault => false;

        private readonly TextElement _text = new TextElement("", new PointF(10, 10), 0.35f)
        {
            Outline = true, // borda preta legível sobre qualquer fundo
        };

        /// <summary>
        /// Runs only while enabled, because Main skips OnTick for disabled modules.
        /// </summary>
        public override void OnTick()
        {
            var ped = Game.Player.Character;
            Vector3 pos = ped.Position;
            // CurrentVehicle is read only after IsInVehicle, so on foot no vehicle is touched.
            string where = ped.IsInVehicle()
                ? ped.CurrentVehicle.DisplayName
                : "a pé";

            // The single TextElement is reused. Its caption is rebuilt and drawn every frame.
            _text.Caption =
                $"X {pos.X:F1}  Y {pos.Y:F1}  Z {pos.Z:F1}\n" +
                $"Heading {ped.Heading:F0}  |  {where}  |  Wanted {Game.Player.WantedLevel}";
            _text.Draw();
        }
    }
}
