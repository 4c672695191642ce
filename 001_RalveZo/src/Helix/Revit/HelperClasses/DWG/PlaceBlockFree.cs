using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using RalveZo.Helix.Revit.Exceptions;
using RalveZo.Helix.Revit.Models.DWG;

namespace RalveZo.Helix.Revit.HelperClasses.DWG
{
    public class PlaceBlockFree : PlaceBlockBase
    {
        /// <summary>
        /// The transform is applied to every block's placement point.
        /// </summary>
        public PlaceBlockFree(Document doc, Transform transform) : base(doc, transform) { }

        public override void Place(DWGBlock block)
        {
            // Returns without opening a transaction when the block's type id does not resolve to a
            // family symbol, so nothing is placed.
            if (!(doc.GetElement(block.ElementTypeToPlace) is FamilySymbol symbol))
                return;

            using (var tran = new Transaction(doc))
            {
                // The rotation axis is vertical through the transformed point, so the element
                // turns in plan without moving.
                try
                {
                    //Start a new transaction
                    tran.Start("Place Elements at Block Locations");
                    HelixUtilities.SetFailureHandling(tran);

                    //Ensure that the family symbol is active
                    if (!symbol.IsActive)
                        symbol.Activate();

                    //Get the current view's level
                    Level level = doc.ActiveView.GenLevel;
                    // Views with no associated level have a null GenLevel; this exception is
                    // caught below and rolls back the transaction.
                    if (level == null)
                        throw new HelixException("Can't place block in this view. Switch to a plan view and try again.");

                    //Get the new placement point
                    var placePoint = transform.OfPoint(block.PlacementPoint);

                    //Place the element
                    var newInstance = doc.Create.NewFamilyInstance(placePoint, symbol, level, StructuralType.NonStructural);

                    //Set the element's parameters
                    HelixUtilities.SetElementParametersFromMapping(newInstance, block.ParameterSettings);

                    //Create a line to rotate the element on
                    var line = Line.CreateUnbound(placePoint, XYZ.BasisZ);

                    //Rotate the element at the placed location
                    newInstance.Location.Rotate(line, block.RotationAngle);

                    //Commit the transaction
                    tran.Commit();
                }
                catch (System.Exception)
                {
                    //If anything goes wrong, roll back the transaction
                    tran.RollBack();
                }
            }
        }
    }
}
