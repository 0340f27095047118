// Not part of Revit's API: the host side of the stand-in, which does what Revit itself does around an add-in (opens
// model files, runs external events, raises idling, switches views, applies edits, reloads latest, saves as, closes).
// Events can only be raised from inside the stand-in, so the example program and the tests drive Revit's part through
// this class.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace Autodesk.Revit
{
    public class RevitHost
    {
        public RevitHost()
        {
            var controlled = new ControlledApplication();
            Application = new Application(controlled);
            controlled.Sender = Application;
            UIApplication = new UIApplication(Application);
            UIControlledApplication = new UIControlledApplication(UIApplication);
            UIApplication.Controlled = UIControlledApplication;
            Autodesk.Windows.ComponentManager.Ribbon = new();   // a new session starts with an empty ribbon
            ExternalEvent.Reset();   // and no external events of an earlier one
        }

        public UIControlledApplication UIControlledApplication { get; }
        public UIApplication UIApplication { get; }
        public Application Application { get; }

        private ControlledApplication Controlled => Application.Controlled;
        private UIDocument ActiveUIDocument => UIApplication.ActiveUIDocument ?? throw new InvalidOperationException("No document is open.");

        public void AddApplication(IExternalApplication app) => UIApplication.LoadedApplications.Append(app);

        public ExternalCommandData CreateCommandData() => new(UIApplication);

        public int RunExternalEvents() => ExternalEvent.RunPending(UIApplication);

        public void RaiseIdling() => UIControlledApplication.RaiseIdling();

        // Loads the model file (MODEL.md) and makes it the active document.
        public Document OpenDocument(string modelFile)
        {
            var path = Path.GetFullPath(modelFile);
            Controlled.RaiseOpening(path);
            var doc = new Document(Application) { Title = Path.GetFileNameWithoutExtension(path), PathName = path };
            // unique ids stay the same each time the same file is opened, as they do for a Revit file
            using (var md5 = MD5.Create())
                doc.EpisodeId = new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(path)));
            foreach (var element in ModelReader.Read(path, doc, true))
                doc.Put(element);
            doc.ActiveViewId ??= doc.Elements.OfType<View>().FirstOrDefault(v => !v.IsTemplate)?.Id;
            Application.OpenDocuments.Add(doc);
            UIApplication.Active = new UIDocument(UIApplication, doc);
            if (doc.ActiveViewId != null)
                UIApplication.Active.OpenViews.Add(doc.ActiveViewId);
            Controlled.RaiseOpened(doc);
            return doc;
        }

        public void ActivateView(string viewName)
        {
            var ui = ActiveUIDocument;
            ui.ActiveView = ui.Document.Elements.OfType<View>().FirstOrDefault(v => v.Name == viewName)
                ?? throw new ArgumentException($"The document has no view named '{viewName}'.", nameof(viewName));
        }

        // Replaces the elements of the active document with those of the model file, matched by id, as one committed
        // transaction. Elements made at run time (no model text) stay.
        public void Edit(string modelFile)
        {
            var doc = ActiveUIDocument.Document;
            var (added, modified, deleted) = Replace(doc, modelFile);
            if (added.Count + modified.Count + deleted.Count > 0)
                doc.RaiseChanged("Edit", added, modified, deleted);
        }

        // Reload Latest: brings in the model file's elements as changes made elsewhere (matched by id as Edit does) and
        // raises DocumentReloadedLatest, no DocumentChanged.
        public void ReloadLatest(string modelFile)
        {
            var doc = ActiveUIDocument.Document;
            Replace(doc, modelFile);
            Controlled.RaiseReloadedLatest(doc);
        }

        private static (List<ElementId> Added, List<ElementId> Modified, List<ElementId> Deleted) Replace(Document doc, string modelFile)
        {
            var fresh = ModelReader.Read(modelFile, doc, false).ToDictionary(e => e.Id);
            var current = doc.Elements.Where(e => e.Source != null).ToList();
            var deleted = current.Where(e => !fresh.ContainsKey(e.Id)).ToList();
            var modified = current.Where(e => fresh.TryGetValue(e.Id, out var f) && f.Source != e.Source).ToList();
            var added = fresh.Values.Where(f => doc.GetElement(f.Id) == null).ToList();
            foreach (var element in deleted.Concat(modified))
            {
                element.Valid = false;
                doc.Remove(element.Id);
            }

            foreach (var element in modified.Select(e => fresh[e.Id]).Concat(added))
                doc.Put(element);
            return (added.Select(e => e.Id).ToList(), modified.Select(e => e.Id).ToList(), deleted.Select(e => e.Id).ToList());
        }

        public void SaveAs(string path)
        {
            var doc = ActiveUIDocument.Document;
            var full = Path.GetFullPath(path);
            var original = doc.PathName;
            Controlled.RaiseSavingAs(doc, full);
            doc.PathName = full;
            doc.Title = Path.GetFileNameWithoutExtension(full);
            Controlled.RaiseSavedAs(doc, original);
        }

        public void CloseDocument()
        {
            var doc = ActiveUIDocument.Document;
            Controlled.RaiseClosing(doc);
            doc.Closed = true;
            Application.OpenDocuments.Remove(doc);
            UIApplication.Active = null;
            Controlled.RaiseClosed(doc.DocumentId);
        }
    }
}
