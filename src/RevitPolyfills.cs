/*
 * Bridges the differences between Revit API versions: element ids as long values, the enabled
 * state of ribbon items, and the theme-changed event, which only newer versions raise.
 */
using System;
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;

namespace ElraLor.LiveSync.Revit
{
    public static class RevitPolyfills
    {
        private static readonly EventInfo? ThemeChanged = typeof(UIControlledApplication).GetEvent("ThemeChanged");

        public static long Value(this ElementId id) => id.IntegerValue;

        public static void SetEnabled(this RibbonItem item, bool enabled) => item.Enabled = enabled;

        public static void add_ThemeChanged(UIControlledApplication app, EventHandler<RevitAPIEventArgs> handler) =>
            ThemeChanged?.AddEventHandler(app, Delegate.CreateDelegate(ThemeChanged.EventHandlerType, handler.Target, handler.Method));

        public static void remove_ThemeChanged(UIControlledApplication app, EventHandler<RevitAPIEventArgs> handler) =>
            ThemeChanged?.RemoveEventHandler(app, Delegate.CreateDelegate(ThemeChanged.EventHandlerType, handler.Target, handler.Method));
    }
}
