/*
 * Converts the plug-in's own model objects (meshes, lights, cameras, sun positions, materials and
 * texture images) into LiveSyncNET assets. Every method is static and keeps no state: each builds
 * or fills one asset from its input and returns it. WriteMaterial hands texture creation to a
 * caller-supplied delegate, and WriteTexture has the matching signature. Properties with no value
 * in the source data are removed or cleared on the asset rather than left unchanged, so a material
 * asset can be rewritten in place.
 */
using System;
using System.Numerics;
using ElraLor.Abstractions.Files;
using ElraLor.LiveSync.Revit.Export.Materials;
using ElraLor.LiveSync.Revit.Model;
using LiveSyncNET;
using Microsoft.Extensions.Logging;
using LightDistribution = ElraLor.LiveSync.Revit.Model.LightDistribution;
using LightEmitter = ElraLor.LiveSync.Revit.Model.LightEmitter;
using OrthogonalCamera = ElraLor.LiveSync.Revit.Model.OrthogonalCamera;
using PerspectiveCamera = ElraLor.LiveSync.Revit.Model.PerspectiveCamera;

namespace ElraLor.LiveSync.Revit.LiveSync
{
	public static class LiveSyncWriter
	{
		/// <summary>
		/// Sizes the asset from the index and point counts, then copies indices, positions, normals
		/// and UVs in from offset 0. Normals and UVs are copied using their own array lengths.
		/// </summary>
		public static MeshAsset WriteTriangleMesh(MeshGeometry mesh)
		{
			var meshAsset = MeshAsset.Create((ulong)mesh.Indices.Length, (ulong)mesh.Points.Length);

			meshAsset.GetIndicesPtr().WriteArray(0, mesh.Indices, 0, mesh.Indices.Length);
			meshAsset.GetVerticesPtr(VertexSemantic.eVertexPosition).WriteArray(0, mesh.Points, 0, mesh.Points.Length);
			meshAsset.GetVerticesPtr(VertexSemantic.eVertexNormal).WriteArray(0, mesh.Normals, 0, mesh.Normals.Length);
			meshAsset.GetVerticesPtr(VertexSemantic.eVertexUV).WriteArray(0, mesh.UVs, 0, mesh.UVs.Length);

			return meshAsset;
		}

		/// <summary>
		/// Builds a line mesh with positions only. Only the first indexCount entries of edgeIndices
		/// are used, so the array may be a larger, partly filled buffer. All mesh points are
		/// copied, even if the edges reference only some of them.
		/// </summary>
		public static MeshAsset WriteEdgeMesh(MeshGeometry mesh, int[] edgeIndices, int indexCount)
		{
			var meshAsset = MeshAsset.Create((ulong)indexCount, (ulong)mesh.Points.Length,
				VertexSemantic.eVertexPosition, PolygonSize.eEdge);

			meshAsset.GetIndicesPtr().WriteArray(0, edgeIndices, 0, indexCount);
			meshAsset.GetVerticesPtr(VertexSemantic.eVertexPosition).WriteArray(0, mesh.Points, 0, mesh.Points.Length);

			return meshAsset;
		}

