/*
 * Creates a Revit wall from a face element whose points are in inches. After checking the level
 * and wall type, it resolves a derived wall type through HelixUtilities and requires the face to
 * suit a Revit wall. A face that can be a path wall becomes a curve-based wall with checked length
 * and height. Otherwise a profile-capable face is built from curve loops, retrying with simpler
 * loop sets until Revit accepts one. Both routes finish with PostWallCreationUpdates for offset
 * and height. The storage representation is a cached hash of id, type name and profile.
 */
using Autodesk.Revit.DB;
using RalveZo.BIM;
using RalveZo.Helix.Revit.Exceptions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace RalveZo.Helix.Revit.Models
{
    public class HelixWall : HelixFaceElement, IHelixElement
    {
        public HelixLevel BaseLevel { get; set; }
        public HelixLevel TopLevel { get; set; }
        public Autodesk.Revit.DB.Wall RevitWall { get; set; }
        public Autodesk.Revit.DB.WallType RevitWallType { get; set; }
        public List<Vector3> Profile { get; set; }
        private string _extensibleStorageRepresentation { get; set; }
        /// <summary>
        /// Computed once and cached; profile points are concatenated with no separator between
        /// vertices before hashing.
        /// </summary>
        public string ExtensibleStorageRepresentation
        {
            get
            {
                if (this._extensibleStorageRepresentation != null)
                    return this._extensibleStorageRepresentation;

                string str = $"{PersistentId}-{RevitWallType?.Name}-{string.Join("", Profile.Select((v) => $"{v.X}, {v.Y}, {v.Z}"))}";
                str = str.GetHashCode().ToString();
                this._extensibleStorageRepresentation = str;
                return this._extensibleStorageRepresentation;
            }
        }

        public void Reconcile(Autodesk.Revit.DB.Element element)
        {
            // The 'as' cast leaves RevitWall null when the element is not a Wall.
            RevitWall = element as Autodesk.Revit.DB.Wall;
        }

        /// <summary>
        /// Convert the Helix element to Revit Element and display in Revit UI
        /// </summary>
        public Autodesk.Revit.DB.Element ToRevit(Autodesk.Revit.UI.UIDocument uidoc, Autodesk.Revit.DB.Document doc)
        {
            if (this.BaseLevel == null || this.BaseLevel.RevitLevel == null)
                throw new HelixException("Helix Wall must have at least a base level");
            if (this.RevitWallType == null)
                throw new HelixException("Helix Wall must have a wall type");

            // The derived type's name is built from the chosen type's name, and the wall is
            // created with this derived type. The original RevitWallType is still what
            // PostWallCreationUpdates receives.
            WallType userWallType = HelixUtilities.GetWallTypeForCenterlineAdjustment(doc, 
                RevitWallType, "Helix - Generic Wall Type - " + this.RevitWallType.Name);

            //A wall needs to have its extrusion normal to the Revit Z axis.
            if (!this.CanBeRevitWall())
                throw new HelixException("Wall normal is not orthogonal to Z axis.");

            Autodesk.Revit.DB.Wall wall = null;
            //Path wall
            if (this.CanBePathWall())
            {
                PathWall location = this.GetLocation();
                // Paths shorter than the application's short-curve tolerance are refused before
                // Revit is asked to create the wall.
                if (HelixUtilities.GetLength(location.WallPath) < doc.Application.ShortCurveTolerance)
                    throw new HelixException("Wall unable to be created. Wall too small.");
                if (location.Height <= 0)
                    throw new HelixException("Wall unable to be created. Wall height was less than or equal to zero.");
                // Height goes straight into Wall.Create as the unconnected height, so the limit is
                // checked in Revit's internal feet.
                if (location.Height > 30000)
                    throw new HelixException("Wall unable to be created. Wall height was over 30000 feet.");

                bool structural = false;
                bool flip = false;
                // The wall is created with zero offset, and the real base offset is applied
                // afterwards.
                wall = Autodesk.Revit.DB.Wall.Create(
                    doc,
                    location.WallPath.ToRevitCurve(), //Curve
                    userWallType.Id, //WallType Id
                    BaseLevel.RevitLevel.Id, // Base level id
                    location.Height, //Unconnected Height
                    0, //Offset
                    flip, //Flip
                    structural //Structural
                );
                // location.BaseOffset is combined directly with the level's ProjectElevation, with
                // no inch conversion as in the profile branch.
                HelixUtilities.PostWallCreationUpdates(wall, doc, location.BaseOffset - BaseLevel.RevitLevel.ProjectElevation, location.Height, RevitWallType);
            }
            //Profile Wall
            else if (this.CanBeProfileWall())
            {
                var profile = this.GetProfile();
                // Holds the outer loop that both fallbacks reuse.
                CurveLoop profileCloneForLaterUse = profile.Item1;
                try
                {
                    // First attempt uses the outer loop plus every Item2 loop. The false argument
                    // is the structural flag, and Normal orients the wall.
                    List<Curve> allLoops = new List<Curve>();
                    allLoops.AddRange(profile.Item1);
                    profile.Item2.ToList().ForEach((c) => allLoops.AddRange(c));
                    wall = Autodesk.Revit.DB.Wall.Create(doc, allLoops, userWallType.Id, BaseLevel.RevitLevel.Id, false, Normal.ToXYZ());
                }
                catch
                {
                    try
                    {
                        // Second attempt uses the outer loop plus the Item3 loops.
                        List<Curve> allLoops = new List<Curve>();
                        allLoops.AddRange(profileCloneForLaterUse);
                        profile.Item3.ToList().ForEach((c) => allLoops.AddRange(c));
                        wall = Autodesk.Revit.DB.Wall.Create(doc, allLoops, userWallType.Id, BaseLevel.RevitLevel.Id, false, Normal.ToXYZ());
                    }
                    catch
                    {
                        try
                        {
                            // Last attempt uses the outer loop alone, dropping every opening. Only
                            // this failure escapes, wrapped in a HelixException that carries the
                            // Revit error text.
                            wall = Autodesk.Revit.DB.Wall.Create(doc, profileCloneForLaterUse.ToList(), userWallType.Id, BaseLevel.RevitLevel.Id, false, Normal.ToXYZ());
                        }
                        catch (Exception e)
                        {
                            throw new HelixException("Wall unable to be created. \n \n \n " + e.ToString());
                        }
                    }
                }
                // Offset is the lowest outer Z minus the level elevation ×12, in feet, and height
                // is the outer loop's Z span in feet. For example, Z from 120 to 216 in on an 8 ft
                // level gives offset 2 ft and height 8 ft.
                HelixUtilities.PostWallCreationUpdates(wall, doc,
                    HelixUtilities.InchesToFeet(OuterLoop.Min(vertex => vertex.Z) - BaseLevel.RevitLevel.ProjectElevation * 12),
                    HelixUtilities.InchesToFeet(OuterLoop.Max(vertex => vertex.Z) - OuterLoop.Min(vertex => vertex.Z)),
                    RevitWallType);
            }

            // If neither CanBePathWall nor CanBeProfileWall holds, wall is still null, and null is
            // stored and returned.
            this.RevitWall = wall;
            return wall;
        }
        public static HelixWall ByHelixFaceElement(HelixFaceElement faceElement)
        {
            // Profile and OuterLoop reference the same list instance.
            return new HelixWall()
            {
                PersistentId = faceElement.PersistentId,
                Category = BimType.Walls,
                Profile = faceElement.OuterLoop,
                OuterLoop = faceElement.OuterLoop,
                InnerLoops = faceElement.InnerLoops,
                MappedToPersistentId = faceElement.MappedToPersistentId,
                Normal = faceElement.Normal,
                ProjectId = faceElement.ProjectId
            };
        }
    }
}
