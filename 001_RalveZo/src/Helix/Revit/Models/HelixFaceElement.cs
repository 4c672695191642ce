/*
 * Converts a face's vertex loops into Revit geometry. Predicates classify the face as near
 * vertical, as a four-vertex path wall, or as a profile wall. GetProfile joins consecutive
 * vertices, scaled by 1/12, with straight lines, chains them into CurveLoops and orients them
 * against Normal. GetLocation instead reduces a four-vertex face to a base line on Z = 0, plus a
 * height and a base offset taken from the lowest and highest vertex Z.
 */
using Autodesk.Revit.DB;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using RalveZo.BIM;
using g3;

namespace RalveZo.Helix.Revit.Models
{
    public class HelixFaceElement : RalveZo.BIM.FaceElement
    {
        public string MappedToPersistentId { get; set; }

        public bool CanBeRevitWall()
        {
            // The face qualifies when its normal has almost no Z component, within 0.001, meaning
            // the face itself stands nearly vertical.
            var absDotNorZ = Math.Abs(Normal.Z);
            return absDotNorZ < .001;
        }

        /// <summary>
        /// Each vertex counts every vertex, itself included, whose |Z| lies within 0.1 of its own,
        /// and the count must be exactly 2. For example, Z values 0, 0, 120, 120 pass, but 0, 0, 0,
        /// 120 fail because the first vertex counts 3. Since absolute values are compared, Z = -5
        /// and Z = 5 count as one level.
        /// </summary>
        public bool CanBePathWall()
        {
            if (OuterLoop.Count != 4)
                return false;

            foreach(var v in OuterLoop)
            {
                var additionsNeeded = 0;
                foreach (var q in OuterLoop)
                {
                    var qz = Math.Abs(q.Z);
                    var vz = Math.Abs(v.Z);
                    if (Math.Abs(qz - vz) < .1)
                        additionsNeeded++;
                }
                if (additionsNeeded != 2)
                    return false;
            }
            return OuterLoop.Count == 4;
        }

        public bool CanBeProfileWall()
        {
            return this.OuterLoop.Count > 2;

        }

        public (CurveLoop, CurveLoop[], CurveLoop[]) GetProfile()
        {
            var curves = new List<Autodesk.Revit.DB.Curve>();

            // Create outter loop:
            {
                // The last segment runs from the final vertex back to the first, which closes the
                // loop.
                for (var i = 0; i < OuterLoop.Count; i++)
                {
                    var startPoint = OuterLoop[i].ToXYZ() / 12;
                    var endPoint = i < OuterLoop.Count - 1 ? OuterLoop[i + 1].ToXYZ() / 12 : OuterLoop[0].ToXYZ() / 12;
                    curves.Add(Line.CreateBound(startPoint, endPoint));
                }
            }

            var curveLoop = OrderCurvesIntoContinuousCurveLoop(curves);
            // Flipping makes the outer loop counterclockwise when viewed against the face normal.
            if (!curveLoop.IsCounterclockwise(Normal.ToXYZ()))
                curveLoop.Flip();
            var innerCurveLoops = new List<CurveLoop>();
            for (var a = 0; a < InnerLoops.Count; a++)
            {
                var curve = new List<Curve>();
                for (var i = 0; i < InnerLoops[a].Count; i++)
                {
                    var startPoint = InnerLoops[a][i].ToXYZ() / 12;
                    var endPoint = i < InnerLoops[a].Count - 1 ? InnerLoops[a][i + 1].ToXYZ() / 12 : InnerLoops[a][0].ToXYZ() / 12;
                    var line = Line.CreateBound(startPoint, endPoint);
                    curve.Add(line);
                }
                // Inner loops are only chained here; their orientation is set later by
                // OrderCurveLoopByBasisZParallelCurveFirst.
                var innerCurveLoop = OrderCurvesIntoContinuousCurveLoop(curve);
                innerCurveLoops.Add(innerCurveLoop);
            }

            // The inner loops are returned twice, once for each orientation; the first set is made
            // from copies, as ordering flips loops in place.
            var firstCCWCurveLoop = OrderCurveLoopByBasisZParallelCurveFirst(innerCurveLoops.Select(CurveLoop.CreateViaCopy).ToList(), false);
            var firstCWCurveLoop = OrderCurveLoopByBasisZParallelCurveFirst(innerCurveLoops, true);

            return (curveLoop, firstCCWCurveLoop, firstCWCurveLoop);
        }

        /// <summary>
        /// Works on each loop in place, replacing its list entry. The first curve whose direction
        /// is +Z or -Z supplies the index handed to ShiftLeft, and the loop is rebuilt from that
        /// result. If no vertical curve exists, the index stays 0.
        /// </summary>
        Autodesk.Revit.DB.CurveLoop[] OrderCurveLoopByBasisZParallelCurveFirst(List<Autodesk.Revit.DB.CurveLoop> innerCurveLoops, bool isCCW)
        {
            for (var i = 0; i < innerCurveLoops.Count; i++)
            {
                // A loop is flipped when its orientation about Normal differs from the flag. It
                // ends up counterclockwise for true and clockwise for false.
                if (isCCW != innerCurveLoops[i].IsCounterclockwise(Normal.ToXYZ()))
                    innerCurveLoops[i].Flip();
                var indx = 0;
                var isParalleledBasisZFound = false;
                var currentIndx = 0;
                foreach (Curve crv in innerCurveLoops[i])
                {
                    var startPoint = crv.GetEndPoint(0);
                    var endPoint = crv.GetEndPoint(1);
                    var vector = (endPoint - startPoint).Normalize();
                    if (!isParalleledBasisZFound)
                    {
                        if (vector.IsAlmostEqualTo(Autodesk.Revit.DB.XYZ.BasisZ) || vector.IsAlmostEqualTo(Autodesk.Revit.DB.XYZ.BasisZ.Negate()))
                        {
                            indx = currentIndx;
                            isParalleledBasisZFound = true;
                            break;
                        }
                    }
                    currentIndx++;
                }
                innerCurveLoops[i] = CurveLoop.Create(innerCurveLoops[i].ToList().ShiftLeft(indx));
            }
            var arr = new CurveLoop[innerCurveLoops.Count()];
            innerCurveLoops.CopyTo(arr);
            return arr;
        }

