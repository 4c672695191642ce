// Stand-in for the Revit API (RevitAPI.dll), database part: a document holds its elements by id in memory;
// transactions start, commit and roll back what they added; collectors filter by class, category and
// type-ness; parameters keep the values set. Revit can't be had here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.ApplicationServices;

namespace Autodesk.Revit.DB
{
    public class ElementId : IEquatable<ElementId>, IComparable<ElementId>
    {
        public static ElementId InvalidElementId => new ElementId(-1);

        public ElementId(int id) { IntegerValue = id; }
        public ElementId(BuiltInCategory category) { IntegerValue = (int)category; }
        public ElementId(BuiltInParameter parameter) { IntegerValue = (int)parameter; }

        public int IntegerValue { get; }

        public bool Equals(ElementId other) => !(other is null) && other.IntegerValue == IntegerValue;
        public override bool Equals(object obj) => Equals(obj as ElementId);
        public override int GetHashCode() => IntegerValue;
        public int CompareTo(ElementId other) => IntegerValue.CompareTo(other.IntegerValue);
        public override string ToString() => IntegerValue.ToString();
        public static bool operator ==(ElementId a, ElementId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(ElementId a, ElementId b) => !(a == b);
    }

    public class Document
    {
        private readonly Dictionary<int, Element> _elements = new Dictionary<int, Element>();
        private int _nextId = 1;

        internal Document(Application application, string pathName, bool isFamilyDocument)
        {
            Application = application;
            PathName = pathName ?? "";
            IsFamilyDocument = isFamilyDocument;
            Create = new Creation.Document(this);
            FamilyCreate = new Creation.FamilyItemFactory(this);
            Settings = new Settings(this);
        }

        public Application Application { get; }
        public Creation.Document Create { get; }
        public Creation.FamilyItemFactory FamilyCreate { get; }
        public Settings Settings { get; }
        public string PathName { get; private set; }
        public string Title => PathName == "" ? "Project1" : FileName(PathName);
        public bool IsFamilyDocument { get; }
        public bool IsValidObject { get; private set; } = true;
        public bool IsModifiable => OpenTransaction != null;
        /// <summary>
        /// Both are fixed at false; Revit reports true while the document may not be changed and
        /// for a file opened read-only.
        /// </summary>
        public bool IsReadOnly => false;
        public bool IsReadOnlyFile => false;
        public View ActiveView { get; internal set; }

        /// <summary>The family a family document edits.</summary>
        public Family OwnerFamily { get; internal set; }

        internal Transaction OpenTransaction { get; set; }
        internal IEnumerable<Element> Elements => _elements.Values;

        /// <summary>Adds an element to the document and gives it its id and unique id.</summary>
        internal T AddElement<T>(T element) where T : Element
        {
            if (!IsModifiable)
                throw new Exceptions.ModificationOutsideTransactionException("Attempt to modify the model outside of transaction.");
            element.Document = this;
            element.Id = new ElementId(_nextId++);
            element.UniqueId = Guid.NewGuid().ToString() + "-" + element.Id.IntegerValue.ToString("x8");
            _elements[element.Id.IntegerValue] = element;
            OpenTransaction.Added.Add(element);
            if (element.TypeId != ElementId.InvalidElementId && !(element is ElementType))
                element.AddParameter("Type", StorageType.ElementId, BuiltInParameter.ELEM_TYPE_PARAM, element.TypeId);
            return element;
        }

        /// <summary>Elements a new document has before any transaction.</summary>
        internal T AddInitialElement<T>(T element) where T : Element
        {
            var t = new Transaction(this, "init");
            t.Start();
            AddElement(element);
            t.Commit();
            return element;
        }

        public Element GetElement(ElementId id) => id != null && _elements.TryGetValue(id.IntegerValue, out var e) ? e : null;
        public Element GetElement(string uniqueId) => _elements.Values.FirstOrDefault(e => e.UniqueId == uniqueId);

        /// <summary>Deletes the element and the elements that depend on it (hosted instances, a family's types and instances).</summary>
        public ICollection<ElementId> Delete(ElementId id)
        {
            if (!IsModifiable)
                throw new Exceptions.ModificationOutsideTransactionException("Attempt to modify the model outside of transaction.");
            var deleted = new List<ElementId>();
            var element = GetElement(id);
            if (element == null)
                throw new Exceptions.ArgumentException("The element does not exist in the document.");
            var pending = new Queue<Element>(new[] { element });
            while (pending.Count > 0)
            {
                var e = pending.Dequeue();
                if (!_elements.Remove(e.Id.IntegerValue)) continue;
                OpenTransaction.Removed.Add(e);
                deleted.Add(e.Id);
                foreach (var dependent in _elements.Values.Where(d => d.DependsOn(e)).ToList())
                    pending.Enqueue(dependent);
            }
            return deleted;
        }

