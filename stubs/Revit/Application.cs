// A stand-in for Revit's API (Autodesk.Revit.ApplicationServices, .Attributes and .Exceptions),
// not Revit: the application keeps its open documents in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;

namespace Autodesk.Revit.ApplicationServices
{
    public class Application
    {
        private readonly List<Document> _documents = new List<Document>();
        public string VersionNumber { get; set; } = "2024";
        /// <summary>A copy, so that a document can be closed while the caller walks the list.</summary>
        public IEnumerable<Document> Documents => _documents.ToList();
#pragma warning disable CS0067 // raised by Revit, which this stand-in doesn't run
        public event EventHandler<FailuresProcessingEventArgs> FailuresProcessing;
#pragma warning restore CS0067

        public Document NewProjectDocument(UnitSystem unitSystem) => new Document(this, "Project", false);

        /// <summary>Opens a document that was saved to this path; throws for any other path.</summary>
        public Document OpenDocumentFile(string path)
        {
            Document document = Document.FromFile(path);
            document.Reopen();
            return document;
        }

        internal void Open(Document document) { if (!_documents.Contains(document)) _documents.Add(document); }
        internal void Closed(Document document) => _documents.Remove(document);
    }

    public class ControlledApplication { }
}

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode { Manual, ReadOnly }

    [AttributeUsage(AttributeTargets.Class)]
    public class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode) { Mode = mode; }
        public TransactionMode Mode { get; }
    }
}

namespace Autodesk.Revit.Exceptions
{
    public class FileAccessException : Exception
    {
        public FileAccessException(string message) : base(message) { }
    }
}
