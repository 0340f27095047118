/*
 * Builds the exported MaterialData for Revit wall-paint and water appearance assets. Both methods
 * start from ImportFromRenderMaterial, which returns the base result and a tint. They then choose
 * either an albedo texture or an albedo color from the asset, with defaults when a property is
 * absent. ApplyTintToAlbedo runs only after that choice. Last, they add search keywords. Wall
 * paint takes roughness and reflectivity from WallPaintProperties. Water sets its surface type and
 * alpha, and takes fixed colors from WaterColors.
 */
#region Usings

using Autodesk.Revit.DB.Visual;
using LiveSyncNET;
using LiveSyncNET.Export;
using LiveSyncNET.Texture;
using Microsoft.Extensions.Logging;
using System;
using System.Numerics;
using Application = Autodesk.Revit.ApplicationServices.Application;
using Color = Autodesk.Revit.DB.Color;
using LiveSyncTexture = LiveSyncNET.Texture.Texture;

#endregion

namespace ElraLor.LiveSync.Revit.Export.Materials;

public partial class MaterialExporter
{
	private MaterialData ImportFromAssetWallPaint(Asset appearance)
	{
		var result = ImportFromRenderMaterial(appearance, out var tint);
		var data = result.Appearance;

		// When the asset has no usable color property, this falls back to a near-white color with
		// no map.
		var (albedoColor, albedoMap) = GetColorOrTexture(appearance.Get(WallPaint.WallpaintColor)) ?? (new Vector3(0.95f, 0.95f, 0.899f), null);
		// A missing finish counts as Flat and a missing application as Roller, and these defaults
		// drive both the property lookup and the keywords.
		var finishType = appearance.Get(WallPaint.WallpaintFinish)?.AsEnum<WallpaintFinishType>() ?? WallpaintFinishType.Flat;
		var application = appearance.Get(WallPaint.WallpaintApplication)?.AsEnum<WallpaintApplicationType>() ?? WallpaintApplicationType.Roller;

		// A texture takes precedence, so only one of AlbedoMap and AlbedoColor is set here.
		if (albedoMap != null)
		{
			data.AlbedoMap = ToTextureDeclaration(albedoMap);
		}
		else
		{
			data.AlbedoColor = albedoColor;
		}
		ApplyTintToAlbedo(data, tint);

		// A finish and application pair with no table entry keeps the roughness and reflectivity
		// from the render material.
		if (WallPaintProperties.TryGetValue((finishType, application), out var wallPaintInfo))
		{
			// Roughness is the complement of glossiness, so a glossiness of 0.8 gives a roughness
			// of 0.2.
			data.Roughness = 1.0 - wallPaintInfo.Glossiness;
			SetReflectivity(data, wallPaintInfo.Reflectance, wallPaintInfo.ReflectivityAt90Deg);
		}

		switch (application)
		{
			// Only brush application gets surface relief: a faint height map (amount 0.002),
			// scaled 0.24 by 0.04 and turned a quarter turn.
			case WallpaintApplicationType.Brush:
				SetNormalMap(data,
							 new NormalTextureData
							 {
								 Path = fileFinder.FixTexturePath("1/Mats/Metals.Ornamental Metals.Aluminum.Brushed.Random.jpg"),
								 Transformation = new TextureTransformation
								 {
									 ScaleU = 0.24,
									 ScaleV = 0.04,
									 RotationAngle = Math.PI / 2,
								 },
								 IsHeightMap = true,
								 Amount = 0.002f
							 });
				break;
			case WallpaintApplicationType.Roller:
				break;
			case WallpaintApplicationType.Spray:
				break;
		}
		switch (finishType)
		{
			case WallpaintFinishType.Flat:
				result.AddKeyword("matte");
				break;
			case WallpaintFinishType.Eggshell:
				result.AddKeyword("eggshell");
				break;
			case WallpaintFinishType.Platinum:
				result.AddKeyword("platinum");
				break;
			case WallpaintFinishType.Pearl:
				result.AddKeyword("pearl");
				break;
			case WallpaintFinishType.Semigloss:
				result.AddKeyword("semi-gloss");
				break;
			case WallpaintFinishType.Gloss:
				result.AddKeyword("gloss");
				break;
		}

		switch (application)
		{
			case WallpaintApplicationType.Roller:
				result.AddKeyword("roller");
				break;
			case WallpaintApplicationType.Brush:
				result.AddKeyword("brush");
				break;
			case WallpaintApplicationType.Spray:
				result.AddKeyword("spray");
				break;
		}

		return result;
	}

	private MaterialData ImportFromAssetWater(Asset appearance)
	{
		var result = ImportFromRenderMaterial(appearance, out var tint);
		var data = result.Appearance;

		// Missing properties default to a swimming pool with the Tropical tint.
		var type = appearance.Get(Water.WaterType)?.AsEnum<WaterType>() ?? WaterType.SwimmingPool;
		var isColorByObject = appearance.Get(Water.WaterColorByObject)?.AsBoolean() ?? false;
		var tintType = appearance.Get(Water.WaterTintEnable)?.AsEnum<WaterTintEnableType>() ?? WaterTintEnableType.Tropical;
		var (tintColor, tintTexture) = GetColorOrTexture(appearance.Get(Water.WaterTintColor)) ?? (new Vector3(0.865f, 0.91f, 0.866f), null);
		var bumpAmount = appearance.Get(Water.WaterBumpAmount)?.AsDouble() ?? 0.2;

		data.SurfaceType = MaterialAsset.TypeWater;
		// Alpha is 0.5 for every water type except swimming pool, which drops it to 0.2.
		data.Alpha = 0.5;

		// The water type decides first and the tint setting is consulted only after that. A custom
		// tint applies only when WaterColors has no entry for it, and if no branch matches, the
		// render material's albedo stays.
		if (type == WaterType.SwimmingPool)
		{
			data.Alpha = 0.2f;
			data.AlbedoColor = new Vector3(0.00f, 0.016f, 0.043f);
		}
		else if (type == WaterType.ReflectingPool)
		{
			data.AlbedoColor = WaterColors[WaterTintEnableType.ReflectingPool];
		}
		else if (WaterColors.TryGetValue(tintType, out var color))
		{
			data.AlbedoColor = color;
		}
		else if (tintType == WaterTintEnableType.Custom)
		{
			if (tintTexture != null)
			{
				data.AlbedoMap = ToTextureDeclaration(tintTexture);
			}
			else
			{
				data.AlbedoColor = tintColor;
			}
		}
		ApplyTintToAlbedo(data, tint);

		// Each known water type adds exactly one keyword; any other type adds none.
		switch (type)
		{
			case WaterType.SwimmingPool:
				result.AddKeyword("swimming-pool");
				break;
			case WaterType.ReflectingPool:
				result.AddKeyword("generic-pool");
				break;
			case WaterType.River:
				result.AddKeyword("stream-river");
				break;
			case WaterType.Lake:
				result.AddKeyword("pond-lake");
				break;
			case WaterType.Ocean:
				result.AddKeyword("sea-ocean");
				break;
		}

		return result;
	}
}
