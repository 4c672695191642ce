/*
 * Creates a placeholder pipe in Revit from a Helix line element. ByHelixLineElement copies the
 * geometry and ids. Level, RevitPipeType and RevitPipeSystemId must be set before ToRevit, which
 * converts the endpoints to feet, creates the placeholder and applies PipeSize as its diameter.
 * Reconcile links an existing pipe instead, and ExtensibleStorageRepresentation returns a cached
 * hash key.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using RalveZo.BIM;
using Pipe = Autodesk.Revit.DB.Plumbing.Pipe;
using Element = Autodesk.Revit.DB.Element;
using RalveZo.Helix.Revit.Exceptions;

namespace RalveZo.Helix.Revit.Models
{
    public class HelixPipe : HelixLineElement, IHelixElement
    {
        public ElementId RevitPipeSystemId { get; set; }
        public PipeType RevitPipeType { get; set; }
        /// <summary>
        /// Passed to SetValueString, so it is read as text in the document's display units for pipe
        /// diameter.
        /// </summary>
        public string PipeSize { get; set; }
        public Pipe RevitPipe { get; set; }

        public virtual Element ToRevit(UIDocument uidoc, Document doc)
        {
            if (Level == null || Level.RevitLevel == null)
                throw new HelixException("No Host Level specified - Helix Pipe must have a level");

            if (RevitPipeType == null)
                throw new HelixException("No Pipe Type specified - Helix Pipe must have a pipe type");

            // All three checks come before creation, so nothing is added to the document when one
            // of them fails.
            if (RevitPipeSystemId == null)
                throw new HelixException("No Pipe System specified - Helix Pipe must have a pipe system");

            // Both endpoints are divided by 12, from inches to Revit's feet.
            RevitPipe = Pipe.CreatePlaceholder(doc, this.RevitPipeSystemId, RevitPipeType.Id, Level.RevitLevel.Id, HelixUtilities.ToXYZ(StartPoint) / 12.0, HelixUtilities.ToXYZ(EndPoint) / 12.0);
            RevitPipe.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM).SetValueString(this.PipeSize);

            uidoc.RefreshActiveView();
            return RevitPipe;
        }

        internal string _extensibleStorageRepresentation { get; set; }
        /// <summary>
        /// Cached on the first read. It combines the id, the type name, PipeSize and both
        /// endpoints' ToString, then hashes the result with GetHashCode.
        /// </summary>
        public virtual string ExtensibleStorageRepresentation
        {
            get
            {
                if (_extensibleStorageRepresentation != null)
                    return _extensibleStorageRepresentation;

                string rep = $"{this.PersistentId}-{this.RevitPipeType?.Name}-{this.PipeSize}-{this.StartPoint.ToString()}-{this.EndPoint.ToString()}";
                rep = rep.GetHashCode().ToString();
                _extensibleStorageRepresentation = rep;
                return _extensibleStorageRepresentation;
            }
        }

        public void Reconcile(Element element)
        {
            // RevitPipe becomes null when the element is not a Pipe.
            RevitPipe = element as Pipe;
        }

        /// <summary>
        /// PipeSize, RevitPipeType, RevitPipeSystemId and Level are not copied and stay null until
        /// assigned.
        /// </summary>
        public static HelixPipe ByHelixLineElement(HelixLineElement lineElement)
        {
            return new HelixPipe
            {
                PersistentId = lineElement.PersistentId,
                Category = BimType.Pipes,
                Transform = lineElement.Transform,
                StartPoint = lineElement.StartPoint,
                EndPoint = lineElement.EndPoint,
                MappedToPersistentId = lineElement.MappedToPersistentId,
                ProjectId = lineElement.ProjectId,
            };
        }
    }
}
