using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using RalveZo.Helix.Revit.Models.DWG;

namespace RalveZo.Helix.Revit.HelperClasses.DWG
{
    /// <summary>
    /// Places an element at the location of a CAD block.
    /// </summary>
    public interface PlaceBlock
    {
        void Place(DWGBlock block);
    }

    /// <summary>
    /// This class sets the placement behavior for CAD blocks. Concrete implementations of this class will define behavior for CAD blocks that are to be exported to the host model and for CAD blocks that are to be placed in the model.
    /// </summary>
    public abstract class PlaceBlockBase : PlaceBlock
    {

        protected Document doc;
        /// <summary>
        /// This maps block coordinates into model coordinates. Every block point goes through
        /// OfPoint before it is used in the model.
        /// </summary>
        protected Transform transform;
        /// <summary>
        /// Places an element at the location of the given CAD block.
        /// </summary>
        public abstract void Place(DWGBlock block);

        /// <summary>
        /// Initializes the class.
        /// </summary>
        /// <param name="doc">The document.</param>
        /// <param name="transform">The transform.</param>
        protected PlaceBlockBase(Document doc, Transform transform)
        {
            this.doc = doc;
            this.transform = transform;
        }
    }

    /// <summary>
    /// This class controls how in-host CAD blocks are placed.
    /// </summary>
    /// <seealso cref="Revit.HelperClasses.DWG.PlaceBlockBase" />
    public class PlaceBlockInHost : PlaceBlockBase
    {
        public PlaceBlockInHost(Document doc, Transform transform) : base(doc, transform) { }

        /// <summary>
        /// Places the specified block.
        /// </summary>
        /// <param name="block">The block.</param>
        public override void Place(DWGBlock block)
        {
            //There is a HOST element near where the block is placed
            var placedPoint = transform.OfPoint(block.PlacementPoint);
            var bbBase = new Outline(placedPoint - new XYZ(0.25,0.25,0), placedPoint + new XYZ(0.25,0.25,1));
            // The outline spans 0.5 ft by 0.5 ft around the placed block point and 1 ft upward,
            // so a turned drawing keeps its minimum below its maximum. For example, point
            // (10,20,0) gives (9.75,19.75,0) to (10.25,20.25,1). The 0.25 tolerance widens the
            // search further.
            var intersects = new BoundingBoxIntersectsFilter(bbBase, 0.25);

            // Only walls are considered as hosts. When several walls match, the first one
            // collected is used.
            var hostElement = new FilteredElementCollector(doc)
                .OfCategory(BuiltInCategory.OST_Walls)
                .WherePasses(intersects).FirstElement();

            //We couldn't find a host element. Exit without placing a block.
            if (hostElement == null || block.ElementTypeToPlace == string.Empty) { return; }

            //FamilyInstance is the only required type, for now.
            var elementToPlace = doc.GetElement(block.ElementTypeToPlace);
            // GetElement with a string looks up a UniqueId, so ElementTypeToPlace must hold one.
            // An unknown id gives null and nothing is placed.
            if (elementToPlace == null || hostElement == null) { return; }
            var familyType = elementToPlace as FamilySymbol;
            if (familyType == null) { return; }

            using (var transaction = new Transaction(doc))
            {
                try
                {
                    transaction.Start("Place Elements at Block Locations");
                    HelixUtilities.SetFailureHandling(transaction);
                    // Activation needs an open transaction and must precede NewFamilyInstance,
                    // which is why it comes after Start.
                    if (!familyType.IsActive)
                    {
                        familyType.Activate();
                    }

                    // The new instance takes the host wall's level.
                    var level = doc.GetElement(hostElement.LevelId) as Level;
                    var familyInstance = doc.Create.NewFamilyInstance(placedPoint, familyType, hostElement, level, StructuralType.NonStructural);
                    HelixUtilities.SetElementParametersFromMapping(familyInstance, block.ParameterSettings);

                    transaction.Commit();
                }
                catch (Exception)
                {
                    // Any failure undoes the partial placement and skips this block silently; the
                    // caller gets no signal.
                    transaction.RollBack();
                    return;
                }
            }
        }
    }
}