		/// <summary>
		/// Maps the light's distribution and emitter kinds onto asset settings, then sets
		/// placement, name and id. Any distribution or emitter subtype not listed throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		public static LightAsset WriteLight(LightData light, Matrix4x4 transform, string persistentId)
		{
			var lightAsset = LightAsset.Create();
			lightAsset.Color = light.Color;
			lightAsset.Brightness = (float)light.Brightness;
			lightAsset.Falloff = (float)light.Falloff;

			switch (light.Distribution)
			{
				// Hemisphere and IES profiles are both sent as spot lights with fixed cone angles.
				// IES also carries its raw profile data.
				case LightDistribution.Hemisphere _:
					lightAsset.Distribution = LightAsset.DistributionSpot;
					lightAsset.InnerAngleDeg = 170f;
					lightAsset.OuterAngleDeg = 170f;
					break;
				case LightDistribution.IesProfile ies:
					lightAsset.Distribution = LightAsset.DistributionSpot;
					lightAsset.InnerAngleDeg = 30f;
					lightAsset.OuterAngleDeg = 45f;
					lightAsset.IesData = ies.IesData;
					break;
				case LightDistribution.Sphere _:
					lightAsset.Distribution = LightAsset.DistributionSphere;
					break;
				case LightDistribution.Spot spot:
					lightAsset.Distribution = LightAsset.DistributionSpot;
					// Model angles are in radians; for example, an InnerAngle of π/4 gives 45
					// degrees.
					lightAsset.InnerAngleDeg = (float)(spot.InnerAngle / Math.PI * 180);
					lightAsset.OuterAngleDeg = (float)(spot.OuterAngle / Math.PI * 180);
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}

			// This switch runs after the distribution switch, and line and rectangle emitters
			// override the distribution to sphere. A spot light with a rectangle emitter therefore
			// ends as a sphere distribution, with its cone angles still set.
			switch (light.Emitter)
			{
				case LightEmitter.Circle _:
					lightAsset.Emitter = LightAsset.EmitterPoint;
					break;
				case LightEmitter.Line line:
					lightAsset.Emitter = LightAsset.EmitterLine;
					lightAsset.EmitterDimensions = new Vector3((float)line.Length, 0, 0);
					lightAsset.Distribution = LightAsset.DistributionSphere;
					break;
				case LightEmitter.Point _:
					lightAsset.Emitter = LightAsset.EmitterPoint;
					break;
				case LightEmitter.Rectangle rect:
					lightAsset.Emitter = LightAsset.EmitterRect;
					lightAsset.EmitterDimensions = new Vector3((float)rect.Length, (float)rect.Width, 0);
					lightAsset.Distribution = LightAsset.DistributionSphere;
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}

			lightAsset.GlobalMatrix = transform;

			// A null or empty name leaves the asset's default name in place.
			if (!string.IsNullOrEmpty(light.Name))
				lightAsset.Name = light.Name;
			lightAsset.PersistentId = persistentId;

			return lightAsset;
		}

		/// <summary>
		/// Copies position and orientation for any camera, then sets type-specific values. A camera
		/// that is neither perspective nor orthogonal gets no type or lens settings.
		/// </summary>
		public static CameraAsset WriteCamera(Camera camera)
		{
			var cam = CameraAsset.Create();
			cam.Position = camera.Position;
			cam.Direction = camera.Direction;
			cam.Up = camera.Up;

			switch (camera)
			{
				case PerspectiveCamera perspective:
					cam.Type = CameraType.eCameraPerspective;
					// Missing values fall back to a 45 degree field of view and clipping distances
					// of 0. ComputeLookAt is called after Position and Direction are assigned, so
					// it works from the new values.
					cam.FovDeg = (float)(perspective.VerticalFieldOfViewDeg ?? 45);
					cam.NearZ = (float)(perspective.NearClippingDistance ?? 0);
					cam.FarZ = (float)(perspective.FarClippingDistance ?? 0);
					cam.ComputeLookAt();
					break;
				case OrthogonalCamera orthogonal:
					cam.Type = CameraType.eCameraOrthogonal;

					// Without a stored size, a fixed 400 by 600 extent is used. Orthogonal cameras
					// always get clipping planes of 0 and 1500.
					var size = orthogonal.OrthogonalSize
							   ?? new Vector2(400, 600);
					cam.Width = size.X;
					cam.Height = size.Y;
					cam.NearZ = 0;
					cam.FarZ = 1500;
					break;
			}

			return cam;
		}

