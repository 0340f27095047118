// Stands in for Revit's Autodesk.Revit.UI (applications, documents and views of the UI, external commands and
// events, themes), Autodesk.Revit.UI.Events and Autodesk.Revit.Attributes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI.Events;

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode { Automatic, Manual, ReadOnly }
    public enum RegenerationOption { Automatic, Manual }
    public enum JournalingMode { UsingCommandData, NoCommandData }

    [AttributeUsage(AttributeTargets.Class)]
    public class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode) => Mode = mode;
        public TransactionMode Mode { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class RegenerationAttribute : Attribute
    {
        public RegenerationAttribute(RegenerationOption option) => Option = option;
        public RegenerationOption Option { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class JournalingAttribute : Attribute
    {
        public JournalingAttribute(JournalingMode mode) => Mode = mode;
        public JournalingMode Mode { get; }
    }
}

namespace Autodesk.Revit.UI.Events
{
    public class IdlingEventArgs : RevitAPISingleEventArgs { }

    public class ViewActivatingEventArgs : RevitAPIPreDocEventArgs
    {
        public View? CurrentActiveView { get; internal set; }
        public View NewActiveView { get; internal set; }
    }

    public class ViewActivatedEventArgs : RevitAPIPostDocEventArgs
    {
        public View? PreviousActiveView { get; internal set; }
        public View CurrentActiveView { get; internal set; }
    }

    public class ApplicationClosingEventArgs : RevitAPIPreEventArgs { }

    public class ThemeChangedEventArgs : RevitAPISingleEventArgs { }
}

namespace Autodesk.Revit.UI
{
    public enum Result { Failed = -1, Succeeded = 0, Cancelled = 1 }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public interface IExternalCommandAvailability
    {
        bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories);
    }

    public interface IExternalEventHandler
    {
        void Execute(UIApplication app);
        string GetName();
    }

    public class ExternalApplicationArray : APIObjectList<IExternalApplication> { }

    public class AddInId
    {
        private readonly Guid _guid;
        public AddInId(Guid guid) => _guid = guid;
        public Guid GetGUID() => _guid;
    }

    public class ExternalCommandData
    {
        internal ExternalCommandData(UIApplication application) => Application = application;
        public UIApplication Application { get; }
    }

    public enum ExternalEventRequest { Accepted, Pending, Denied, TimedOut }

    // Raise queues the handler; the host runs the queue when Revit would (RevitHost.RunExternalEvents).
    public class ExternalEvent : IDisposable
    {
        private static readonly List<ExternalEvent> Queue = new();
        private readonly IExternalEventHandler _handler;
        private bool _disposed;

        private ExternalEvent(IExternalEventHandler handler) => _handler = handler;

        public static ExternalEvent Create(IExternalEventHandler handler) => new(handler ?? throw new ArgumentNullException(nameof(handler)));

        public ExternalEventRequest Raise()
        {
            lock (Queue)
            {
                if (_disposed)
                    return ExternalEventRequest.Denied;
                if (Queue.Contains(this))
                    return ExternalEventRequest.Pending;
                Queue.Add(this);
                return ExternalEventRequest.Accepted;
            }
        }

        public void Dispose()
        {
            lock (Queue)
            {
                _disposed = true;
                Queue.Remove(this);
            }
        }

        // Runs the events raised so far (those raised meanwhile wait for the next call); tells how many ran. Each leaves
        // the queue just before it runs, so those after a handler that throws wait for the next call.
        internal static int RunPending(UIApplication app)
        {
            List<ExternalEvent> pending;
            lock (Queue)
                pending = Queue.ToList();

            var ran = 0;
            foreach (var e in pending)
            {
                lock (Queue)
                    if (!Queue.Remove(e))
                        continue;   // disposed meanwhile
                ran++;
                var assembly = e._handler.GetType().Assembly;
                app.Controlled.ActiveAddInId = assembly.GetCustomAttribute<GuidAttribute>() is { } g ? new AddInId(new Guid(g.Value)) : null;
                try
                {
                    e._handler.Execute(app);
                }
                finally
                {
                    app.Controlled.ActiveAddInId = null;
                }
            }

            return ran;
        }

        // A new session starts with no events waiting.
        internal static void Reset()
        {
            lock (Queue)
                Queue.Clear();
        }
    }

    public class UIControlledApplication
    {
        internal readonly UIApplication UIApplication;
        internal readonly Dictionary<string, List<RibbonPanel>> Tabs = new();

        internal UIControlledApplication(UIApplication uiApplication) => UIApplication = uiApplication;

        public ControlledApplication ControlledApplication => UIApplication.Application.Controlled;
        public AddInId? ActiveAddInId { get; internal set; }
        public IntPtr MainWindowHandle => IntPtr.Zero;   // no Revit window exists here

        public event EventHandler<ViewActivatingEventArgs>? ViewActivating;
        public event EventHandler<ViewActivatedEventArgs>? ViewActivated;
        public event EventHandler<IdlingEventArgs>? Idling;
        /// <summary>
        /// No method of this class raises ApplicationClosing or ThemeChanged, while Revit raises
        /// the first when it is about to close and the second when the user switches the UI theme.
        /// </summary>
        public event EventHandler<ApplicationClosingEventArgs>? ApplicationClosing;
        public event EventHandler<ThemeChangedEventArgs>? ThemeChanged;

        internal void RaiseViewActivating(ViewActivatingEventArgs args) => ViewActivating?.Invoke(UIApplication, args);
        internal void RaiseViewActivated(ViewActivatedEventArgs args) => ViewActivated?.Invoke(UIApplication, args);
        internal void RaiseIdling() => Idling?.Invoke(UIApplication, new IdlingEventArgs());

        public void CreateRibbonTab(string tabName)
        {
            if (Tabs.ContainsKey(tabName))
                throw new ArgumentException($"The tab {tabName} already exists.", nameof(tabName));
            Tabs[tabName] = new List<RibbonPanel>();
            Autodesk.Windows.ComponentManager.Ribbon.Tabs.Add(new Autodesk.Windows.RibbonTab { Id = tabName, Title = tabName });
        }

        public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
        {
            if (!Tabs.TryGetValue(tabName, out var panels))
                throw new ArgumentException($"There is no tab {tabName}.", nameof(tabName));
            if (panels.Any(p => p.Name == panelName))
                throw new ArgumentException($"The panel {panelName} already exists.", nameof(panelName));
            var source = new Autodesk.Windows.RibbonPanel { Source = new Autodesk.Windows.RibbonPanelSource { Id = panelName, Title = panelName } };
            Autodesk.Windows.ComponentManager.Ribbon.FindTab(tabName)!.Panels.Add(source);
            var panel = new RibbonPanel(panelName, source);
            panels.Add(panel);
            return panel;
        }
    }

    public class UIApplication
    {
        internal UIApplication(Application application) => Application = application;
        internal UIControlledApplication Controlled = null!;
        internal UIDocument? Active;

        public Application Application { get; }
        public UIDocument? ActiveUIDocument => Active;
        public ExternalApplicationArray LoadedApplications { get; } = new();
    }

    public class UIDocument
    {
        private readonly UIApplication _app;
        internal readonly List<ElementId> OpenViews = new();

        internal UIDocument(UIApplication app, Document document) { _app = app; Document = document; }

        public Document Document { get; }
        public bool IsValidObject => Document.IsValidObject;
        public IList<UIView> GetOpenUIViews() => OpenViews.Select(id => Document.GetElement(id)).OfType<View>().Select(v => new UIView(v)).ToList();

        // Activating a view raises ViewActivating and ViewActivated, as switching views in Revit does.
        public View? ActiveView
        {
            get => Document.ActiveView;
            set
            {
                if (value == null || value.Document != Document)
                    throw new ArgumentException("The view does not belong to this document.", nameof(value));
                var previous = Document.ActiveView;
                _app.Controlled.RaiseViewActivating(new ViewActivatingEventArgs { Document = Document, CurrentActiveView = previous, NewActiveView = value });
                Document.ActiveViewId = value.Id;
                if (!OpenViews.Contains(value.Id))
                    OpenViews.Add(value.Id);
                _app.Controlled.RaiseViewActivated(new ViewActivatedEventArgs { Document = Document, PreviousActiveView = previous, CurrentActiveView = value });
            }
        }
    }

    public class UIView
    {
        private readonly View _view;
        internal UIView(View view) => _view = view;
        public ElementId ViewId => _view.Id;

        // Lower left and upper right corner of the visible rectangle, in model coordinates.
        public IList<XYZ> GetZoomCorners()
        {
            // Views other than 3D views give two zero points in this stub, whereas Revit gives the
            // visible corners of any open view, such as a plan or a section.
            if (_view is not View3D view)
                return new List<XYZ> { XYZ.Zero, XYZ.Zero };
            var o = view.GetOrientation();
            var right = o.ForwardDirection.CrossProduct(o.UpDirection);
            var (width, height) = view.Extent;
            var center = view.IsPerspective ? o.EyePosition + o.ForwardDirection * View3D.TargetDistance : o.EyePosition;
            var half = right * (width / 2) + o.UpDirection * (height / 2);
            return new List<XYZ> { center - half, center + half };
        }
    }

    public enum UITheme { Light, Dark }

    public static class UIThemeManager
    {
        /// <summary>
        /// Always Light in this stub; Revit reports the theme the user has picked, which can be
        /// Dark.
        /// </summary>
        public static UITheme CurrentTheme => UITheme.Light;
    }
}
