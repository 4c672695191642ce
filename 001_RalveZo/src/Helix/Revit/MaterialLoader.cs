using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using RalveZo.BIM;
using RalveZo.BIM.Materials;
using RalveZo.Helix.Revit.Models;
using Material = RalveZo.BIM.Materials.Material;

namespace RalveZo.Helix.Revit
{
	/// <summary>
	/// Static entry point that adds incoming materials to a Revit document and builds material
	/// mapping entries for them.
	/// </summary>
	public static class MaterialLoader
	{
		/// <summary>
		/// Returns two empty lists when there are no generic elements or every element is Ignore,
		/// so callers never receive null.
		/// </summary>
		public static (List<MappableSketchupEntity> Mapping, List<HelixElementStatus> Statuses) ProcessMaterials(
			Document doc, HelixModel helixModel, List<MappableSketchupEntity> mapping)
		{
			if (helixModel.GenericElements == null)
				return (Mapping: new List<MappableSketchupEntity>(), Statuses: new List<HelixElementStatus>());

			// reduce to elements that are not Ignore
			List<HelixGenericElement> validElements
				= helixModel.GenericElements.Where( e => e.ExportOption != ExportOption.Ignore ).ToList();

			// An all-Ignore model has nothing to import and ends here.
			if (validElements is null || !validElements.Any())
				return (Mapping: new List<MappableSketchupEntity>(), Statuses: new List<HelixElementStatus>());

			// get distinct material names
			List<Material> helixMaterials = validElements
				.SelectMany( e => e.PolygonMesh )
				.Where( m => m.FrontFaceMaterial != null )
				.Select( m => m.FrontFaceMaterial )
				.GroupBy( m => m.Name )
				.Select( g => g.First() )
				.ToList();

			// Materials must be created first so the collector in UpdateMaterialMapping finds the
			// new ones.
			var statuses = CreateRevitMaterials(doc, helixMaterials);
			var updatedMapping = UpdateMaterialMapping(doc, mapping, helixMaterials);

			return (Mapping: updatedMapping, Statuses: statuses);
		}

		static List<HelixElementStatus> CreateRevitMaterials(Document doc, List<Material> helixMaterials)
		{
			List<HelixElementStatus> statuses = new List<HelixElementStatus>();

			// filter out materials that already exist in the Revit document
			List<Material> materialsToCreate = new List<Material>();

			List<Autodesk.Revit.DB.Material> existingMaterials
				= new FilteredElementCollector( doc )
					.OfClass( typeof( Autodesk.Revit.DB.Material ) )
					.Cast<Autodesk.Revit.DB.Material>()
					.ToList();

			// Names are compared exactly, including case, against the DXF-safe form of each
			// incoming name; matches are skipped and get no status entry.
			List<string> existingNames = existingMaterials.Select( m => m.Name ).ToList();

			foreach (var helixMaterial in helixMaterials)
			{
				if (existingNames.Contains( HelixUtilities.NameDxfSafe( helixMaterial.Name ) ))
					continue;

				materialsToCreate.Add( helixMaterial );
			}

			// Returns before any transaction is opened when nothing needs to be created.
			if (!materialsToCreate.Any())
				return statuses;

			// get existing material appearance asset elements
			Dictionary<string, AppearanceAssetElement> existingAppearanceAssets
				= new Dictionary<string, AppearanceAssetElement>();

			List<AppearanceAssetElement> assetElements = new FilteredElementCollector( doc )
				.OfClass( typeof( AppearanceAssetElement ) )
				.Cast<AppearanceAssetElement>()
				.ToList();

			foreach (var asset in assetElements)
			{
				// The first asset found for each name is kept and later ones are ignored.
				if (!existingAppearanceAssets.ContainsKey( asset.Name ))
				{
					existingAppearanceAssets.Add( asset.Name, asset );
				}
			}

			// create materials
			using (Transaction t = HelixUtilities.SetFailureHandling( new Transaction( doc, "Create Revit Materials" ) ))
			{
				t.Start();

				foreach (Material helixMaterial in materialsToCreate)
				{
					ElementId materialId = null;
					try
					{
						// name safe
						string name = HelixUtilities.NameDxfSafe( helixMaterial.Name );

						// CREATE Revit Material
						materialId = Autodesk.Revit.DB.Material.Create( doc, name );
						Autodesk.Revit.DB.Material revitMaterial = doc.GetElement( materialId ) as Autodesk.Revit.DB.Material;

						// set color / transparency
						revitMaterial.Color = helixMaterial.GetRevitColor();
						revitMaterial.Transparency = helixMaterial.GetRevitTransparency();

						// create appearance asset
						AppearanceAssetElement assetElement = null;
						// An asset that already carries the target name is reused instead of
						// creating a second one with the same name.
						if (existingAppearanceAssets.TryGetValue( name, out AppearanceAssetElement existingAsset ))
						{
							// Asset with same name already exists, we can re-use it for new material
							assetElement = existingAsset;
							revitMaterial.AppearanceAssetId = assetElement.Id;
						}
						else
						{
							// A new asset is copied from "Generic" and then adjusted by
							// UpdateAppearanceAsset below.
							if (existingAppearanceAssets.TryGetValue( "Generic", out AppearanceAssetElement defaultAsset ))
							{
								// Use "Generic" asset as a base for the new one
								assetElement = AppearanceAssetElement.Create(
									doc,
									name,
									defaultAsset.GetRenderingAsset() );
							}
							else
							{
								// if there is no "Generic" asset in the document for some reason, we can assume that at least some materials already exist in the document,
								// in which case, we copy an appearance asset element from a first valid one we encounter.
								Autodesk.Revit.DB.Material baseMaterial = existingMaterials.FirstOrDefault( m => m.AppearanceAssetId != ElementId.InvalidElementId );
								var existingRevitAssetElement = doc.GetElement( baseMaterial.AppearanceAssetId ) as AppearanceAssetElement;
								assetElement = AppearanceAssetElement.Create(
									doc,
									name,
									existingRevitAssetElement.GetRenderingAsset() );
							}

							revitMaterial.AppearanceAssetId = assetElement.Id;
						}

						// Colour and transparency are passed again so the rendering asset matches
						// the material's shading values.
						HelixUtilities.UpdateAppearanceAsset(
							doc,
							revitMaterial,
							helixMaterial.TexturePath,
							helixMaterial.TextureWidth,
							helixMaterial.TextureHeight,
							helixMaterial.GetRevitColor(),
							helixMaterial.GetRevitTransparency() );

						// Reported only once the appearance is set, so a material gets one status.
						statuses.Add( new HelixElementStatus
						{
							Status = HelixCreationStatus.Success,
							Message = "Material Element is created.",
							RevitElementId = $"{revitMaterial.Id}",
							SketchupPersistentId = helixMaterial.Name ?? "",
							Category = "Material"
						} );
					}
					catch (Exception)
					{
						// A failed entry carries the material's id when the material itself was
						// created.
						statuses.Add( new HelixElementStatus()
						{
							Status = HelixCreationStatus.Failed,
							Message = "Material Element was not created.",
							RevitElementId = materialId?.ToString(),
							SketchupPersistentId = helixMaterial.Name ?? "",
							Category = "Material"
						} );
					}
				}

				t.Commit();
			}

			return statuses;
		}

