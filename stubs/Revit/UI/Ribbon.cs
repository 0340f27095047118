// Stands in for Revit's ribbon: the Autodesk.Revit.UI ribbon classes (panels, push buttons, contextual help) and the
// Autodesk.Windows ribbon model beneath them (ComponentManager.Ribbon), kept in step. Images are plain objects.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.UI
{
    public enum ContextualHelpType { None, Url, ContextId, ChmFile }

    public class ContextualHelp
    {
        internal readonly (ContextualHelpType Type, string Path) Help;
        public ContextualHelp(ContextualHelpType helpType, string helpPath) => Help = (helpType, helpPath);
    }

    public abstract class RibbonItemData
    {
        protected RibbonItemData(string name, string text) { Name = name; Text = text; }
        internal string Name { get; }
        internal string Text { get; }
    }

    public abstract class ButtonData : RibbonItemData
    {
        protected ButtonData(string name, string text) : base(name, text) { }
    }

    // Revit creates ClassName from AssemblyName when the button is pressed (the example and tests do that themselves).
    public class PushButtonData : ButtonData
    {
        public PushButtonData(string name, string text, string assemblyName, string className) : base(name, text)
        {
            AssemblyName = assemblyName; ClassName = className;
        }

        internal string AssemblyName { get; }
        internal string ClassName { get; }
        public string AvailabilityClassName { get; set; } = "";
    }

    public class RibbonPanel
    {
        private readonly Autodesk.Windows.RibbonPanel _panel;
        private readonly List<RibbonItem> _items = new();

        internal RibbonPanel(string name, Autodesk.Windows.RibbonPanel panel) { Name = name; _panel = panel; }

        internal string Name { get; }

        public RibbonItem AddItem(RibbonItemData itemData)
        {
            // Only push button data is accepted in this stub, and anything else throws; Revit's
            // AddItem also takes pulldown, split, radio button group, combo box and text box data.
            if (itemData is not PushButtonData data)
                throw new ArgumentException("Only push buttons can be added here.", nameof(itemData));
            if (_items.Any(i => i.Name == data.Name))
                throw new ArgumentException($"The panel already has an item named {data.Name}.", nameof(itemData));
            var source = new Autodesk.Windows.RibbonButton { Id = data.Name, Text = data.Text };
            _panel.Source.Items.Add(source);
            var button = new PushButton(data, source);
            _items.Add(button);
            return button;
        }

        public void AddSeparator() => _panel.Source.Items.Add(new Autodesk.Windows.RibbonSeparator());
    }

    public abstract class RibbonItem
    {
        private readonly Autodesk.Windows.RibbonItem _item;
        private ContextualHelp? _help;

        internal RibbonItem(string name, Autodesk.Windows.RibbonItem item) { Name = name; _item = item; }

        internal string Name { get; }
        public string ItemText { get => _item.Text; set => _item.Text = value; }
        public bool Enabled { get => _item.IsEnabled; set => _item.IsEnabled = value; }
        public string ToolTip { get => _item.ToolTip as string ?? ""; set => _item.ToolTip = value; }
        /// <summary>
        /// The help is only stored here, and nothing in this stub opens it; in Revit, pressing F1
        /// over the item opens this help.
        /// </summary>
        public void SetContextualHelp(ContextualHelp contextualHelp) => _help = contextualHelp;

        // Revit keeps this internal; the add-in reaches it by reflection for rich tooltips.
        private Autodesk.Windows.RibbonItem getRibbonItem() => _item;
    }

    public abstract class RibbonButton : RibbonItem
    {
        internal RibbonButton(string name, Autodesk.Windows.RibbonItem item) : base(name, item) { }
        public object? Image { get; set; }
        public object? LargeImage { get; set; }
    }

    public class PushButton : RibbonButton
    {
        internal PushButton(PushButtonData data, Autodesk.Windows.RibbonItem item) : base(data.Name, item) { }
    }
}

namespace Autodesk.Windows
{
    public class RibbonItem
    {
        public string Id { get; set; } = "";
        public string Text { get; set; } = "";
        public bool ShowText { get; set; } = true;
        public bool IsEnabled { get; set; } = true;
        public object? ToolTip { get; set; }
    }

    public class RibbonButton : RibbonItem
    {
        public object? Orientation { get; set; }   // a WPF Orientation in Revit; typed object so nothing WPF loads here
    }

    public class RibbonSeparator : RibbonItem { }

    public class RibbonToolTip
    {
        public string Title { get; set; } = "";
        public object? Content { get; set; }
        public object? ExpandedContent { get; set; }
    }

    public class RibbonPanelSource
    {
        public string Id { get; set; } = "";
        public string Title { get; set; } = "";
        public List<RibbonItem> Items { get; } = new();
    }

    public class RibbonPanel
    {
        public RibbonPanelSource Source { get; set; } = new();
    }

    public class RibbonTab
    {
        public string Id { get; set; } = "";
        public string Title { get; set; } = "";
        public List<RibbonPanel> Panels { get; } = new();
    }

    public class RibbonControl
    {
        public List<RibbonTab> Tabs { get; } = new();
        public RibbonTab? FindTab(string id) => Tabs.FirstOrDefault(t => t.Id == id);
    }

    public static class ComponentManager
    {
        public static RibbonControl Ribbon { get; internal set; } = new();
    }
}
