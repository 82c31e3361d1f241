// Stand-in for ScriptHookVDotNet 3 and the game: the game's clock and flags, the menu controls
// of the current frame, and the Script base class whose events the host raises.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace GTA
{
    public enum Control { FrontendUp, FrontendDown, FrontendAccept, FrontendCancel }

    public static class Game
    {
        internal static readonly HashSet<Control> Controls = new HashSet<Control>();

        public static Player Player { get; private set; }
        /// <summary>
        /// Milliseconds; the host adds 50 each frame.
        /// </summary>
        public static int GameTime { get; internal set; }
        public static bool IsCutsceneActive { get; internal set; }
        public static bool IsPaused { get; internal set; }

        /// <summary>
        /// True only in the frame after the host was given the matching key.
        /// </summary>
        public static bool IsControlJustPressed(Control control) => Controls.Contains(control);

        internal static void Reset(Player player)
        {
            Player = player;
            GameTime = 0;
            IsCutsceneActive = false;
            IsPaused = false;
            Controls.Clear();
        }
    }

    public abstract class Script
    {
        public event EventHandler Tick;
        public event KeyEventHandler KeyDown;
        public event EventHandler Aborted;

        internal void RaiseTick() { Tick?.Invoke(this, EventArgs.Empty); }
        internal void RaiseKeyDown(KeyEventArgs e) { KeyDown?.Invoke(this, e); }
        internal void RaiseAborted() { Aborted?.Invoke(this, EventArgs.Empty); }
    }
}
