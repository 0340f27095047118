// Stands in for Revit's Autodesk.Revit.DB.Document, Transaction and FilteredElementCollector with its filters: a
// document holds the elements read from a model file; changes made inside a transaction are reported by
// DocumentChanged when it commits and undone when it rolls back.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Holds a document's elements in a dictionary sorted by raw id. Delete and Modifying, and Add
    /// inside a transaction, record each element's prior state and its id in the open Transaction
    /// as added, modified or deleted. Commit drops ids that cancel out, such as added then deleted.
    /// It raises DocumentChanged only when something is left. RollBack puts back the recorded
    /// copies and invalidates new elements. A FilteredElementCollector takes a snapshot list when
    /// it is built and narrows it in place with each filter call.
    /// </summary>
    public enum MassDisplayTemporaryOverrideType { ShowMassByViewSettings, ShowMassFormAndFloors, ShowMassSurfaceTypes, ShowMassZonesAndShades }

    public partial class Document
    {
        private static int _lastDocumentId;
        private readonly SortedDictionary<long, Element> _elements = new();
        private readonly Dictionary<BuiltInCategory, Category> _categories = new();
        internal Guid EpisodeId;   // the first part of every UniqueId
        internal readonly int DocumentId = ++_lastDocumentId;
        internal Transaction? OpenTransaction;
        internal ElementId? ActiveViewId;
        internal bool Closed;

        internal Document(Application application) => Application = application;

        public Application Application { get; }
        public string Title { get; internal set; } = "";
        public string PathName { get; internal set; } = "";
        /// <summary>
        /// Fixed at false in this stub; in Revit, IsLinked is true for a document loaded as a link
        /// in another model.
        /// </summary>
        public bool IsLinked => false;
        public bool IsValidObject => !Closed;
        public MassDisplayTemporaryOverrideType MassDisplayTemporaryOverride { get; set; }
        public View? ActiveView => ActiveViewId == null ? null : GetElement(ActiveViewId) as View;
        public ProjectLocation ActiveProjectLocation => Elements.OfType<ProjectLocation>().First();

        internal IEnumerable<Element> Elements => _elements.Values;

        public Element? GetElement(ElementId id) => id != null && _elements.TryGetValue(id.Raw, out var e) ? e : null;
        public Element? GetElement(string uniqueId) => Elements.FirstOrDefault(e => e.UniqueId == uniqueId);

        public ICollection<ElementId> Delete(ElementId elementId)
        {
            var element = GetElement(elementId) ?? throw new ArgumentException("The element does not exist in the document.", nameof(elementId));
            var deleted = new List<ElementId> { elementId };
            // Only elements whose HostId is this id go with it, one level deep; Revit also deletes
            // further dependents of the removed elements.
            deleted.AddRange(Elements.Where(e => e.HostId == elementId).Select(e => e.Id));
            foreach (var id in deleted)
            {
                Modifying(GetElement(id)!);
                OpenTransaction!.Deleted.Add(id);
                _elements[id.Raw].Valid = false;
                _elements.Remove(id.Raw);
            }

            return deleted;
        }

        internal Category GetCategory(BuiltInCategory category) =>
            _categories.TryGetValue(category, out var c) ? c : _categories[category] = new Category(category, new Color(0, 0, 0));

        internal ElementId NextId() => new(Math.Max(_elements.Keys.DefaultIfEmpty(0).Max() + 1, 100000));

        // Adds a new element; inside a transaction it is recorded as added.
        internal Element Add(Element element)
        {
            if (OpenTransaction != null)
            {
                OpenTransaction.Remember(element, false);
                OpenTransaction.Added.Add(element.Id);
            }

            element.Document = this;
            _elements[element.Id.Raw] = element;
            return element;
        }

        internal void Put(Element element) => _elements[element.Id.Raw] = element;
        internal void Remove(ElementId id) => _elements.Remove(id.Raw);

        // Called before an element changes: changes are only allowed inside a transaction.
        internal void Modifying(Element element)
        {
            if (!element.IsValidObject)
                throw new InvalidOperationException("The element is no longer valid.");
            if (OpenTransaction == null)
                throw new InvalidOperationException("Attempt to modify the model outside of transaction.");
            OpenTransaction.Remember(element, true);
            OpenTransaction.Modified.Add(element.Id);
        }

        internal void RaiseChanged(string transactionName, IEnumerable<ElementId> added, IEnumerable<ElementId> modified, IEnumerable<ElementId> deleted) =>
            Application.Controlled.RaiseChanged(new DocumentChangedEventArgs(this, new[] { transactionName }, added.ToList(), modified.ToList(), deleted.ToList(),
                UndoOperation.TransactionCommitted));
    }

    public enum TransactionStatus { Uninitialized, Started, RolledBack, Committed, Pending, Error, Proceed }

    public class Transaction : IDisposable
    {
        private readonly Document _document;
        private readonly string _name;
        private TransactionStatus _status = TransactionStatus.Uninitialized;
        private readonly Dictionary<long, (Element Element, Element? Copy)> _originals = new();
        internal readonly List<ElementId> Added = new(), Modified = new(), Deleted = new();

        public Transaction(Document document, string name) { _document = document; _name = name; }

        public TransactionStatus Start()
        {
            if (_document.OpenTransaction != null)
                throw new InvalidOperationException("Starting a new transaction is not permitted: another transaction is open.");
            if (_status != TransactionStatus.Uninitialized)
                throw new InvalidOperationException("The transaction has already been started.");
            _document.OpenTransaction = this;
            return _status = TransactionStatus.Started;
        }

        // Keeps an element's state from before its first change in this transaction (none for a new element).
        internal void Remember(Element element, bool existed)
        {
            if (!_originals.ContainsKey(element.Id.Raw))
                _originals[element.Id.Raw] = (element, existed ? element.Clone() : null);
        }

        public TransactionStatus Commit()
        {
            if (_status != TransactionStatus.Started)
                throw new InvalidOperationException("The transaction has not been started.");
            _document.OpenTransaction = null;
            _status = TransactionStatus.Committed;
            var added = Added.Distinct().Where(id => !Deleted.Contains(id)).ToList();
            var modified = Modified.Distinct().Where(id => !Added.Contains(id) && !Deleted.Contains(id)).ToList();
            var deleted = Deleted.Distinct().Where(id => !Added.Contains(id)).ToList();
            if (added.Count + modified.Count + deleted.Count > 0)
                _document.RaiseChanged(_name, added, modified, deleted);
            return _status;
        }

        // Puts back every changed or deleted element as it was before the transaction; new elements go away.
        public TransactionStatus RollBack()
        {
            if (_status != TransactionStatus.Started)
                throw new InvalidOperationException("The transaction has not been started.");
            foreach (var (element, copy) in _originals.Values)
            {
                _document.Remove(element.Id);
                element.Valid = copy != null;
                if (copy != null)
                    _document.Put(element.RestoreFrom(copy));
            }

            _document.OpenTransaction = null;
            return _status = TransactionStatus.RolledBack;
        }

        public void Dispose()
        {
            if (_status == TransactionStatus.Started)
                RollBack();
        }
    }

    public abstract class ElementFilter
    {
        internal abstract bool Passes(Element element);
    }

    public class BoundingBoxIntersectsFilter : ElementFilter
    {
        private readonly Outline _outline;
        public BoundingBoxIntersectsFilter(Outline outline) => _outline = outline;
        internal override bool Passes(Element element) => element.get_BoundingBox(null) is { } box && new Outline(box.Min, box.Max).Intersects(_outline);
    }

    public class LogicalOrFilter : ElementFilter
    {
        private readonly List<ElementFilter> _filters;
        public LogicalOrFilter(IList<ElementFilter> filters) => _filters = filters.ToList();
        internal override bool Passes(Element element) => _filters.Any(f => f.Passes(element));
    }

    public class VisibleInViewFilter : ElementFilter
    {
        private readonly Document _document;
        private readonly ElementId _viewId;
        public VisibleInViewFilter(Document document, ElementId viewId) { _document = document; _viewId = viewId; }
        internal override bool Passes(Element element) => _document.GetElement(_viewId) is View view && IsVisible(view, element);

        // Drawn in the view: elements with geometry (or a light) that the view does not hide; masses only while the
        // document's mass display override shows them.
        internal static bool IsVisible(View view, Element element) =>
            element is not ElementType && (element.HasGeometry || element is FamilyInstance { LightAsset: not null })
            && !view.Hidden.Contains(element.Id) && !view.Hidden.Contains(element.HostId)
            && (element.CategoryId != BuiltInCategory.OST_Mass
                || element.Document.MassDisplayTemporaryOverride != MassDisplayTemporaryOverrideType.ShowMassByViewSettings);
    }

    /// <summary>
    /// Iterating or calling ToElementIds works here with no filter applied; Revit's collector
    /// throws InvalidOperationException in that case.
    /// </summary>
    public class FilteredElementCollector : IEnumerable<Element>
    {
        private IEnumerable<Element> _elements;

        public FilteredElementCollector(Document document) => _elements = document.Elements.ToList();

        public FilteredElementCollector(Document document, ElementId viewId)
        {
            var view = document.GetElement(viewId) as View ?? throw new ArgumentException("The id is not a view.", nameof(viewId));
            _elements = document.Elements.Where(e => VisibleInViewFilter.IsVisible(view, e)).ToList();
        }

        public FilteredElementCollector(Document document, ICollection<ElementId> elementIds) =>
            _elements = elementIds.Select(document.GetElement).Where(e => e != null).OrderBy(e => e!.Id.Raw).ToList()!;

        private FilteredElementCollector Where(Func<Element, bool> predicate)
        {
            _elements = _elements.Where(predicate).ToList();
            return this;
        }

        public FilteredElementCollector OfClass(Type type) => Where(type.IsInstanceOfType);
        public FilteredElementCollector WherePasses(ElementFilter filter) => Where(filter.Passes);
        public FilteredElementCollector WhereElementIsNotElementType() => Where(e => e is not ElementType);
        public ICollection<ElementId> ToElementIds() => _elements.Select(e => e.Id).ToList();
        public IEnumerator<Element> GetEnumerator() => _elements.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
