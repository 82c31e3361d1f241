// Replaces LemonUI for the stand-in host: a pool of menus of checkbox items, drawn through GTA.UI
// and driven by the frame's menu controls.
using System;
using System.Collections.Generic;
using System.Drawing;
using GTA;
using GTA.UI;
using LemonUI.Menus;

namespace LemonUI
{
    public class ObjectPool
    {
        private readonly List<NativeMenu> _menus = new List<NativeMenu>();

        public void Add(NativeMenu menu) { _menus.Add(menu); }

        /// <summary>
        /// Handles the controls of each visible menu, then draws it.
        /// </summary>
        public void Process()
        {
            foreach (NativeMenu menu in _menus) { menu.Process(); }
        }
    }
}

namespace LemonUI.Menus
{
    public class NativeMenu
    {
        private readonly List<NativeCheckboxItem> _items = new List<NativeCheckboxItem>();
        private readonly string _title;
        private readonly string _subtitle;
        private int _selected;

        public NativeMenu(string title, string subtitle)
        {
            _title = title;
            _subtitle = subtitle;
        }

        public bool Visible { get; set; }

        public void Add(NativeCheckboxItem item) { _items.Add(item); }

        internal void Process()
        {
            if (!Visible) { return; }
            if (Game.IsControlJustPressed(Control.FrontendCancel))
            {
                Visible = false;
                return;
            }
            if (_items.Count > 0)
            {
                if (Game.IsControlJustPressed(Control.FrontendUp)) { _selected = (_selected + _items.Count - 1) % _items.Count; }
                if (Game.IsControlJustPressed(Control.FrontendDown)) { _selected = (_selected + 1) % _items.Count; }
                if (Game.IsControlJustPressed(Control.FrontendAccept)) { _items[_selected].Toggle(); }
            }

            // Only plain text is drawn here: no banner, no background and no description of the
            // selected item, all of which LemonUI draws.
            new TextElement(_title, new PointF(20, 20), 1f).Draw();
            new TextElement(_subtitle, new PointF(20, 60), 0.4f).Draw();
            for (int i = 0; i < _items.Count; i++)
            {
                NativeCheckboxItem item = _items[i];
                string caption = (i == _selected ? "> " : "  ") + (item.Checked ? "[x] " : "[ ] ") + item.Title;
                new TextElement(caption, new PointF(20, 90 + 30 * i), 0.35f).Draw();
            }
        }
    }

    public class NativeCheckboxItem
    {
        public NativeCheckboxItem(string title, string description, bool check)
        {
            Title = title;
            Description = description;
            Checked = check;
        }

        public string Title { get; }
        public string Description { get; }
        public bool Checked { get; set; }

        public event EventHandler CheckboxChanged;

        internal void Toggle()
        {
            Checked = !Checked;
            CheckboxChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
