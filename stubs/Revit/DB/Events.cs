// Stands in for Revit's Autodesk.Revit.DB.Events: the event argument classes of the application and document events.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.Events
{
    /// <summary>
    /// Argument classes for the application and document events, following Revit's pre, post and
    /// single hierarchy. Post events start as Succeeded. DocumentChangedEventArgs hands out fresh
    /// copies of its transaction names and id lists.
    /// </summary>
    public enum RevitAPIEventStatus { Failed = -1, Succeeded = 0, Cancelled = 1 }

    public enum UndoOperation
    {
        TransactionCommitted, TransactionUndone, TransactionRedone, TransactionGroupRolledBack, TransactionRolledBack,
    }

    public class RevitAPIEventArgs : EventArgs { }

    public class RevitAPISingleEventArgs : RevitAPIEventArgs { }

    public class RevitAPIPreEventArgs : RevitAPIEventArgs { }

    public class RevitAPIPostEventArgs : RevitAPIEventArgs
    {
        public RevitAPIEventStatus Status { get; internal set; } = RevitAPIEventStatus.Succeeded;
    }

    public class RevitAPIPreDocEventArgs : RevitAPIPreEventArgs
    {
        public Document Document { get; internal set; }
    }

    public class RevitAPIPostDocEventArgs : RevitAPIPostEventArgs
    {
        public Document Document { get; internal set; }
    }

    public enum DocumentType { Project, Template, Family, BuildingComponent, IFC, Other }

    public class ApplicationInitializedEventArgs : RevitAPISingleEventArgs { }

    public class DocumentCreatingEventArgs : RevitAPIPreEventArgs
    {
        public DocumentType DocumentType { get; internal set; }
        public string Template { get; internal set; } = "";
    }

    public class DocumentCreatedEventArgs : RevitAPIPostDocEventArgs { }

    public class DocumentOpeningEventArgs : RevitAPIPreEventArgs
    {
        public DocumentType DocumentType { get; internal set; }
        public string PathName { get; internal set; } = "";
    }

    public class DocumentOpenedEventArgs : RevitAPIPostDocEventArgs { }
    public class DocumentSavingEventArgs : RevitAPIPreDocEventArgs { }
    public class DocumentSavedEventArgs : RevitAPIPostDocEventArgs { }

    public class DocumentSavingAsEventArgs : RevitAPIPreDocEventArgs
    {
        public string PathName { get; internal set; } = "";
    }

    public class DocumentSavedAsEventArgs : RevitAPIPostDocEventArgs
    {
        public string OriginalPath { get; internal set; } = "";
    }

    public class DocumentClosingEventArgs : RevitAPIPreDocEventArgs
    {
        public int DocumentId { get; internal set; }
    }

    public class DocumentClosedEventArgs : RevitAPIPostEventArgs
    {
        public int DocumentId { get; internal set; }
    }

    public class DocumentSynchronizingWithCentralEventArgs : RevitAPIPreDocEventArgs { }
    public class DocumentSynchronizedWithCentralEventArgs : RevitAPIPostDocEventArgs { }
    public class DocumentReloadingLatestEventArgs : RevitAPIPreDocEventArgs { }
    public class DocumentReloadedLatestEventArgs : RevitAPIPostDocEventArgs { }

    /// <summary>
    /// Unlike Revit's class, this one has no IsChangeTriggered method for asking whether a given
    /// element changed in a given way.
    /// </summary>
    public class DocumentChangedEventArgs : RevitAPISingleEventArgs
    {
        private readonly Document _document;
        private readonly IList<string> _names;
        private readonly List<ElementId> _added, _modified, _deleted;

        internal DocumentChangedEventArgs(Document document, IList<string> names, List<ElementId> added, List<ElementId> modified,
            List<ElementId> deleted, UndoOperation operation)
        {
            _document = document; _names = names; _added = added; _modified = modified; _deleted = deleted; Operation = operation;
        }

        public UndoOperation Operation { get; }
        public Document GetDocument() => _document;
        public IList<string> GetTransactionNames() => _names.ToList();
        public ICollection<ElementId> GetAddedElementIds() => _added.ToList();
        public ICollection<ElementId> GetModifiedElementIds() => _modified.ToList();
        public ICollection<ElementId> GetDeletedElementIds() => _deleted.ToList();
    }
}