		/// <summary>
		/// Sun and shadow strengths are fixed; only the direction, or the location and time, come
		/// from the model. Any other SunPosition subtype yields an asset with just those strengths.
		/// </summary>
		public static EnvironmentAsset WriteSun(SunPosition sun)
		{
			var env = EnvironmentAsset.Create();
			env.SunStrength = 80;
			env.ShadowStrength = 45;

			switch (sun)
			{
				case ExplicitSunPosition explicitSun:
				{
					double sinAltitude = Math.Sin(explicitSun.Altitude);
					double cosAltitude = Math.Cos(explicitSun.Altitude);
					double sinAzimuth = Math.Sin(explicitSun.Azimuth);
					double cosAzimuth = Math.Cos(explicitSun.Azimuth);

					// Angles are in radians and give a unit vector with Z up. Azimuth 0 with
					// altitude 0 yields (0, 1, 0), azimuth π/2 with altitude 0 yields (1, 0, 0),
					// and altitude π/2 yields (0, 0, 1).
					env.SunDirection = new Vector3((float)(sinAzimuth * cosAltitude), (float)(cosAzimuth * cosAltitude), (float)sinAltitude);
					break;
				}
				case DateTimeSunPosition dateTime:
				{
					if (!string.IsNullOrEmpty(dateTime.LocationName))
						env.Location = dateTime.LocationName;
					// Latitude, longitude and north angle are converted from radians to degrees;
					// for example, π/2 becomes 90.
					env.Latitude = dateTime.Latitude / Math.PI * 180;
					env.Longitude = dateTime.Longitude / Math.PI * 180;
					env.NorthAngle = dateTime.NorthAngle / Math.PI * 180;

					// Local clock time is rebuilt as UTC plus the offset's whole hours. For
					// example, 10:00 UTC with offset +02:00 gives 12:00 and timezone 2. Daylight
					// saving is always reported as off.
					var timeZone = dateTime.Time.Offset.Hours;
					var date = dateTime.Time.UtcDateTime + TimeSpan.FromHours(timeZone);
					env.Date = date;
					env.Time = new EnvironmentTimeInfo
					{
						time = date,
						dst = false,
						timezone = timeZone
					};
					break;
				}
			}

			return env;
		}

		/// <summary>
		/// Fills an existing material asset property by property. Each value that is null in the
		/// source removes the property or clears the texture, so no stale value survives a rewrite.
		/// </summary>
		public static void WriteMaterial(MaterialAsset asset, MaterialData data, bool useFullName,
			Func<TextureImageDeclaration, TextureAsset> textureWriter, IFileProvider fileProvider, ILogger logger)
		{
			// If useFullName is set but FullName is null, the short Name is used. If Name is also
			// null, an ArgumentException is thrown.
			asset.Name = (useFullName ? data.FullName : null) ?? data.Name ?? throw new ArgumentException("Cannot write material without a name", nameof(data));
			Write(asset, MaterialAsset.Description, data.Description);
			// Keywords are joined into one string, so ["wood", "oak"] becomes "wood, oak". An
			// empty list gives an empty string, which is set rather than removed.
			Write(asset, MaterialAsset.Keyword, string.Join(", ", data.Keywords));

			var ap = data.Appearance;
			Write(asset, MaterialAsset.Type, ap.SurfaceType ?? MaterialAsset.TypeUnknown);

			var albedo = ap.AlbedoColor;
			var albedoMap = ap.AlbedoMap;
			// An albedo map is dropped, and the error logged, when its path is empty, the file
			// does not exist or the lookup throws. The colour then falls back to white only if no
			// albedo colour was given, so dropping the map does not leave the material without
			// both.
			if (albedoMap != null)
			{
				var path = albedoMap.Image.Path;
				try
				{
					if (string.IsNullOrEmpty(path) || !fileProvider.GetFileInfo(path).Exists)
					{
						albedoMap = null;
						albedo ??= Vector3.One;
					}
				}
				catch (Exception ex)
				{
					logger.LogError(ex, $"invalid albedo path: {path}");
					albedoMap = null;
					albedo ??= Vector3.One;
				}
			}

			Write(asset, MaterialAsset.AlbedoColor, albedo);
			Write(asset, MaterialAsset.AlbedoMap, albedoMap, textureWriter);
			Write(asset, MaterialAsset.Alpha, ap.Alpha);
			Write(asset, MaterialAsset.AlphaMap, ap.AlphaMap, textureWriter);

			Write(asset, MaterialAsset.Bump, ap.Bump);

			Write(asset, MaterialAsset.NormalMap, ap.NormalMap, textureWriter);

			Write(asset, MaterialAsset.Emissivity, ap.Emissiveness);
			Write(asset, MaterialAsset.EmissiveColor, ap.EmissiveColor);
			Write(asset, MaterialAsset.EmissiveMap, ap.EmissiveMap, textureWriter);

			Write(asset, MaterialAsset.Roughness, ap.Roughness);
			Write(asset, MaterialAsset.RoughnessMap, ap.RoughnessMap, textureWriter);

			Write(asset, MaterialAsset.Reflectiveness, ap.Reflectiveness);
			Write(asset, MaterialAsset.ReflectivityMap, ap.ReflectivityMap, textureWriter);

			Write(asset, MaterialAsset.Metalness, ap.Metalness);
			Write(asset, MaterialAsset.MetalnessMap, ap.MetalnessMap, textureWriter);

			Write(asset, MaterialAsset.Displacement, ap.Displacement);
			Write(asset, MaterialAsset.DisplacementMap, ap.DisplacementMap, textureWriter);
		}

