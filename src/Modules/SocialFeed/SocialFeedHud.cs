/*
 * Draws the Bafafá panel: a header box with the app name, follower count and a combo banner, then
 * one box per post stacked below it. Draw builds new ContainerElement objects on every call and
 * draws each once, so the caller has to invoke it every frame, which the social feed module does
 * from its tick.
 */
using System.Collections.Generic;
using System.Drawing;
using GTA.UI;

namespace TropicalMod.Modules.SocialFeed
{
    /// <summary>Renderiza o feed social no HUD do GTA (SHVDN UI): painel à direita.</summary>
    public class SocialFeedHud
    {
        public const string AppName = "Bafafá";

        private const float Width = 300f;
        /// <summary>
        /// The panel spans 960 to 1260 on the 1280-wide canvas, which leaves 20 units at the right
        /// edge.
        /// </summary>
        private const float X = 960f;   // coordenada de tela é absoluta: 0-1280/0-720
        private const float Y = 110f;
        private const float HeaderH = 46f;
        private const float PostH = 62f;
        private const float Gap = 4f;

        public void Draw(IReadOnlyList<FeedPost> posts, long followers, int combo, int now)
        {
            var header = new ContainerElement(new PointF(X, Y), new SizeF(Width, HeaderH), HeaderBg);
            header.Items.Add(new TextElement(AppName, new PointF(10, 4), 0.5f, Color.White, GTA.UI.Font.ChaletComprimeCologne));
            header.Items.Add(new TextElement(SocialFeedTexts.FormatCount(followers) + " seguidores", new PointF(Width - 10, 10),
                0.38f, Color.White, GTA.UI.Font.ChaletLondon, Alignment.Right));
            // The banner appears only from the second chained event on.
            if (combo > 1)
                header.Items.Add(new TextElement("~y~VIRALIZANDO x" + combo, new PointF(10, 28),
                    0.28f, Color.White, GTA.UI.Font.ChaletLondon));
            header.Draw();

            // Posts start HeaderH + Gap below the panel top, and each one steps down by PostH +
            // Gap = 66, so four posts sit at 160, 226, 292 and 358.
            float py = Y + 50f;
            foreach (var post in posts)
            {
                // Posts less than 1.5 s old get the lighter PostNew background as a highlight.
                bool fresh = now - post.CreatedAt < 1500;
                var item = new ContainerElement(new PointF(X, py), new SizeF(Width, PostH), fresh ? PostNew : PostBg)
                {
                    Items =
                    {
                        new TextElement(post.Handle, new PointF(10, 4), 0.3f,
                            Color.FromArgb(255, 190, 150, 255), GTA.UI.Font.ChaletLondon),
                    },
                };
                item.Items.Add(new TextElement(post.Text, new PointF(10, 20), 0.28f, Color.White,
                    GTA.UI.Font.ChaletLondon) { WrapWidth = Width - 20f });
                // Death and arrest posts count laughs in red; all other posts count likes in
                // purple.
                string likes = post.Negative
                    ? "~r~" + SocialFeedTexts.FormatCount(post.Likes) + " risadas"
                    : "~p~" + SocialFeedTexts.FormatCount(post.Likes) + " curtidas";
                item.Items.Add(new TextElement(likes, new PointF(Width - 10, 4), 0.28f, Color.White,
                    GTA.UI.Font.ChaletLondon, Alignment.Right));
                item.Draw();
                py += PostH + Gap;
            }
        }

        private static readonly Color Bg = Color.FromArgb(215, 18, 18, 24);
        private static readonly Color HeaderBg = Color.FromArgb(230, 120, 40, 200);
        private static readonly Color PostBg = Color.FromArgb(200, 32, 32, 42);
        private static readonly Color PostNew = Color.FromArgb(220, 60, 45, 90);
    }
}
