// Stand-in for ScriptHookVDotNet 3 and the game: notices and subtitles are printed at once, and
// screen elements record what they show in the current frame.
using System.Collections.Generic;
using System.Drawing;
using ScriptHookVDotNet3;

namespace GTA.UI
{
    public enum Font { ChaletLondon, ChaletComprimeCologne }
    public enum Alignment { Left, Center, Right }

    public static class Notification
    {
        public static void Show(string message, bool blinking = false) { Host.Print("notification: " + message); }
    }

    public static class Screen
    {
        public static void ShowSubtitle(string message, int duration = 2500) { Host.Print("subtitle: " + message); }
    }

    public class TextElement
    {
        public TextElement(string caption, PointF position, float scale)
            : this(caption, position, scale, Color.White, Font.ChaletLondon) { }

        public TextElement(string caption, PointF position, float scale, Color color, Font font,
            Alignment alignment = Alignment.Left)
        {
            Caption = caption;
        }

        public string Caption { get; set; }
        public bool Outline { get; set; }
        public float WrapWidth { get; set; }

        /// <summary>
        /// Each line of the caption becomes a line of the frame.
        /// </summary>
        public void Draw() { Host.Frame.AddRange(Caption.Split('\n')); }
    }

    public class ContainerElement
    {
        public ContainerElement(PointF position, SizeF size, Color color) { }

        public List<TextElement> Items { get; } = new List<TextElement>();

        public void Draw()
        {
            foreach (TextElement item in Items) { item.Draw(); }
        }
    }
}