		private static void Write(MaterialAsset asset, string property, string? value)
		{
			if (value == null)
				asset.RemoveProperty(property);
			else
				asset.SetProperty(property, value);
		}

		/// <summary>
		/// Numeric values are narrowed from double to float before being stored.
		/// </summary>
		private static void Write(MaterialAsset asset, string property, double? value)
		{
			if (value == null)
				asset.RemoveProperty(property);
			else
				asset.SetProperty(property, (float)value.Value);
		}

		private static void Write(MaterialAsset asset, string property, Vector3? value)
		{
			if (value == null)
				asset.RemoveProperty(property);
			else
				asset.SetPropertyColor(property, value.Value.X, value.Value.Y, value.Value.Z);
		}

		/// <summary>
		/// A present texture is converted through textureWriter on every call, so each map gets the
		/// TextureAsset the delegate returns for its image.
		/// </summary>
		private static void Write(MaterialAsset asset, string texture, TextureDeclaration? value,
			Func<TextureImageDeclaration, TextureAsset> textureWriter)
		{
			if (value == null)
			{
				asset.ClearTexture(texture);
				return;
			}

			var textureAsset = textureWriter(value.Image);
			asset.SetTexture(texture, textureAsset);
		}

		/// <summary>
		/// Loads an image file into a texture and generates ARGB pixel data. It then applies the
		/// request's pre-processors in order, strips the alpha channel and can turn the result from
		/// a height map into a normal map in place.
		/// </summary>
		public static unsafe TextureAsset WriteTexture(TextureImageDeclaration request)
		{
			// Returns the width and height as reported by GetArgbPtr; the pointer value is
			// discarded.
			static Vector2 GetImageSize(TextureAsset tex)
			{
				ulong ptr = 0;
				uint width = 0;
				uint height = 0;
				tex.GetArgbPtr(ref ptr, ref width, ref height);
				return new Vector2(width, height);
			}

			var tex = TextureAsset.Create();
			tex.Load(request.Path);
			tex.GenerateArgbData();

			foreach (var processor in request.ProcessBeforeNormalMap)
				processor.ApplyTo(tex);

			ImageProcessor.RemoveAlphaChannel(tex);

			if (request.ConvertToNormalMap)
			{
				if (request.RelativeHeight.HasValue)
				{
					// The conversion factors scale with image size. A 1024 by 512 image with
					// RelativeHeight 0.5 gives 1024 × 0.5 × 0.125 = 64 and 512 × 0.5 × 0.125 = 32.
					// Without RelativeHeight, both factors are 1.
					var relHeight = GetImageSize(tex) * request.RelativeHeight.Value * 0.125f;
					tex.ConvertFromHeightMapToNormalMap(tex, true, relHeight.X, relHeight.Y);
				}
				else
				{
					tex.ConvertFromHeightMapToNormalMap(tex, true, 1f, 1f);
				}
			}

			return tex;
		}
	}
}
