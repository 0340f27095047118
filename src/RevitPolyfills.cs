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
        private static readonly EventInfo? ThemeChangedEvent = typeof(UIControlledApplication).GetEvent("ThemeChanged");

        public static long Value(this ElementId id) => id.IntegerValue;

        public static void SetEnabled(this RibbonItem item, bool enabled) => item.Enabled = enabled;

        public static void AddThemeChangedHandler(UIControlledApplication app, EventHandler<RevitAPIEventArgs> handler) =>
            ThemeChangedEvent?.AddEventHandler(app, Delegate.CreateDelegate(ThemeChangedEvent.EventHandlerType, handler.Target, handler.Method));

        public static void RemoveThemeChangedHandler(UIControlledApplication app, EventHandler<RevitAPIEventArgs> handler) =>
            ThemeChangedEvent?.RemoveEventHandler(app, Delegate.CreateDelegate(ThemeChangedEvent.EventHandlerType, handler.Target, handler.Method));
    }
}