        /// <summary>
        /// Does nothing: geometry here is built from stored data each time it is asked for, while
        /// Revit's Regenerate brings the model up to date after changes.
        /// </summary>
        public void Regenerate() { }

        public Units GetUnits() => Units;
        internal Units Units { get; set; } = new Units(UnitSystem.Imperial);

        /// <summary>Saving keeps the document under its path for this session: no file is written.</summary>
        public void SaveAs(string path)
        {
            PathName = path;
            if (OwnerFamily != null) OwnerFamily.Name = FileName(path);
            Application.SavedFamilies[path] = this;
        }

        /// <summary>
        /// OverwriteExistingFile is ignored, as no file is written; Revit throws when the file
        /// exists and the option is not set.
        /// </summary>
        public void SaveAs(string path, SaveAsOptions options) => SaveAs(path);

        public bool Close(bool saveModified)
        {
            // saveModified is ignored and nothing is saved; Revit saves a modified document first
            // when it is true, and raises DocumentClosed after closing.
            Application.RaiseDocumentClosing(this);
            IsValidObject = false;
            Application.OpenDocuments.Remove(this);
            return true;
        }

        public bool LoadFamilySymbol(string filename, string name, out FamilySymbol symbol)
        {
            // Always returns true, also when the type is already in the document, where Revit
            // returns false; the file itself is not read.
            string familyName = FileName(filename);
            var family = Family.LoadInto(this, Application.FamilyDocumentFor(filename, name), familyName, FindFamily(familyName));
            symbol = family.GetFamilySymbolIds().Select(GetElement).OfType<FamilySymbol>().First(s => s.Name == name);
            return true;
        }

        /// <summary>A file's name without folder or extension, for Windows paths as well.</summary>
        internal static string FileName(string path) => Path.GetFileNameWithoutExtension(path.Replace('\\', '/'));

        private Family FindFamily(string name) => Elements.OfType<Family>().FirstOrDefault(f => f.Name == name);

        /// <summary>Type names a family document holds (a family made from a file name has the names asked for).</summary>
        internal List<string> FamilyTypeNames { get; } = new List<string>();

        /// <summary>Loads this family document into another document, as a family named after this one.</summary>
        public Family LoadFamily(Document targetDocument, IFamilyLoadOptions options)
        {
            string name = OwnerFamily.Name;
            var existing = targetDocument.FindFamily(name);
            if (existing != null && (options == null || !options.OnFamilyFound(true, out bool overwrite) || !overwrite))
                return existing;
            // Revit loads into the target in a transaction of its own.
            var load = new Transaction(targetDocument, "Load Family");
            load.Start();
            var family = Family.LoadInto(targetDocument, this, name, existing);
            load.Commit();
            return family;
        }


        /// <summary>Imports a DXF file as an ImportInstance placed in the view, with its geometry by layer.</summary>
        public bool Import(string file, DWGImportOptions options, View pDBView, out ElementId elementId)
        {
            elementId = ImportInstance.Create(this, file, DxfReader.Read(this, file, options.FeetPerUnit), options).Id;
            return true;
        }

        /// <summary>Imports an OBJ file's faces as a mesh in an ImportInstance.</summary>
        public ElementId Import(string file, OBJImportOptions options, View view) =>
            ImportInstance.Create(this, file, ObjReader.Read(file, options.FeetPerUnit), options).Id;

        internal void ForgetElement(Element e) => _elements.Remove(e.Id.IntegerValue);
        internal void RestoreElement(Element e) => _elements[e.Id.IntegerValue] = e;

        public bool Equals(Document other) => ReferenceEquals(this, other);
        public override string ToString() => Title;
    }

    public class SaveAsOptions
    {
        public bool OverwriteExistingFile { get; set; }
    }

    public enum UnitSystem { Metric = 0, Imperial = 1 }

    public class Settings
    {
        internal Settings(Document doc) { Categories = new Categories(doc); }
        public Categories Categories { get; }
    }

    public enum TransactionStatus { Uninitialized = 0, Started = 1, RolledBack = 2, Committed = 3 }

