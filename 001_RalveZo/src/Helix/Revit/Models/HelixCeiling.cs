/*
 * Turns a Helix face element into a Revit ceiling and links the two. ByHelixFaceElement uses the
 * outer loop as the profile and its lowest Z as BaseOffset. BaseLevel and RevitCeilingType must be
 * assigned before ToRevit, which builds a closed line loop, creates the ceiling and sets its
 * height above the level. Reconcile attaches an existing Revit ceiling instead, and
 * ExtensibleStorageRepresentation returns a cached key string.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Collections.Generic;
using System.Linq;
using RalveZo.Helix.Revit.Exceptions;
using RalveZo.BIM;
using Ceiling = Autodesk.Revit.DB.Ceiling;
using Element = Autodesk.Revit.DB.Element;

namespace RalveZo.Helix.Revit.Models
{
    public class HelixCeiling : HelixFaceElement, IHelixElement
    {
        public double BaseOffset { get; set; }
        public List<Vector3> CeilingProfile { get; set; }
        public HelixLevel BaseLevel { get; set; }
        public Ceiling RevitCeiling { get; set; }
        public CeilingType RevitCeilingType { get; set; }

        private string _extensibleStorageRepresentation { get; set; }
        /// <summary>
        /// Built on the first read and cached, so later changes to the id, type or profile don't
        /// alter it. Each vertex is written as "X, Y, Z" and the vertices are concatenated with no
        /// separator. This key is not hashed. A null CeilingProfile makes the Select throw.
        /// </summary>
        public string ExtensibleStorageRepresentation
        {
            get
            {
                if (_extensibleStorageRepresentation != null)
                    return _extensibleStorageRepresentation;

                string rep = $"{this.PersistentId}-{this.RevitCeilingType?.Name}-{string.Join("", CeilingProfile.Select(v => $"{v.X}, {v.Y}, {v.Z}"))}";
                _extensibleStorageRepresentation = rep;
                return _extensibleStorageRepresentation;
            }

        }


        public void Reconcile(Element element)
        {
            // The as cast leaves RevitCeiling null when the element is not a Ceiling.
            RevitCeiling = element as Ceiling;
        }

        public Element ToRevit(UIDocument uidoc, Document doc)
        {
            // Both checks run before anything is created, so a missing level or type throws
            // without adding a partial ceiling to the document.
            if (BaseLevel == null || BaseLevel.RevitLevel == null)
                throw new HelixException("No Host Level specified - Helix Ceiling must have a base level");

            if (RevitCeilingType == null)
                throw new HelixException("No Ceiling Type specified - Helix Ceiling must have a ceiling type");

            var profile = new CurveLoop();
            // Each vertex connects to the next one, and the last wraps to index 0 to close the
            // loop: four points give edges 0-1, 1-2, 2-3 and 3-0. Coordinates are divided by 12,
            // taking inches to Revit's internal feet.
            for (var i = 0; i < CeilingProfile.Count; i++)
            {
                var start = new XYZ(CeilingProfile[i].X, CeilingProfile[i].Y, CeilingProfile[i].Z) / 12.0;
                var j = i == CeilingProfile.Count - 1 ? 0 : i + 1;
                var end = new XYZ(
                    CeilingProfile[j].X, CeilingProfile[j].Y,
                    CeilingProfile[j].Z) / 12.0;
                profile.Append(Line.CreateBound(start, end));
            }

            var ceiling = Ceiling.Create(doc, new List<CurveLoop> { profile }, RevitCeilingType.Id, BaseLevel.RevitLevel.Id);

            var biParam = BuiltInParameter.CEILING_HEIGHTABOVELEVEL_PARAM;
            var heightParam = ceiling.get_Parameter(biParam);
            // The height above the level is BaseOffset minus the level's Elevation, passed through
            // InchesToFeet. A BaseOffset of 120 over an Elevation of 96 gives 24 inches before
            // conversion.
            heightParam.Set(HelixUtilities.InchesToFeet(BaseOffset - BaseLevel.Elevation));

            this.RevitCeiling = ceiling;
            return ceiling;
        }

        public static HelixCeiling ByHelixFaceElement(HelixFaceElement faceElement)
        {
            // BaseOffset takes the lowest Z of the outer loop: Z values 108, 96, 96, 108 give 96.
            // An empty loop makes First throw. CeilingProfile refers to the same list as
            // OuterLoop.
            return new HelixCeiling
            {
                PersistentId = faceElement.PersistentId,
                Category = BimType.Ceilings,
                OuterLoop = faceElement.OuterLoop,
                BaseOffset = faceElement.OuterLoop.OrderBy(v => v.Z).First().Z,
                CeilingProfile = faceElement.OuterLoop,
                InnerLoops = faceElement.InnerLoops,
                MappedToPersistentId = faceElement.MappedToPersistentId,
                ProjectId = faceElement.ProjectId,
            };
        }
    }
}
