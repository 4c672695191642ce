/*
 * Builds a Revit footprint roof from a closed loop of points given in inches. Each point is
 * converted to feet, and consecutive points are joined into bound lines, with the last point
 * wrapping back to the first. After the roof is created on the base level with the chosen roof
 * type, the level offset is set. When the profile's heights differ, the footprint curve matching
 * the two lowest points becomes a slope-defining edge, with slope equal to rise over horizontal
 * run from that edge to the highest point. ByHelixFaceElement fills the roof from a face element.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using RalveZo.BIM;
using RalveZo.Helix.Revit.Exceptions;
using g3;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RalveZo.Helix.Revit.Models
{
    public class HelixRoof : HelixFaceElement, IHelixElement
    {
        public double BaseOffset { get; set; }
        public List<Vector3> RoofProfile { get; set; }
        public HelixLevel BaseLevel { get; set; }
        public RoofBase RevitRoof { get; set; }
        public RoofType RevitRoofType { get; set; }
        private string _extensibleStorageRepresentation { get; set; }
        /// <summary>
        /// Computed on first read and cached, so later changes to RoofProfile or RevitRoofType do
        /// not change the value. Profile points are concatenated with no separator between vertices
        /// before hashing.
        /// </summary>
        public string ExtensibleStorageRepresentation
        {
            get
            {
                if (this._extensibleStorageRepresentation != null)
                    return this._extensibleStorageRepresentation;

                string str = $"{PersistentId}-{RevitRoofType?.Name}-{string.Join("", RoofProfile.Select((v) => $"{v.X}, {v.Y}, {v.Z}"))}";
                str = str.GetHashCode().ToString();
                this._extensibleStorageRepresentation = str;
                return this._extensibleStorageRepresentation;
            }
        }
        /// <summary>
        /// The 'as' cast leaves RevitRoof null when the element is not a RoofBase.
        /// </summary>
        public void Reconcile(Autodesk.Revit.DB.Element element)
        {
            RevitRoof = element as Autodesk.Revit.DB.RoofBase;
        }

        /// <summary>
        /// Convert the Helix element to Revit Element and display in Revit UI
        /// </summary>
        public Autodesk.Revit.DB.Element ToRevit(Autodesk.Revit.UI.UIDocument uidoc, Autodesk.Revit.DB.Document doc)
        {
            // Both checks run before anything is created, so a missing level or type fails without
            // adding geometry to the document.
            if(this.BaseLevel == null || this.BaseLevel.RevitLevel == null)
                throw new HelixException("No Host Level specified - Helix Roof must have a base level");
            if (this.RevitRoofType == null)
                throw new HelixException("No Roof Type specified - Helix Roof must have a roof type");

            CurveArray curves = new CurveArray();
            // Vertex i joins vertex i+1, and the last joins back to index 0, so n points yield n
            // lines closing the loop; for example, 4 corners give 4 edges. Dividing by 12 turns
            // inches into Revit's internal feet.
            for(int i = 0; i < RoofProfile.Count; i++)
            {
                XYZ startPoint = new XYZ(RoofProfile[i].X,RoofProfile[i].Y,RoofProfile[i].Z) / 12;
                int j = i==(RoofProfile.Count - 1) ? 0 : i + 1;
                XYZ endPoint = new XYZ(RoofProfile[j].X, RoofProfile[j].Y, RoofProfile[j].Z) / 12;
                curves.Append(Line.CreateBound(startPoint, endPoint));
            }

            ModelCurveArray curveArray = new ModelCurveArray();
            // curveArray receives the model curves Revit made for the footprint; GetBottomCurve
            // later searches them for the slope edge.
            FootPrintRoof footPrintRoof = doc.Create.NewFootPrintRoof(curves, BaseLevel.RevitLevel, RevitRoofType, out curveArray);
            Parameter paramBaseOffset = footPrintRoof.get_Parameter(BuiltInParameter.ROOF_LEVEL_OFFSET_PARAM);
            // BaseOffset is an absolute height in inches, while ProjectElevation is in feet, so
            // the elevation is multiplied by 12 before subtracting and the difference goes back to
            // feet. For example, 120 in on a level at 8 ft gives (120 − 96)/12 = 2 ft.
            paramBaseOffset.Set(HelixUtilities.InchesToFeet(BaseOffset - (BaseLevel.RevitLevel.ProjectElevation * 12)));

            // Flat profiles skip slope setup entirely.
            if (!this.IsFlatRoof())
            {
                double slope = this.GetRoofSlope();
                var edge = this.GetBottomCurve(curveArray.Cast<ModelCurve>());

                // No edge is found when the profile lacks exactly two lowest points or no
                // footprint curve matches them; the roof is then left without a slope-defining
                // edge.
                if (edge != null)
                {
                    footPrintRoof.set_DefinesSlope(edge, true);
                    // Passes the rise-over-run ratio computed by GetRoofSlope.
                    footPrintRoof.set_SlopeAngle(edge, slope);
                }
            }

            RevitRoof = footPrintRoof;
            return footPrintRoof;
        }

        public static HelixRoof ByHelixFaceElement(HelixFaceElement faceElement)
        {
            // BaseOffset is the outer loop's lowest Z, and First() throws on an empty loop.
            // RoofProfile and OuterLoop reference the same list, so edits to one show in the
            // other.
            return new HelixRoof()
            {
                PersistentId = faceElement.PersistentId,
                Category = BimType.Roofs,
                OuterLoop = faceElement.OuterLoop,
                BaseOffset = faceElement.OuterLoop.OrderBy(v => v.Z).First().Z,
                RoofProfile = faceElement.OuterLoop,
                InnerLoops = faceElement.InnerLoops,
                MappedToPersistentId = faceElement.MappedToPersistentId,
                ProjectId = faceElement.ProjectId
            };
        }

        private bool IsFlatRoof()
        {
            // An empty profile counts as flat; otherwise flat means the lowest and highest Z are
            // almost equal under MathComparisonUtils' tolerance.
            if (RoofProfile.Count == 0)
                return true;

            var minMax = GetMinZMaxZ();
            return MathComparisonUtils.IsAlmostEqual(minMax.min, minMax.max);
        }
        private double GetRoofSlope()
        {
            if (this.IsFlatRoof())
                return 0;

            // The segment between the two lowest points serves as the eave line; any other count
            // of lowest points returns 0.
            this.GetBottomProfileLineEndPoints(out Vector3 start, out Vector3 end);

            if (start == null || end == null)
                return 0;

            Segment3d segment = new Segment3d(start.ToVector3d(), end.ToVector3d());
            double max = this.GetMinZMaxZ().max;
            // Takes the first profile point at the maximum height, so with several peak points the
            // result depends on list order.
            Vector3 controlPointToDetermineSlope = this.RoofProfile.FirstOrDefault(v => MathComparisonUtils.IsAlmostEqual(v.Z, max));

            if (controlPointToDetermineSlope == null)
                return 0;

            Vector3d closestPointOnLine = HelixUtilities.ClosestPoint(segment, controlPointToDetermineSlope.ToVector3d());

            // Rise is the vertical gap to the nearest eave point and run is the plan distance to
            // it, so units cancel. For example, eave (0,0,0)–(100,0,0) and peak (50,60,30) with a
            // nearest point of (50,0,0) give 30/60 = 0.5.
            double rise = Math.Abs(controlPointToDetermineSlope.Z - closestPointOnLine.z);
            double run = closestPointOnLine.Distance(new Vector3d(controlPointToDetermineSlope.X,controlPointToDetermineSlope.Y, closestPointOnLine.z));
            return rise / run;
        }

        private void GetBottomProfileLineEndPoints(out Vector3 start, out Vector3 end)
        {
            // Min throws on an empty profile, but callers reach this only after IsFlatRoof returns
            // false, which requires points.
            double lowestZPoint = RoofProfile.Select(v => v.Z).Min();
            var bottomPoints = RoofProfile.Where(v => MathComparisonUtils.IsAlmostEqual(v.Z, lowestZPoint));

            // Only exactly two lowest points form an edge; zero, one, or three or more yield null
            // outputs.
            if (bottomPoints.Count() != 2)
            {
                start = null;
                end = null;
                return;
            }

            start = bottomPoints.First();
            end = bottomPoints.Last();
        }
        private ModelCurve GetBottomCurve(IEnumerable<ModelCurve> modelCurves)
        {
            this.GetBottomProfileLineEndPoints(out Vector3 start, out Vector3 end);

            if (start == null || end == null)
                return null;

            Autodesk.Revit.DB.XYZ storageStart = start.ToXYZ();
            Autodesk.Revit.DB.XYZ storageEnd = end.ToXYZ();

            //Flatten elevations to 0
            storageStart = new Autodesk.Revit.DB.XYZ(storageStart.X / 12.0, storageStart.Y / 12.0, 0);
            storageEnd = new Autodesk.Revit.DB.XYZ(storageEnd.X / 12.0, storageEnd.Y / 12.0, 0);

            foreach (ModelCurve modelCurve in modelCurves)
            {
                var curveStart = modelCurve.GeometryCurve.GetEndPoint(0);
                var curveEnd = modelCurve.GeometryCurve.GetEndPoint(1);

                // A null endpoint ends the whole search with null rather than skipping that curve.
                if (curveStart == null || curveEnd == null)
                    return null;

                Autodesk.Revit.DB.XYZ flattenedCurveStart = new Autodesk.Revit.DB.XYZ(curveStart.X, curveStart.Y, 0);
                Autodesk.Revit.DB.XYZ flattenedCurveEnd = new Autodesk.Revit.DB.XYZ(curveEnd.X, curveEnd.Y, 0);
                double tolerance = 0.001;
                // Either curve end may match either bottom point, so the curve is found whatever
                // its direction; the tolerance is 0.001 ft.
                bool bottomPointCurveStart = flattenedCurveStart.IsAlmostEqualTo(storageStart, tolerance) || flattenedCurveStart.IsAlmostEqualTo(storageEnd, tolerance);
                bool bottomPointCurveEnd = flattenedCurveEnd.IsAlmostEqualTo(storageStart, tolerance) || flattenedCurveEnd.IsAlmostEqualTo(storageEnd, tolerance);

                if(bottomPointCurveStart && bottomPointCurveEnd)
                    return modelCurve;
            }

            return null;
        }


    }
}
