/*
 * Each new element gets a transaction of its own, so a failure rolls back only that element and
 * elements committed earlier stay. A status is added to the list before its outcome is known and
 * is filled in afterwards.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RalveZo.Helix.Revit.Models;

namespace RalveZo.Helix.Revit
{
	public static partial class ModelBuilder
	{
		/// <summary>
		/// Walks the elements in model order. An element already tracked is reconciled with its
		/// Revit element; any other is built in a transaction of its own and tagged with the
		/// tracking fields that GetTrackedElementsByRevitDocument reads back. Ignored generic
		/// elements are skipped. One status is returned per element handled.
		/// </summary>
		public static List<HelixElementStatus> CreateNewHelixElements(
			Document doc,
			UIDocument uidoc,
			Dictionary<string, Element> trackedElements,
			List<IHelixElement> helixElements )
		{
			var statuses = new List<HelixElementStatus>();

			foreach (IHelixElement helixElement in helixElements)
			{
				// Ignored generic elements get no status at all.
				if (helixElement is HelixGenericElement genericElement && genericElement.ExportOption == ExportOption.Ignore)
				{
					continue;
				}

				var bimElement = helixElement as RalveZo.BIM.Element;
				// For anything that is not a BIM element, the category and the persistent id are
				// both written as empty.
				string category = bimElement?.Category.ToString() ?? "";
				var status = new HelixElementStatus
				{
					SketchupPersistentId = $"{bimElement?.PersistentId}",
					Category = category
				};
				statuses.Add( status );

				// The key is the same string stored in the entity field below, so an element built
				// on an earlier run is found and reconciled, not built twice.
				if (trackedElements.TryGetValue( helixElement.ExtensibleStorageRepresentation, out Element trackedElement ))
				{
					helixElement.Reconcile( trackedElement );
					status.Status = HelixCreationStatus.Success;
					status.Message = $"{category} Element is up to date.";
					status.RevitElementId = $"{trackedElement.Id}";
					continue;
				}

				using (Transaction t = HelixUtilities.SetFailureHandling( new Transaction( doc ) ))
				{
					try
					{
						t.Start( $"Helix Model Builder - Create {category}" );

						Element element = helixElement.ToRevit( uidoc, doc );
						if (element == null)
						{
							// The transaction is rolled back because ToRevit returned null, and
							// continue still disposes it through the using block.
							t.RollBack();
							status.Status = HelixCreationStatus.Failed;
							status.Message = $"{category} Element was not created.";
							continue;
						}

						// The tags are written inside the same transaction, so the element and its
						// tags commit or roll back together.
						element.SetSchemaEntity( new List<(string, string)>
						{
							( HelixExtensibleStorage.SketchupProjectFieldName, helixElement.ProjectId ),
							( HelixExtensibleStorage.SketchupEntityFieldName, helixElement.ExtensibleStorageRepresentation ),
							( HelixExtensibleStorage.RevitIdFieldName, element.UniqueId )
						} );

						if (t.Commit() == TransactionStatus.Committed)
						{
							status.Status = HelixCreationStatus.Success;
							status.Message = $"{category} Element is created.";
							status.RevitElementId = $"{element.Id}";
						}
						else
						{
							status.Status = HelixCreationStatus.Failed;
							status.Message = $"{category} Element was rolled back.";
						}
					}
					catch (Exception e)
					{
						// It is rolled back only if it is still open: it may have failed to start,
						// or it may already have ended in Commit.
						if (t.HasStarted() && !t.HasEnded())
						{
							t.RollBack();
						}
						status.Status = HelixCreationStatus.Failed;
						status.Message = e.Message;
					}
				}
			}

			return statuses;
		}
	}
}