        /// <summary>
        /// Greedy chaining starts from the first curve. Each dequeued curve is appended if its
        /// start meets the chain's end, appended reversed if its end meets it, and otherwise
        /// requeued. For example, A(0→1), C(2→3), B(2→1) gives A, then C is requeued, then B is
        /// reversed to 1→2, then C follows. An empty list makes Dequeue throw
        /// InvalidOperationException.
        /// </summary>
        public static Autodesk.Revit.DB.CurveLoop OrderCurvesIntoContinuousCurveLoop(IList<Autodesk.Revit.DB.Curve> crvs)  //<-----this return an ordered version of the list
        {
            Queue<Autodesk.Revit.DB.Curve> curveQueue = new Queue<Autodesk.Revit.DB.Curve>(crvs);

            IList<Autodesk.Revit.DB.Curve> orderedCurveLoop = new List<Autodesk.Revit.DB.Curve>();
            orderedCurveLoop.Add(curveQueue.Dequeue());

            while (curveQueue.Any())
            {
                Autodesk.Revit.DB.Curve tempCurve = curveQueue.Dequeue();

                Autodesk.Revit.DB.XYZ end = orderedCurveLoop.Last().GetEndPoint(1);
                Autodesk.Revit.DB.XYZ start = tempCurve.GetEndPoint(0);
                if (start.IsAlmostEqualTo(end))
                {
                    orderedCurveLoop.Add(tempCurve);
                }
                else
                {
                    Autodesk.Revit.DB.XYZ endCurve = tempCurve.GetEndPoint(1);
                    if (endCurve.IsAlmostEqualTo(end))
                    {
                        Autodesk.Revit.DB.Curve reversed = tempCurve.CreateReversed();
                        orderedCurveLoop.Add(reversed);
                    }
                    else
                        curveQueue.Enqueue(tempCurve);
                }
            }
            return Autodesk.Revit.DB.CurveLoop.Create(orderedCurveLoop);
        }

        public PathWall GetLocation()
        {
            // Height is maxZ - minZ and BaseOffset is minZ. For vertex Z values 0, 0, 120, 120
            // this gives 10 and 0.
            var (minZ, maxZ) = GetMinZMaxZ();
            var (startPointVector, endPointVector) = GetStartPointEndPoint();
            return new PathWall
            {
                WallPath = LinearPathByStartPointEndPoint(startPointVector, endPointVector),
                Height = (maxZ - minZ),
                BaseOffset = minZ
            };
        }

        public (BIM.Vector3, BIM.Vector3) GetStartPointEndPoint()
        {
            // The two lowest vertices form the base line; OrderBy is stable, so vertices tied on Z
            // keep their loop order.
            var preOrderedLoop = OuterLoop.OrderBy(x => x.Z).ToList();
            var vertex0 = new BIM.Vector3(preOrderedLoop[0].X, preOrderedLoop[0].Y, preOrderedLoop[0].Z);
            vertex0.X = vertex0.X / 12;
            vertex0.Y = vertex0.Y / 12;
            vertex0.Z = 0;

            var vertex1 = new BIM.Vector3(preOrderedLoop[1].X, preOrderedLoop[1].Y, preOrderedLoop[1].Z);
            vertex1.X = vertex1.X / 12;
            vertex1.Y = vertex1.Y / 12;
            vertex1.Z = 0;//the 3 dimension doesn't need to be divided because the line represents it.
            g3.Vector3d dNormal = this.Normal.ToVector3d();
            dNormal.Normalize();
            var pRV = vertex1.ToVector3d();
            pRV.Subtract(vertex0.ToVector3d());
            pRV.Normalize();
            // The direction is crossed with +Z, and the result is compared with the normal to pick
            // the line's direction. For example, with vertex0 (0,0), vertex1 (10,0) and normal
            // (0,-1,0), the cross is (0,-1,0) and the dot is 1, so the pair returns reversed. Any
            // dot of 0.9 or less keeps the original order.
            if (pRV.Cross(new Vector3d(0d, 0d, 1d)).Dot(dNormal) > 0.9)
                return (vertex1, vertex0);
            else
                return (vertex0, vertex1);
        }

        public (double min, double max) GetMinZMaxZ()
        {
            // An empty outer loop makes First throw.
            var preOrderedLoop = OuterLoop.OrderBy(x => x.Z).ToList();
            var minZ = preOrderedLoop.First().Z / 12;
            var maxZ = preOrderedLoop.Last().Z / 12;
            return (minZ, maxZ);
        }

        public BIM.LinearPath LinearPathByStartPointEndPoint(BIM.Vector3 startPoint, BIM.Vector3 endPoint)
        {
            return new BIM.LinearPath
            {
                Start = startPoint,
                End = endPoint
            };
        }
    }
}
