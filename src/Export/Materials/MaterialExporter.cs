/*
 * Turns appearance assets into MaterialData records for export. LoadAppearanceMaterial resolves
 * placeholder assets against the application's appearance library, then ImportAppearance works out
 * the asset's schema with GetMaterialCategory and sends it to a reader through the
 * readAssetMethods table. After the reader runs, ImportAppearance sets the name, description,
 * keywords and, if still blank, a guessed surface type. The Ceramic and Concrete readers here
 * start from ImportFromRenderMaterial and then add a schema-specific albedo, normal map,
 * roughness, reflectivity and keywords. The constructor must fill both lookup collections before
 * any import runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using ElraLor.Abstractions;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Visual;
using Microsoft.Extensions.Logging;

namespace ElraLor.LiveSync.Revit.Export.Materials
{
	public partial class MaterialExporter
	{
		private readonly ILogger<MaterialExporter> logger;
		private readonly ITextureFileFinder fileFinder;

		/// <summary>
		/// Keyed by schema name with any "Schema" suffix removed; a name with no entry makes
		/// ImportAppearance fall back to an empty MaterialData.
		/// </summary>
		private readonly Dictionary<string, Func<Asset, MaterialData>> readAssetMethods;
		/// <summary>
		/// Checked in order, and the first property present on the asset decides the schema, so the
		/// order of entries matters.
		/// </summary>
		private readonly List<(string PropertyName, string SchemaName)> schemaDetectionFallbackProperties;

		/// <summary>
		/// Returns null when the bitmap path is missing or empty. Scale comes from the inverse of
		/// the real-world size, so a size of 0.5 gives ScaleU 2. Rotation is converted from degrees
		/// to radians, so 90 becomes π/2.
		/// </summary>
		private NormalTextureData GetBumpMap(Asset asset)
		{
			var pathValue = asset.Get(BumpMap.BumpmapBitmap)?.AsString() ?? string.Empty;
			if (pathValue == "")
			{
				return null;
			}

			var depthAsset = asset.Get(BumpMap.BumpmapDepth);
			// With no depth property, depth defaults to the same 1/12 as the default size, which
			// gives a relative height of 1.
			var depth = depthAsset != null ? depthAsset.AsDistance() : (1.0 / 12.0);
			var amountAsset = asset.Get(BumpMap.BumpmapNormalScale);
			var amount = amountAsset != null ? amountAsset.AsDouble() : 1.0;

			var typeAsset = asset.Get(BumpMap.BumpmapType);
			var type = typeAsset != null ? typeAsset.AsEnum<BumpmapType>() : BumpmapType.HeightMap;

			var scaleU = asset.Get("texture_UScale", "bumpmap_UScale")?.AsDouble();
			var scaleV = asset.Get("texture_VScale", "bumpmap_VScale")?.AsDouble();
			var scale = asset.Get("texture_UVScale")?.AsDouble();

			var wAngle = asset.Get(BumpMap.TextureWAngle, "bumpmap_WAngle")?.AsDouble() ?? 0.0;

			var offsetU = asset.Get("texture_UOffset", "bumpmap_UOffset")?.AsDouble();
			var offsetV = asset.Get("texture_VOffset", "bumpmap_VOffset")?.AsDouble();

			var sizeAsset = asset.Get(BumpMap.TextureRealWorldScaleX, "bumpmap_RealWorldScaleX");
			var sizeX = sizeAsset != null ? sizeAsset.AsDistance() : (1.0 / 12.0);
			var sizeY = asset.Get(BumpMap.TextureRealWorldScaleY, "bumpmap_RealWorldScaleY")?.AsDistance() ?? (1.0 / 12.0);
			var px = asset.Get(BumpMap.TextureRealWorldOffsetX, "bumpmap_RealWorldOffsetX")?.AsDistance() ?? 0.0;
			var py = asset.Get(BumpMap.TextureRealWorldOffsetY, "bumpmap_RealWorldOffsetY")?.AsDistance() ?? 0.0;

			var repeatU = asset.Get(BumpMap.TextureURepeat, "bumpmap_URepeat")?.AsBoolean();
			var repeatV = asset.Get(BumpMap.TextureVRepeat, "bumpmap_VRepeat")?.AsBoolean();

			var path = fileFinder.FixTexturePath(pathValue);

			var transformation = new TextureTransformation
			{
				ScaleU = 1.0 / sizeX,
				ScaleV = 1.0 / sizeY,
				OffsetU = px,
				OffsetV = py,
				RotationAngle = (wAngle / 180.0) * Math.PI
			};

			return new NormalTextureData
			{
				Path = path,
				Transformation = transformation,
				IsHeightMap = type == BumpmapType.HeightMap,
				Amount = type == BumpmapType.HeightMap ? 1.0 : amount,
				RelativeHeight = new Vector2((float)(depth / sizeX), (float)(depth / sizeY)),
			};
		}

		/// <summary>
		/// Builds on the generic render-material result and its tint, then overrides albedo, normal
		/// map and reflectance from ceramic settings.
		/// </summary>
		private MaterialData ImportFromAssetCeramic(Asset appearance)
		{
			var material = ImportFromRenderMaterial(appearance, out var tint);
			var appearanceData = material.Appearance;

			var type = appearance.Get(Ceramic.CeramicType)?.AsEnum<CeramicType>() ?? CeramicType.Porcelain;
			var colorByObject = appearance.Get(Ceramic.CeramicColorByObject)?.AsBoolean();

			// When no colour or texture can be read, the albedo falls back to white.
			var (color, colorTexture) = GetColorOrTexture(appearance.Get(Ceramic.CeramicColor)) ?? (Vector3.One, null);
			var application = appearance.Get(Ceramic.CeramicApplication)?.AsEnum<CeramicApplicationType>() ?? CeramicApplicationType.HighGlossy;


			var bumpType = appearance.Get(Ceramic.CeramicBump)?.AsEnum<CeramicBumpType>() ?? CeramicBumpType.None;
			// A bump texture is read only for the Custom bump type; other bump types give no bump
			// map here.
			var bumpTexture = bumpType == CeramicBumpType.Custom ? GetTexture(appearance.Get(Ceramic.CeramicBumpMap)) : null;
			var bumpAmount = appearance.Get(Ceramic.CeramicBumpAmount)?.AsDouble() ?? 0.05;

			NormalTextureData bump = null;
			if (bumpTexture != null)
			{
				bump = new NormalTextureData
				{
					Path = bumpTexture.Path,
					Transformation = bumpTexture.Transformation,
					Brightness = bumpTexture.Brightness,
					Invert = bumpTexture.Invert,
					IsHeightMap = true,
					Amount = bumpAmount
				};
			}

			var pattern = appearance.Get(Ceramic.CeramicPattern)?.AsEnum<CeramicPatternType>() ?? CeramicPatternType.None;
			var patternTexture = pattern == CeramicPatternType.Custom ? GetTexture(appearance.Get(Ceramic.CeramicPatternMap)) : null;
			var patternAmount = appearance.Get(Ceramic.CeramicPatternAmount)?.AsDouble() ?? 0.25;

			NormalTextureData patternNormalMap = null;
			if (patternTexture != null)
			{
				patternNormalMap = new NormalTextureData
				{
					Path = patternTexture.Path,
					Transformation = patternTexture.Transformation,
					Brightness = patternTexture.Brightness,
					Invert = patternTexture.Invert,
					IsHeightMap = true,
					Amount = patternAmount * 0.5,
				};
			}

			appearanceData.SurfaceType = LiveSyncNET.MaterialAsset.TypeCeramic;

			// A colour texture takes the place of the flat colour, so only one of AlbedoMap and
			// AlbedoColor is set here.
			if (colorTexture != null)
			{
				appearanceData.AlbedoMap = ToTextureDeclaration(colorTexture, false);
			}
			else
			{
				appearanceData.AlbedoColor = color;
			}

			ApplyTintToAlbedo(appearanceData, tint);

			// Only one normal map is set, and a custom pattern takes priority over a custom bump
			// when both exist.
			SetNormalMap(appearanceData, patternNormalMap ?? bump);

			// Roughness is the inverse of glossiness, so 0.9 gives 0.1. If the (type, application)
			// pair is not in the table, the values from ImportFromRenderMaterial stay as they are.
			if (CeramicProperties.TryGetValue((type, application), out var ceramicProperties))
			{
				appearanceData.Roughness = 1 - ceramicProperties.Glossiness;
				SetReflectivity(appearanceData, ceramicProperties.Reflectance, ceramicProperties.ReflectivityAt90Deg);
			}

			if (type == CeramicType.Porcelain)
			{
				material.AddKeyword("porcelain");
			}

			switch (application)
			{
				case CeramicApplicationType.HighGlossy:
					material.AddKeyword("glazed");
					break;
				case CeramicApplicationType.Satin:
					material.AddKeyword("satin");
					break;
				case CeramicApplicationType.Matte:
					material.AddKeyword("matte");
					break;
			}
			return material;
		}

		/// <summary>
		/// Follows the same steps as the ceramic reader, but the normal map depends on the finish,
		/// and a custom brightness mode can add a reflectivity map.
		/// </summary>
		private MaterialData ImportFromAssetConcrete(Asset appearance)
		{
			var material = ImportFromRenderMaterial(appearance, out var tint);
			var appearanceData = material.Appearance;

			var finish = appearance.Get(Concrete.ConcreteFinish)?.AsEnum<ConcreteFinishType>() ?? ConcreteFinishType.Straight;
			var bumpAmount = appearance.Get(Concrete.ConcreteBumpAmount)?.AsDouble() ?? 1.0;
			// The bump height is half the bump amount, so the default of 1.0 gives 0.5.
			var bump = GetHeightTexture(appearance.Get(Concrete.ConcreteBumpMap), bumpAmount / 2);

			var sealant = appearance.Get(Concrete.ConcreteSealant)?.AsEnum<ConcreteSealantType>() ?? ConcreteSealantType.None;

			var colorByObject = appearance.Get("concrete_color_by_object")?.AsBoolean();

			// Falls back to a mid grey of 0.471 on each channel when no colour is readable.
			var (color, colorTexture) = GetColorOrTexture(appearance.Get(Concrete.ConcreteColor)) ?? (new Vector3(0.471f), null);
			var brightness = appearance.Get(Concrete.ConcreteBrightmode)?.AsEnum<ConcreteBrightmodeType>() ?? ConcreteBrightmodeType.Automatic;
			var reflectivenessMap = GetTexture(appearance.Get(Concrete.ConcreteBmMap));

			var hasProperties = ConcreteProperties.TryGetValue((finish, sealant), out var concreteProperties);

			appearanceData.SurfaceType = LiveSyncNET.MaterialAsset.TypeConcrete;

			if (colorTexture != null)
			{
				appearanceData.AlbedoMap = ToTextureDeclaration(colorTexture, false);
			}
			else
			{
				appearanceData.AlbedoColor = color;
			}

			ApplyTintToAlbedo(appearanceData, tint);

			// Straight and Curved finishes use the broom textures named on the asset, and Custom
			// uses the asset's own bump map. Smooth and Polished get no normal map here.
			switch (finish)
			{
				case ConcreteFinishType.Straight:
					SetNormalMap(appearanceData, new NormalTextureData
					{
						IsHeightMap = true,
						Amount = hasProperties ? concreteProperties.Tiling.Value / 100 : 1,
						Path = fileFinder.FixTexturePath(appearance.Get("broom_straight")?.AsString()),
						Transformation = TextureTransformation.Identity,
					});
					break;
				case ConcreteFinishType.Curved:
					SetNormalMap(appearanceData, new NormalTextureData
					{
						IsHeightMap = true,
						Amount = hasProperties ? concreteProperties.Tiling.Value / 100 : 1,
						Path = fileFinder.FixTexturePath(appearance.Get("broom_curved")?.AsString()),
						Transformation = TextureTransformation.Identity,
					});
					break;
				case ConcreteFinishType.Custom:
					SetNormalMap(appearanceData, bump);
					break;
			}

			if (hasProperties)
			{
				appearanceData.Roughness = 1 - concreteProperties.Glossiness;
				SetReflectivity(appearanceData, concreteProperties.Reflectance, concreteProperties.ReflectivityAt90Deg);
			}

			// This runs after SetReflectivity, so a custom map replaces the scalar value.
			// Reflectiveness is cleared so that only the map applies.
			if (brightness == ConcreteBrightmodeType.Custom)
			{
				appearanceData.ReflectivityMap = ToTextureDeclaration(reflectivenessMap, true);
				appearanceData.Reflectiveness = null;
			}

			switch (sealant)
			{
				case ConcreteSealantType.Epoxy:
					material.AddKeyword("sealant-epoxy");
					break;
				case ConcreteSealantType.Acrylic:
					material.AddKeyword("sealant-acrylic");
					break;
			}

			switch (finish)
			{
				case ConcreteFinishType.Straight:
					material.AddKeyword("broom-straight");
					break;
				case ConcreteFinishType.Curved:
					material.AddKeyword("broom-curved");
					break;
				case ConcreteFinishType.Smooth:
					material.AddKeyword("smoothed");
					break;
				case ConcreteFinishType.Polished:
					material.AddKeyword("polished");
					break;
			}

			return material;
		}
		
		/// <summary>
		/// The fallback list has no Prism entries, so the Prism readers are reached only when the
		/// asset names its base schema.
		/// </summary>
		public MaterialExporter(ILogger<MaterialExporter> logger, ITextureFileFinder fileFinder)
		{
			this.logger = logger;
			this.fileFinder = fileFinder;

			schemaDetectionFallbackProperties = new List<(string, string)>(14)
			{
				("generic_diffuse", "Generic"),
				("glazing_transmittance_color", "Glazing"),
				("masonrycmu_color", "MasonryCMU"),
				("hardwood_color", "Hardwood"),
				("ceramic_color", "Ceramic"),
				("concrete_color", "Concrete"),
				("metal_color", "Metal"),
				("metallicpaint_base_color", "MetallicPaint"),
				("plasticvinyl_color", "PlasticVinyl"),
				("solidglass_transmittance", "SolidGlass"),
				("stone_color", "Stone"),
				("wallpaint_color", "WallPaint"),
				("water_tint_color", "Water"),
				("mirror_tintcolor", "Mirror"),
			};

			readAssetMethods = new Dictionary<string, Func<Asset, MaterialData>>
			{
				{ "Generic", ImportFromAssetGeneric },
				{ "Glazing", ImportFromAssetGlazing },
				{ "MasonryCMU", ImportFromAssetMasonry },
				{ "Hardwood", ImportFromAssetHardwood },
				{ "Ceramic", ImportFromAssetCeramic },
				{ "Concrete", ImportFromAssetConcrete },
				{ "Metal", ImportFromAssetMetal },
				{ "MetallicPaint", ImportFromAssetMetallicPaint },
				{ "PlasticVinyl", ImportFromAssetPlasticVinyl },
				{ "SolidGlass", ImportFromAssetSolidGlass },
				{ "Stone", ImportFromAssetStone },
				{ "WallPaint", ImportFromAssetWallPaint },
				{ "Water", ImportFromAssetWater },
				{ "Mirror", ImportFromAssetMirror },
				{ "PrismLayered", ImportFromPrismLayered },
				{ "PrismMetal", ImportFromPrismMetal },
				{ "PrismOpaque", ImportFromPrismOpaque },
				{ "PrismTransparent", ImportFromPrismTransparent },
				{ "PrismWood", ImportFromPrismWood },
				{ "PrismGlazing", ImportFromPrismGlazing },
			};
		}

		/// <summary>
		/// Uses only the category's line colour as the albedo; no other appearance values are set.
		/// </summary>
		public MaterialData LoadEdgeMaterial(Category category)
		{
			return new MaterialData
			{
				Name = "Edge material for " + category.Name,
				Appearance = new MaterialAppearance
				{
					AlbedoColor = category.LineColor.ToVector(),
				}
			};
		}

		/// <summary>
		/// A null asset gives a material that has only its name. Material.Color is used as the
		/// albedo only when the reader set neither a colour nor a map and the colour is valid.
		/// </summary>
		public MaterialData LoadAppearanceMaterial(Asset? asset, Material material, Document document)
		{
			var materialData = asset != null
				? ImportMaterialFromAppearance(asset, material, document)
				: new MaterialData {Name = material.Name, Appearance = new MaterialAppearance()};

			if (!materialData.Appearance.AlbedoColor.HasValue
				&& materialData.Appearance.AlbedoMap == null
				&& material.Color.IsValid)
			{
				materialData.Appearance.AlbedoColor = material.Color.ToVector();
			}

			// Materials from linked documents get the document title as a suffix, for example
			// "Brick (Site)", so names stay apart across links.
			materialData.FullName = document.IsLinked ? materialData.Name + " (" + document.Title + ")" : materialData.Name;
			return materialData;
		}


		public MaterialData LoadDecalMaterial(Asset asset, ElementType assetType, Document document)
		{
			var materialData = ImportFromAssetDecalAppearance(asset);
			// When the element type has no name, the element id is used instead, for example
			// "Decal 1234".
			materialData.Name = assetType.Name ?? $"Decal {assetType.Id.Value()}";
			materialData.FullName = document.IsLinked ? materialData.Name + " (" + document.Title + ")" : materialData.Name;
			return materialData;
		}
		
		private MaterialData ImportMaterialFromAppearance(Asset appearance, Material revitMaterial, Document document)
		{
			// An asset with at most one property is replaced by the first library appearance with
			// the same name. If no name matches, the original asset is used.
			if (appearance.Size <= 1)
			{
				// this is a replacement for library asset
				foreach (var appearanceAsset in document.Application.GetAssets(AssetType.Appearance))
				{
					if (appearanceAsset == null)
					{
						continue;
					}

					if (appearanceAsset.Name == appearance.Name)
					{
						appearance = appearanceAsset;
						break;
					}
				}
			}

			return ImportAppearance(appearance, revitMaterial.Name);
		}

		/// <summary>
		/// The name passed in always overwrites any name the reader set.
		/// </summary>
		private MaterialData ImportAppearance(Asset appearance, string name)
		{
			var appearanceKind = GetMaterialCategory(appearance);

			readAssetMethods.TryGetValue(appearanceKind, out var readAssetMethod);
			var result = readAssetMethod?.Invoke(appearance) ?? new MaterialData {Appearance = new MaterialAppearance()};

			result.Name = name;
			result.Description = appearance.Get("description")?.AsString();

			var keywords = Enumerable.Empty<string>();
			// Values from both "keywords" and "keyword" are split on ':' and merged without
			// duplicates, so "wood:oak" and "oak:floor" give wood, oak and floor.
			foreach (var keywordName in new[] {"keywords", "keyword"})
			{
				var keyword = appearance.Get(keywordName)?.AsString();
				if (keyword != null)
				{
					keywords = keywords.Union(keyword.Split(':'));
				}
			}

			// Inserting at index 0 puts asset keywords before the ones the reader added, such as
			// "glazed". Empty entries from doubled separators are dropped.
			result.Keywords.InsertRange(0, keywords.Where(s => !string.IsNullOrEmpty(s)));

			// A surface type is guessed only when the reader left it blank.
			if (string.IsNullOrWhiteSpace(result.Appearance.SurfaceType))
			{
				result.Appearance.SurfaceType = GuessSurfaceType(result);
			}

			return result;
		}

		private string GetMaterialCategory(AssetProperties appearance)
		{
			var schemaName = appearance.Get(SchemaCommon.BaseSchema)?.AsString();
			if (schemaName != null)
			{
				if (schemaName.EndsWith("Schema"))
				{
					// Removes the six-character "Schema" suffix, so "CeramicSchema" becomes
					// "Ceramic". A name without the suffix is returned as it is.
					schemaName = schemaName.Substring(0, schemaName.Length - 6);
				}

				return schemaName;
			}

			foreach (var property in schemaDetectionFallbackProperties)
			{
				if (appearance.Get(property.PropertyName) != null)
				{
					return property.SchemaName;
				}
			}

			// Reached when there is no base schema and no fallback property is present.
			return "Generic";
		}
	}
}
