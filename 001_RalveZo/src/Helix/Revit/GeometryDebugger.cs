/*
 * Debugging helpers for Revit geometry: painting solids or faces as Analysis Visualization
 * Framework surfaces in the active view, building a sphere solid, drawing model lines and curves
 * on generated sketch planes, and measuring signed distance to a plane. PaintGeometryAVF works in
 * a fixed order: it ensures a display style, then a SpatialFieldManager, then a registered result
 * schema, and then calls AddSpatialPrimitives once per face. The static schemaId caches the schema
 * index across calls and is shared with AddSpatialPrimitives. Methods that create elements
 * (display styles, sketch planes, model curves) change the document and need an open transaction.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Analysis;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using XYZ = Autodesk.Revit.DB.XYZ;

namespace RalveZo.Helix.Revit
{
    public static class GeometryDebugger
    {
        /// <summary>
        /// Paints a solid or a face as an analysis surface in the active view
        /// </summary>
        public static void PaintGeometryAVF(Document doc, object geometry, double value)
        {
            View view = doc.ActiveView;
            // create display style if none exists in the active view
            if (view.AnalysisDisplayStyleId == ElementId.InvalidElementId)
            {
                CreateAVFDisplayStyle(doc, view);
            }

            // set the spatial field if not present in the active view
            var sfm = SpatialFieldManager.GetSpatialFieldManager(view);
            if (sfm == null)
            {
                // The 1 is the number of measurements per point, which matches the single value
                // that each primitive receives.
                sfm = SpatialFieldManager.CreateSpatialFieldManager(view, 1);
            }

          
            // add a new result schema if necessary and cache the schema id
            if (schemaId != -1)
            {
                // A cached id can be stale, for example after painting in a different view whose
                // manager never registered it. Resetting it to -1 forces a new registration in
                // this manager.
                var existingResults = sfm.GetRegisteredResults();
                if (!existingResults.Contains(schemaId))
                    schemaId = -1;
            }
            if (schemaId == -1)
            {
                // The timestamp makes the names of schemas registered at different times differ.
                AnalysisResultSchema resultSchema = new AnalysisResultSchema("obvoDex Analysis Surface: " + DateTime.Now.ToString(), "obvoDex Analysis Surface");
                schemaId = sfm.RegisterResult(resultSchema);
            }

            // add the geometry
            Transform trf = Transform.Identity;

            Solid solid = geometry as Solid;
            // A solid is painted face by face. Any geometry that is neither a Solid nor a Face is
            // ignored.
            if (solid != null)
            {
                var face = solid.Faces;
                foreach (Face item in face)
                {
                    AddSpatialPrimitives(sfm, item, trf, value);
                }
            }
            else
            {
                Face face = geometry as Face;
                if (face != null)
                {
                    AddSpatialPrimitives(sfm, face, trf, value);
                }
            }
        }

        public static void AddSpatialPrimitives(SpatialFieldManager sfm, Face face, Transform trf, double value)
        {
            // The returned index identifies the primitive in the later UpdateSpatialFieldPrimitive
            // call.
            int result = sfm.AddSpatialFieldPrimitive(face, trf);

            IList<UV> patternUVs = new List<UV>();
            List<double> doubleData = new List<double>();
            IList<ValueAtPoint> doubleValues = new List<ValueAtPoint>();
                BoundingBoxUV box = face.GetBoundingBox();
                // Only one UV sample, the bounding box minimum, is given with one value, so the
                // whole face shows a single uniform result.
                patternUVs.Add(box.Min);

                doubleData.Add(value);
                doubleValues.Add(new ValueAtPoint(doubleData));
            FieldDomainPointsByUV patternPoints = new FieldDomainPointsByUV(patternUVs);
            FieldValues faceValues = new FieldValues(doubleValues);
            // This uses the static schemaId, which PaintGeometryAVF registers before calling here.
            sfm.UpdateSpatialFieldPrimitive(result, patternPoints, faceValues, schemaId);
        }

        public static void CreateAVFDisplayStyle(Document doc, View view)
        {
            AnalysisDisplayColoredSurfaceSettings surfSettings = new AnalysisDisplayColoredSurfaceSettings();
            surfSettings.ShowGridLines = false;
            surfSettings.ShowContourLines = true;

            AnalysisDisplayColorSettings colorSettings = new AnalysisDisplayColorSettings();

            AnalysisDisplayLegendSettings legendSettings = new AnalysisDisplayLegendSettings();
            legendSettings.ShowLegend = false;

            // The timestamp in the style name makes names differ between calls made at different
            // times.
            AnalysisDisplayStyle displayStyle = AnalysisDisplayStyle.CreateAnalysisDisplayStyle(doc, "Collisions: " + DateTime.Now.ToString(), surfSettings, colorSettings, legendSettings);
            view. AnalysisDisplayStyleId = displayStyle.Id;
        }


        /// <summary>
        /// -1 means no schema has been registered yet.
        /// </summary>
        public static int schemaId = -1;


        /// <summary>
        /// Creates a sphere.
        /// boolean operation Sample
        /// </summary>
        /// <param name="centre">The sphere's position</param>
        /// <param name="radius">The sphere's radius</param>
        public static Solid CreateSphereAt(XYZ centre, double radius)
        {
            Frame frame = new Frame(
              centre, XYZ.BasisX, XYZ.BasisY,
              XYZ.BasisZ);

            // The arc runs from the bottom pole to the top pole through the +X equator point,
            // giving a semicircle in the XZ plane. For a centre of (0,0,0) and a radius of 2, the
            // points are (0,0,-2), (0,0,2) and (2,0,0).
            Arc arc = Arc.Create(
              centre - radius * XYZ.BasisZ,
              centre + radius * XYZ.BasisZ,
              centre + radius * XYZ.BasisX);

            // The line runs from the top pole back to the bottom pole along the axis, which closes
            // the profile loop.
            Line line = Line.CreateBound(
              arc.GetEndPoint(1),
              arc.GetEndPoint(0));

            CurveLoop profile = new CurveLoop();
            profile.Append(arc);
            profile.Append(line);

            List<CurveLoop> profiles = new List<CurveLoop>(1);

            profiles.Add(profile);

            // Revolving from 0 to 2π about the frame's Z axis sweeps the half-disc into a full
            // sphere.
            return GeometryCreationUtilities.CreateRevolvedGeometry(
              frame, profiles, 0, 2 * Math.PI);
        }



        /// <summary>
        /// Returns a unit vector perpendicular to the chord from the first to the last tessellation
        /// point. For a line it crosses the chord with Z, or with Y for a vertical line. For any
        /// other curve it uses the first intermediate point that is not collinear with the chord.
        /// </summary>
        static XYZ GetCurveNormal(Curve curve)
        {
            var pts = curve.Tessellate();
            int n = pts.Count;

            Debug.Assert(1 < n,"expected at least two points from curve tessellation");

            XYZ p = pts[0];
            XYZ q = pts[n - 1];
            XYZ v = q - p;
            XYZ w;
            XYZ normal = null;

            if (2 == n)
            {
                Debug.Assert(curve is Line, "expected non-line element to have more than two tessellation points");

                // The sum of the absolute X and Y components is near zero only for a vertical
                // chord, where crossing with Z would give a zero vector. For v=(0,0,5), len is 0,
                // so w is BasisY and the result is (-1,0,0).
                double len = Math.Abs(v.X) + Math.Abs(v.Y);

                w = (len > 1.0e-07) ? XYZ.BasisZ : XYZ.BasisY;
                normal = v.CrossProduct(w).Normalize();
            }
            else
            {
                // The loop visits only the intermediate points 1 to n-2. If every one of them is
                // collinear with the chord, the last zero-length cross product is returned without
                // being normalised.
                for (int i = 0; ++i < n - 1;)
                {
                    w = pts[i] - p;
                    normal = v.CrossProduct(w);

                    if (!normal.IsZeroLength())
                    {
                        normal = normal.Normalize();
                        break;
                    }
                }
            }
            return normal;
        }


        public static ModelLine CreateModelLine(
            Document doc,
            XYZ p,
            XYZ q)
        {
            // create the sketch plane The normal to the sketch plane must be
            // parallel to the model line we want to create.  We need a
            // unit vector from p to q as the normal
            if (p.DistanceTo(q) < doc.Application.ShortCurveTolerance) return null;
            XYZ arbitraryPoint;
            XYZ start = q - p;
            double len = Math.Abs(start.X) + Math.Abs(start.Y);

            // This applies the same vertical test as GetCurveNormal, so the plane normal is
            // perpendicular to the line and the plane contains it. For p=(0,0,0) and q=(3,0,0),
            // the normal is (0,-1,0), which gives the plane y=0.
            arbitraryPoint = len > 1.0e-07 ? XYZ.BasisZ : XYZ.BasisY;
            XYZ normal = start.CrossProduct(arbitraryPoint).Normalize();

            Plane geomPlane
              = Plane.CreateByNormalAndOrigin(normal, p);

            SketchPlane sketch = SketchPlane.Create(doc, geomPlane);

            // Create the line
            Line geomLine = Line.CreateBound(p, q);
            // Family documents create curves through FamilyCreate, and project documents through
            // Create.
            ModelCurve modelLine =
              doc.IsFamilyDocument
              ? doc.FamilyCreate.NewModelCurve(geomLine, sketch)
              : doc.Create.NewModelCurve(geomLine, sketch)
              as ModelCurve;

            // Yields null if the created curve is not a ModelLine.
            return modelLine as ModelLine;
        }


        static SketchPlane NewSketchPlaneContainCurve(Document doc, Curve curve)
        {
            XYZ p = curve.GetEndPoint(0);
            // The plane passes through the start point. For a planar curve, the normal from
            // GetCurveNormal makes the plane contain the whole curve.
            XYZ normal = GetCurveNormal(curve);
            var plane = Plane.CreateByNormalAndOrigin(normal, p);
            return SketchPlane.Create(doc, plane);
        }

        public static ModelCurve CreateModelCurve(Document doc, Curve curve)
        {
            // Unlike CreateModelLine, this always uses doc.Create and does not branch on family
            // documents.
            return doc.Create.NewModelCurve(curve,
              NewSketchPlaneContainCurve(doc, curve));
        }

        /// <summary>
        /// The result is positive on the side the normal points to. For an origin of (0,0,0), a
        /// normal of (0,0,1) and p=(1,2,5), it returns 5.
        /// </summary>
        public static double SignedDistanceTo(this Autodesk.Revit.DB.Plane plane, XYZ p)
        {
            // refer to http://mathworld.wolfram.com/Point-PlaneDistance.html

            Debug.Assert(HelixUtilities.IsAlmostEqual(plane.Normal.GetLength(), 1.0, 1e-06), "expected normalised plane normal");

            XYZ v = p - plane.Origin;
            return plane.Normal.DotProduct(v);
        }
    }
}
