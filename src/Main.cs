using System;
using System.Collections.Generic;
using System.Windows.Forms;
using GTA;
using GTA.Native;
using GTA.UI;
using LemonUI;
using LemonUI.Menus;
using TropicalMod.Core;
using TropicalMod.Modules;
using TropicalMod.Modules.Partner;
using TropicalMod.Modules.SocialFeed;

namespace TropicalMod
{
    /// <summary>
    /// Hosts every module and wraps each call in Safe, so a failing module is switched off while
    /// the rest keep ticking.
    /// </summary>
    public class Main : Script
    {
        // NÃO usar Q (Numpad 7): é o screenshot do Story Mode.
        private const Keys MenuKey = Keys.F5;

        private readonly NativeMenu _menu;
        private bool _announced;

        // ADICIONAR UM MÓDULO NOVO = uma linha aqui (mais um arquivo em Modules/).
        private readonly List<ModuleBase> _modules = new List<ModuleBase>
        {
            new DebugHudModule(),
            new SocialFeedModule(),   // Bafafá: crimes viram posts e seguidores
            new PartnerModule(),      // a Partner: sua companheira
        };

        private readonly ObjectPool _pool = new ObjectPool();
        private readonly Dictionary<ModuleBase, NativeCheckboxItem> _items = new Dictionary<ModuleBase, NativeCheckboxItem>();

        public Main()
        {
            _menu = new NativeMenu("TropicalMod", "Módulos");
            _pool.Add(_menu);
            foreach (var mod in _modules)
            {
                var item = new NativeCheckboxItem(mod.Name, mod.Description, mod.Enabled);
                // Each checkbox toggles only its own module. A throw here goes through Safe like
                // any other stage.
                item.CheckboxChanged += (s, e) => Safe(mod, "toggle", () => mod.SetEnabled(item.Checked));
                _menu.Add(item);
                _items[mod] = item;
            }

            Tick += OnTick;
            KeyDown += OnKeyDown;
            Aborted += OnAborted;
            Log.Info("TropicalMod carregado.");
        }

        private void OnTick(object sender, EventArgs e)
        {
            // Must run every tick, or the menu is neither drawn nor navigable.
            _pool.Process(); // navega no menu

            // Waits until the player ped exists, so the notice is not shown while the game is
            // still loading.
            if (!_announced && Game.Player.Character.Exists())
            {
                _announced = true;
                Notification.Show("~g~TropicalMod~s~ carregado. ~b~F5~s~ abre o menu.", false);
            }

            foreach (var m in _modules)
            {
                if (!m.Started)
                {
                    // Marked before OnStart runs, so an OnStart that throws is not retried every
                    // tick. OnStart runs once for every module, enabled or not.
                    m.Started = true;
                    Safe(m, "OnStart", m.OnStart);
                }
                if (m.Enabled) Safe(m, "OnTick", m.OnTick);
            }
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == MenuKey)
            {
                _menu.Visible = !_menu.Visible; // F5: menu principal (Q é do Story Mode)
                return;
            }
            // While the menu is open, keys go to the menu only.
            if (_menu.Visible) return; // menu aberto segura os atalhos dos módulos
            foreach (var m in _modules)
            {
                if (m.Enabled) { Safe(m, "OnKeyDown", () => m.OnKeyDown(e)); }
            }
        }

        private void OnAborted(object sender, EventArgs e)
        {
            // OnStop reaches disabled modules too, so state such as the follower count is still
            // written on unload.
            foreach (var m in _modules) Safe(m, "OnStop", m.OnStop);
        }

        /// Isola o módulo: se lançar exceção, desliga ele, desmarca a caixa e avisa — o resto continua.
        private void Safe(ModuleBase module, string stage, Action action)
        {
            try { action(); }
            catch (Exception ex)
            {
                Log.Error($"Módulo '{module.Name}' falhou em {stage}; desligando.", ex);
                Notification.Show($"~r~TropicalMod:~s~ módulo {module.Name} falhou (ver TropicalMod.log)", false);
                // SetEnabled can throw as well. Swallowing it here keeps the catch from escaping
                // into the script's event.
                try { module.SetEnabled(false); } catch { /* nunca deixar o isolamento lançar */ }
                _items[module].Checked = false;
            }
        }
    }
}
