/*
 * Creates a Revit floor from a Helix face element's outer loop. ByHelixFaceElement takes the loop
 * as FloorProfile and its lowest Z as BaseOffset. Once BaseLevel and RevitFloorType are assigned,
 * ToRevit builds a closed loop in feet, creates the floor and sets its height offset from the
 * level. Reconcile links an existing floor instead, and ExtensibleStorageRepresentation returns a
 * cached hash key.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Collections.Generic;
using System.Linq;
using RalveZo.Helix.Revit.Exceptions;
using RalveZo.BIM;
using Floor = Autodesk.Revit.DB.Floor;
using Element = Autodesk.Revit.DB.Element;

namespace RalveZo.Helix.Revit.Models
{
    public class HelixFloor : HelixFaceElement, IHelixElement
    {
        public double BaseOffset { get; set; }
        public List<Vector3> FloorProfile { get; set; }
        public HelixLevel BaseLevel { get; set; }
        public Floor RevitFloor { get; set; }
        public FloorType RevitFloorType { get; set; }

        private string _extensibleStorageRepresentation { get; set; }
        /// <summary>
        /// Computed on the first read and cached. The id, the floor type name (empty when null) and
        /// every vertex written as "X, Y, Z" are concatenated, then reduced to GetHashCode as
        /// decimal text.
        /// </summary>
        public string ExtensibleStorageRepresentation
        {
            get
            {
                if (_extensibleStorageRepresentation != null)
                    return _extensibleStorageRepresentation;

                string rep = $"{this.PersistentId}-{this.RevitFloorType?.Name}-{string.Join("", FloorProfile.Select(v => $"{v.X}, {v.Y}, {v.Z}"))}";
                rep = rep.GetHashCode().ToString();
                _extensibleStorageRepresentation = rep;
                return _extensibleStorageRepresentation;
            }

        }

        public void Reconcile(Element element)
        {
            // The as cast gives null for anything other than a Floor.
            RevitFloor = element as Floor;
        }

        public Element ToRevit(UIDocument uidoc, Document doc)
        {
            // Validation comes before Floor.Create, so a missing level or type throws before the
            // document changes.
            if (BaseLevel == null || BaseLevel.RevitLevel == null)
                throw new HelixException("No Host Level specified - Helix Floor must have a base level");

            if (RevitFloorType == null)
                throw new HelixException("No Floor Type specified - Helix Floor must have a Floor type");

            var profile = new CurveLoop();
            // The last vertex pairs with index 0 to close the loop, so a triangle yields edges
            // 0-1, 1-2 and 2-0. Dividing by 12 turns inches into Revit feet.
            for (var i = 0; i < FloorProfile.Count; i++)
            {
                var start = new XYZ(FloorProfile[i].X, FloorProfile[i].Y, FloorProfile[i].Z) / 12.0;
                var j = i == FloorProfile.Count - 1 ? 0 : i + 1;
                var end = new XYZ(
                    FloorProfile[j].X, FloorProfile[j].Y,
                    FloorProfile[j].Z) / 12.0;
                profile.Append(Line.CreateBound(start, end));
            }

            var floor = Floor.Create(doc, new List<CurveLoop> { profile }, RevitFloorType.Id, BaseLevel.RevitLevel.Id);
            
            var biParam = BuiltInParameter.FLOOR_HEIGHTABOVELEVEL_PARAM;
            var heightParam = floor.get_Parameter(biParam);
            // ProjectElevation is in feet, so multiplying by 12 puts it in inches before it is
            // subtracted from BaseOffset. A BaseOffset of 126 inches over a level at 10 feet
            // leaves 6 inches, which InchesToFeet converts for the parameter.
            heightParam.Set(HelixUtilities.InchesToFeet(BaseOffset - BaseLevel.RevitLevel.ProjectElevation * 12));

            this.RevitFloor = floor;
            return floor;
        }

        public static HelixFloor ByHelixFaceElement(HelixFaceElement faceElement)
        {
            // BaseOffset is the minimum Z in the outer loop, and an empty loop makes First throw.
            return new HelixFloor
            {
                PersistentId = faceElement.PersistentId,
                Category = BimType.Floors,
                OuterLoop = faceElement.OuterLoop,
                BaseOffset = faceElement.OuterLoop.OrderBy(v => v.Z).First().Z,
                FloorProfile = faceElement.OuterLoop,
                InnerLoops = faceElement.InnerLoops,
                MappedToPersistentId = faceElement.MappedToPersistentId,
                ProjectId = faceElement.ProjectId,
            };
        }
    }
}
