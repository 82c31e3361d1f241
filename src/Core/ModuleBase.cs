/*
 * Defines the lifecycle of a module: a name, an Enabled flag seeded from EnabledByDefault, and
 * empty virtual hooks that subclasses override.
 */
using System.Windows.Forms;

namespace TropicalMod.Core
{
    public abstract class ModuleBase
    {
        public abstract string Name { get; }
        public virtual string Description { get { return ""; } }
        public virtual bool EnabledByDefault { get { return true; } }

        public bool Enabled { get; private set; }
        internal bool Started { get; set; }

        protected ModuleBase() { Enabled = EnabledByDefault; }

        public void SetEnabled(bool value)
        {
            // Calls that repeat the current value are ignored, so OnEnable and OnDisable fire only
            // on a real change. The constructor's initial value fires neither.
            if (value == Enabled) { return; }
            Enabled = value;
            if (value) { OnEnable(); } else { OnDisable(); }
        }

        public virtual void OnStart() { }
        public virtual void OnTick() { }
        public virtual void OnKeyDown(KeyEventArgs e) { }
        public virtual void OnEnable() { }
        public virtual void OnDisable() { }
        public virtual void OnStop() { }
    }
}
