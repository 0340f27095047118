// Stands in for Revit's Autodesk.Revit.ApplicationServices: the session (Application, with the open documents and
// their assets) and ControlledApplication, which carries the application and document events.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.DB.Visual;

namespace Autodesk.Revit.ApplicationServices
{
    public class Application
    {
        internal readonly ControlledApplication Controlled;
        internal readonly List<Document> OpenDocuments = new();

        internal Application(ControlledApplication controlled) => Controlled = controlled;

        // The appearance assets of the open documents' materials.
        public IList<Asset> GetAssets(AssetType assetType) => assetType != AssetType.Appearance
            ? new List<Asset>()
            : OpenDocuments.SelectMany(d => new FilteredElementCollector(d).OfClass(typeof(AppearanceAssetElement)))
                .Select(e => ((AppearanceAssetElement)e).GetRenderingAsset()).ToList();
    }

    public class ControlledApplication
    {
        public string VersionNumber => "2024";
        public string VersionName => "Autodesk Revit " + VersionNumber;

        public string CurrentUsersAddinsDataFolderPath =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Autodesk", "Revit", "Addins", VersionNumber);

        internal object Sender = null!;   // the Application, as in Revit
        private void Raise<T>(EventHandler<T>? handlers, T args) where T : EventArgs => handlers?.Invoke(Sender, args);

        public event EventHandler<ApplicationInitializedEventArgs>? ApplicationInitialized;
        public event EventHandler<DocumentCreatingEventArgs>? DocumentCreating;
        public event EventHandler<DocumentCreatedEventArgs>? DocumentCreated;
        public event EventHandler<DocumentOpeningEventArgs>? DocumentOpening;
        public event EventHandler<DocumentOpenedEventArgs>? DocumentOpened;
        public event EventHandler<DocumentSavingEventArgs>? DocumentSaving;
        public event EventHandler<DocumentSavedEventArgs>? DocumentSaved;
        public event EventHandler<DocumentSavingAsEventArgs>? DocumentSavingAs;
        public event EventHandler<DocumentSavedAsEventArgs>? DocumentSavedAs;
        public event EventHandler<DocumentClosingEventArgs>? DocumentClosing;
        public event EventHandler<DocumentClosedEventArgs>? DocumentClosed;
        public event EventHandler<DocumentSynchronizingWithCentralEventArgs>? DocumentSynchronizingWithCentral;
        public event EventHandler<DocumentSynchronizedWithCentralEventArgs>? DocumentSynchronizedWithCentral;
        public event EventHandler<DocumentReloadingLatestEventArgs>? DocumentReloadingLatest;
        public event EventHandler<DocumentReloadedLatestEventArgs>? DocumentReloadedLatest;
        public event EventHandler<DocumentChangedEventArgs>? DocumentChanged;

        internal void RaiseOpening(string path) => Raise(DocumentOpening, new DocumentOpeningEventArgs { PathName = path });
        internal void RaiseOpened(Document d) => Raise(DocumentOpened, new DocumentOpenedEventArgs { Document = d });
        internal void RaiseSavingAs(Document d, string path) => Raise(DocumentSavingAs, new DocumentSavingAsEventArgs { Document = d, PathName = path });
        internal void RaiseSavedAs(Document d, string original) => Raise(DocumentSavedAs, new DocumentSavedAsEventArgs { Document = d, OriginalPath = original });
        internal void RaiseClosing(Document d) => Raise(DocumentClosing, new DocumentClosingEventArgs { Document = d, DocumentId = d.DocumentId });
        internal void RaiseReloadedLatest(Document d) => Raise(DocumentReloadedLatest, new DocumentReloadedLatestEventArgs { Document = d });
        internal void RaiseClosed(int id) => Raise(DocumentClosed, new DocumentClosedEventArgs { DocumentId = id });
        internal void RaiseChanged(DocumentChangedEventArgs args) => Raise(DocumentChanged, args);
    }
}
