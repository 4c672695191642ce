/*
 * Brings a Revit document in line with an incoming model in a fixed order: collect the tracked
 * elements and families for the model's project, strip tracking from elements whose stored unique
 * id no longer matches, delete tracked items whose key is absent from the incoming model, then
 * hand what remains to CreateNewHelixElements. One dictionary of tracked elements passes through
 * every step, and the delete step removes the keys of elements it invalidated, so creation sees
 * only what survived.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalveZo.BIM;
using Element = Autodesk.Revit.DB.Element;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using RalveZo.Helix.Revit.Models;

namespace RalveZo.Helix.Revit
{
	public static partial class ModelBuilder
	{
		public static List<HelixElementStatus> SyncModel(
			Document doc,
			UIDocument uidoc,
			HelixModel helixModel )
		{
			// The project id comes from the first incoming element that has one; if none has one
			// it is null, and only elements whose stored project id equals null pass the project
			// filter.
			var trackedElements
				= GetTrackedElementsByRevitDocument(
					doc,
					helixModel.HelixElements.FirstOrDefault( e => e.ProjectId != null )?.ProjectId );
			ClearInvalidHelixElements(doc, trackedElements.Values.ToList());
			DeleteRemovedOrUpdatedHelixElements(doc, trackedElements, helixModel.HelixElements);
			return CreateNewHelixElements(doc, uidoc, trackedElements, helixModel.HelixElements);
		}

		public static Dictionary<string, Element> GetTrackedElementsByRevitDocument(Document doc, string projectId)
		{
			// Filter Revit Doc by undeleted elements that are from HELIX categories
			FilteredElementCollector helixElementCollector = new FilteredElementCollector(doc)
				.WhereElementIsNotElementType()
				.WherePasses(
					new ElementMulticategoryFilter(
						new List<BuiltInCategory>()
						{
							BuiltInCategory.OST_Levels,
							BuiltInCategory.OST_Walls,
							BuiltInCategory.OST_Roofs,
							BuiltInCategory.OST_Floors,
							BuiltInCategory.OST_Windows,
							BuiltInCategory.OST_Doors,
							BuiltInCategory.OST_Ceilings,
							BuiltInCategory.OST_GenericModel,
							BuiltInCategory.OST_Topography,
							BuiltInCategory.OST_PipeCurves,
							BuiltInCategory.OST_Casework,
							BuiltInCategory.OST_Furniture,
							BuiltInCategory.OST_FurnitureSystems,
							BuiltInCategory.OST_MechanicalEquipment,
							BuiltInCategory.OST_StairsRailing,
							BuiltInCategory.OST_Planting,
							BuiltInCategory.OST_Ramps,
							BuiltInCategory.OST_Stairs,
							BuiltInCategory.OST_Site,
							BuiltInCategory.OST_LightingFixtures,
							BuiltInCategory.OST_PlumbingFixtures,
							BuiltInCategory.OST_SpecialityEquipment,
							BuiltInCategory.OST_Columns,
							BuiltInCategory.OST_Entourage,
						} ) );

			var allValidRevitElements = helixElementCollector
				// HELIX Signature Revit Element extensible storage AND not deleted
				.Where( element => element.IsTrackedByHelix() )
				.Where( e => e.UniqueId == e.GetRevitUniqueIdSchemaField() )
				.Where( e => projectId == e.GetSketchupProjectIdSchemaField() )
				.ToList();

			// Families are added with no unique-id or project check; Distinct drops a family that
			// several of its symbols would otherwise add again.
			allValidRevitElements.AddRange(
				new FilteredElementCollector( doc )
					.OfClass( typeof( FamilySymbol ) )
					.ToElements()
					.Cast<FamilySymbol>()
					.Select( s => s.Family )
					.Distinct()
					.Where( f => f.IsTrackedByHelix() )
					.Cast<Element>()
					.ToList() );

			// Delete compares these keys with each incoming element's
			// ExtensibleStorageRepresentation, so keys and those strings must use one format.
			return HelixUtilities.LookupByTrackedElements( allValidRevitElements );
		}

		public static void ClearInvalidHelixElements( Document doc, List<Element> elements )
		{
			// ensure we don't hold onto any invalid tracked elements.
			// this could occur if our last sync was interrupted, and the 
			// element ids between the DB and the client don't match.
			using (Transaction t = new Transaction( doc ))
			{
				t.Start( "Helix Model Builder - Unlink Elements" );

				foreach (Element element in elements)
				{
					// The element itself stays in the document and in the caller's dictionary;
					// only its tracking storage is removed.
					if (element.UniqueId != element.GetRevitUniqueIdSchemaField())
					{
						element.RemoveHelixTracking();
					}
				}

				t.Commit();
			}

			Analytics.TriggerEvent( HelixApp.Instance, "Load Model Events", "Remove Invalid Elements - Completed" );
		}

		public static void DeleteRemovedOrUpdatedHelixElements(
			Document doc,
			Dictionary<string, Element> trackedElements,
			List<IHelixElement> helixModelElements )
		{
			Analytics.TriggerEvent( HelixApp.Instance, "Load Model Events", "Delete Removed/Update Elements - Started" );

			using (Transaction t = new Transaction( doc ))
			{
				t.Start( "Helix Model Builder - Remove Updated Elements" );

				List<string> guids = helixModelElements
					.Select( e => e.ExtensibleStorageRepresentation )
					.ToList();

				// Generic elements set to Ignore add no family key, so a tracked family whose key
				// comes only from such elements is deleted below.
				List<string> familyGuids = helixModelElements
					.Where( e => e is HelixGenericElement && (e as HelixGenericElement).ExportOption != ExportOption.Ignore )
					.Cast<HelixGenericElement>()
					.Select( e => e.FamilyExtensibleStorageRepresentation )
					.ToList();

				guids.AddRange( familyGuids );

				// Any tracked key not in the incoming list is deleted, so an element dropped from
				// the model is removed from Revit.
				foreach (string key in trackedElements.Keys)
				{
					if (guids.Contains( key ))
					{
						continue;
					}

					Element element = trackedElements[key];
					// An element can already be invalid here, for example an instance that went
					// when its family was deleted earlier in this loop.
					if (!element.IsValidObject)
					{
						continue;
					}

					doc.Delete( element.Id );
				}

				t.Commit();

				// remove invalid elements from dictionary
				foreach (string key in trackedElements.Keys.Where( k => !trackedElements[k].IsValidObject ).ToList())
				{
					trackedElements.Remove( key );
				}
			}

			Analytics.TriggerEvent( HelixApp.Instance, "Load Model Events", "Delete Removed/Update Elements - Completed" );
		}
	}
}