    public class Transaction : IDisposable
    {
        private readonly Document _doc;
        private FailureHandlingOptions _options = new FailureHandlingOptions();
        internal readonly List<Element> Added = new List<Element>();
        internal readonly List<Element> Removed = new List<Element>();

        public Transaction(Document document) { _doc = document; }
        /// <summary>
        /// The name is dropped, and Start() works without one, while Revit keeps it for the undo
        /// list and refuses to start a transaction that has no name.
        /// </summary>
        public Transaction(Document document, string name) { _doc = document; }

        public TransactionStatus Status { get; private set; } = TransactionStatus.Uninitialized;
        public bool HasStarted() => Status == TransactionStatus.Started;
        public bool HasEnded() => Status == TransactionStatus.Committed || Status == TransactionStatus.RolledBack;

        public TransactionStatus Start(string name) => Start();

        public TransactionStatus Start()
        {
            if (_doc.OpenTransaction != null)
                throw new Exceptions.InvalidOperationException("Starting a new transaction is not permitted. It could be because another transaction already started and has not been completed yet.");
            _doc.OpenTransaction = this;
            Status = TransactionStatus.Started;
            return Status;
        }

        public FailureHandlingOptions GetFailureHandlingOptions() => _options;
        public void SetFailureHandlingOptions(FailureHandlingOptions options) => _options = options;

        /// <summary>Commits what the transaction did; FailuresProcessing is raised first, as Revit does at each commit.</summary>
        public TransactionStatus Commit()
        {
            if (Status != TransactionStatus.Started)
                throw new Exceptions.InvalidOperationException("The transaction has not been started yet.");
            _doc.Application.RaiseFailuresProcessing(_doc);
            _doc.OpenTransaction = null;
            Status = TransactionStatus.Committed;
            return Status;
        }

        /// <summary>Takes back the elements this transaction added and restores those it deleted.</summary>
        public TransactionStatus RollBack()
        {
            if (Status != TransactionStatus.Started)
                throw new Exceptions.InvalidOperationException("The transaction has not been started yet.");
            // Only added and removed elements are undone; parameter values, names and other
            // changes made in the transaction stay, whereas Revit's RollBack undoes every change.
            foreach (var e in Added) _doc.ForgetElement(e);
            foreach (var e in Removed) _doc.RestoreElement(e);
            _doc.OpenTransaction = null;
            Status = TransactionStatus.RolledBack;
            return Status;
        }

        public void Dispose()
        {
            if (Status == TransactionStatus.Started)
                RollBack();
        }
    }

    public class TransactionGroup : IDisposable
    {
        private readonly Document _doc;
        private readonly List<Element> _before;

        public TransactionGroup(Document document) { _doc = document; _before = document.Elements.ToList(); }
        public TransactionGroup(Document document, string name) : this(document) { }

        public TransactionStatus Status { get; private set; } = TransactionStatus.Uninitialized;

        public TransactionStatus Start(string name) => Start();
        /// <summary>
        /// Start neither checks for an open transaction nor stores the name; Revit throws when a
        /// transaction is already open.
        /// </summary>
        public TransactionStatus Start() { Status = TransactionStatus.Started; _before.Clear(); _before.AddRange(_doc.Elements); return Status; }
        public TransactionStatus Commit() { Status = TransactionStatus.Committed; return Status; }
        public TransactionStatus Assimilate() => Commit();

        /// <summary>Takes back every element added since the group started and restores those deleted.</summary>
        public TransactionStatus RollBack()
        {
            // Like Transaction.RollBack, this restores only the set of elements, not their
            // parameter values or other changes, which Revit would also undo.
            foreach (var e in _doc.Elements.Except(_before).ToList()) _doc.ForgetElement(e);
            foreach (var e in _before.Except(_doc.Elements).ToList()) _doc.RestoreElement(e);
            Status = TransactionStatus.RolledBack;
            return Status;
        }

        public void Dispose()
        {
            if (Status == TransactionStatus.Started)
                RollBack();
        }
    }

    public class FailureHandlingOptions
    {
        // No failure is ever posted here, so the options have nothing to act on.
        public FailureHandlingOptions SetFailuresPreprocessor(IFailuresPreprocessor preprocessor) => this;
        public FailureHandlingOptions SetClearAfterRollback(bool clear) => this;
        public FailureHandlingOptions SetDelayedMiniWarnings(bool delayed) => this;
        public FailureHandlingOptions SetForcedModalHandling(bool forced) => this;
    }
}