		/// <summary>
		/// Processes each mapping for material
		/// </summary>
		static List<MappableSketchupEntity> UpdateMaterialMapping(
			Document doc,
			List<MappableSketchupEntity> mapping, List<Material> allDxfMaterials)
		{
			// Collected after creation, so this list includes the materials just added.
			List<Autodesk.Revit.DB.Material> allRevitMaterials = new FilteredElementCollector( doc )
				.OfClass( typeof( Autodesk.Revit.DB.Material ) )
				.Cast<Autodesk.Revit.DB.Material>().ToList();

			// Keys are lower-cased so Revit names match incoming names regardless of case; names
			// that meet on one key keep the first material.
			Dictionary<string, Material> dxfMaterialsDictionary = allDxfMaterials
				.GroupBy( m => HelixUtilities.NameDxfSafe( m.Name ).ToLower() )
				.ToDictionary( g => g.Key, g => g.First() );

			var mappableAdditions = new List<MappableSketchupEntity>();

			// Only Revit materials whose name matches an incoming material are considered.
			var revitMaterialsValid = allRevitMaterials
				.Where( m => dxfMaterialsDictionary.ContainsKey( m.Name.ToLower() ) ).ToList();

			// Only unmapped material entries are indexed, and they are used to skip materials the
			// mapping already lists.
			var mappingDictionary = mapping
				.Where( m => m.EntityType == MappableSketchupEntityType.Material )
				.Where( m => m.MappedBy == HelixMappedBy.Unmapped )
				.GroupBy( x => HelixUtilities.NameDxfSafe( x.EntityName ).ToLower() )
				.ToDictionary( g => g.Key, g => g.First() );

			foreach (Autodesk.Revit.DB.Material revitMaterial in revitMaterialsValid)
			{
				if (mappingDictionary.ContainsKey( revitMaterial.Name.ToLower() ))
				{
					continue;
				}

				mappableAdditions.Add( new MappableSketchupEntity()
				{
					EntityName = revitMaterial.Name,
					EntityType = MappableSketchupEntityType.Material,
					MappedBy = HelixMappedBy.Unmapped,
					PersistentId = revitMaterial.Name,
					MappedTo = new MappedTo()
					{
						FamilyName = revitMaterial.Name
						,
						ElementId = revitMaterial.Id.IntegerValue,
						MappableCategory = "Materials"
					}
				} );
			}

			// Only the new entries are returned, not the incoming mapping merged with them.
			return mappableAdditions;
		}

		public static Color GetRevitColor(this Material material)
		{
			// Falls back to white when fewer than three channels are present.
			if (material.Color == null || material.Color.Count < 3)
			{
				return new Color( 255, 255, 255 );
			}

			try
			{
				var rgb = material.Color;
				// A channel outside 0–255 makes Convert.ToByte throw, and the catch below returns
				// white.
				byte red = Convert.ToByte( rgb[0] );
				byte green = Convert.ToByte( rgb[1] );
				byte blue = Convert.ToByte( rgb[2] );

				return new Color( red, green, blue );
			}
			catch
			{
				return new Color( 255, 255, 255 );
			}
		}

		/// <summary>
		/// The fourth colour channel is alpha on a 0–255 scale, and it is inverted into Revit's
		/// 0–100 transparency where 0 means opaque.
		/// </summary>
		public static int GetRevitTransparency(this Material material)
		{
			if (material.Color == null || material.Color.Count < 4)
				return 0;

			try
			{
				// For example, alpha 255 gives 0, alpha 0 gives 100, and alpha 128 gives 49.8,
				// which the cast truncates to 49.
				var opacity = 100 - (material.Color[3] / 255d) * 100; //reverse maping
				return (int)opacity;
			}
			catch { }

			return 0;
		}
	}
}
