/*
 * Translates a Revit visual Asset describing a light into a LightData record. It reads the emitter
 * shape, the distribution, and the colour and intensity parameters from the asset by property
 * name. Any absent property falls back to a fixed default, and each part is built on its own
 * before being combined. An unknown shape or distribution code makes the export return null, so
 * callers must handle a missing light.
 */
using System.Numerics;
using System.Text;
using ElraLor.LiveSync.Revit.Model;
using Autodesk.Revit.DB.Visual;

namespace ElraLor.LiveSync.Revit.Export
{
    public class LightExporter
    {
        public LightData ExportLight(Asset asset, string name)
        {
            // A missing property yields 0, so an asset without a shape code is exported as a point
            // light.
            var type = asset.Get("lightobjectareatype")?.AsInteger() ?? 0;

            LightEmitter emitter;
            switch (type)
            {
                case 0: // Point
                    emitter = new LightEmitter.Point();
                    break;
                case 1: // Line or Rectangle
                    // For code 1, isLinearLight chooses between a line, which uses only the
                    // length, and a rectangle, which also reads the width; both sizes default to
                    // 1.
                    var isLinear = asset.Get("isLinearLight")?.AsBoolean() ?? false;
                    var length = asset.Get("rectangle_length")?.AsDouble() ?? 1.0D;
                    if (isLinear)
                    {
                        emitter = new LightEmitter.Line
                        {
                            Length = length
                        };
                    }
                    else
                    {
                        var width = asset.Get("rectangle_width")?.AsDouble() ?? 1.0D;

                        emitter = new LightEmitter.Rectangle
                        {
                            Length = length,
                            Width = width,
                        };
                    }

                    break;
                case 2: // Disc
                    var discNormal = asset.Get("disc_normal")?.AsVector3() ?? -Vector3.UnitZ;
                    var discRadius = asset.Get("disc_radius")?.AsDouble() ?? 1.0D;

                    emitter = new LightEmitter.Circle
                    {
                        Radius = discRadius,
                    };
                    break;
                case 3: // Sphere
                    var sphereRadius = asset.Get("sphere_radius")?.AsDouble() ?? 1.0D;

                    emitter = new LightEmitter.Point();
                    break;
                case 4: // Cylinder
                    var cylinderAxis = asset.Get("cylinder_axis")?.AsVector3() ?? Vector3.UnitY;
                    var cylinderRadius = asset.Get("cylinder_radius")?.AsDouble() ?? 1.0D;

                    emitter = new LightEmitter.Circle
                    {
                        Radius = cylinderRadius,
                    };
                    break;
                default:
                    // Shape codes outside 0 to 4 abandon the whole light before the distribution
                    // or colour is read.
                    return null;
            }

            var distribution = asset.Get("distribution")?.AsInteger() ?? 0;

            LightDistribution lightDistribution;
            switch (distribution)
            {
                case 0: // Sphere
                    lightDistribution = new LightDistribution.Sphere();
                    break;
                case 1: // Spot
                    // Spot cone angles come from hotSpot and fallOff, defaulting to 0.5 and 1.0.
                    var innerAngle = asset.Get("hotSpot")?.AsDouble() ?? 0.5D;
                    var outerAngle = asset.Get("fallOff")?.AsDouble() ?? 1.0D;

                    lightDistribution = new LightDistribution.Spot
                    {
                        InnerAngle = innerAngle,
                        OuterAngle = outerAngle
                    };
                    break;
                case 2: // Hemi Sphere
                    lightDistribution = new LightDistribution.Hemisphere();
                    break;
                case 3: // Use File .ies
                    var lightProfileCacheData = asset.Get("lightProfileCacheData")?.AsString() ?? "";
                    // The cached profile text is turned into its UTF-16 byte form; an empty string
                    // gives zero bytes and falls back to a uniform sphere distribution.
                    var textBytes = Encoding.Unicode.GetBytes(lightProfileCacheData);
                    if (textBytes.Length == 0)
                    {
                        lightDistribution = new LightDistribution.Sphere();
                    }
                    else
                    {
                        // A trailing zero byte is dropped before the bytes are decoded as UTF-8;
                        // 10 bytes ending in 0 give a byteCount of 9, otherwise all 10 are
                        // decoded.
                        var byteCount = textBytes[textBytes.Length - 1] == 0 ? textBytes.Length - 1 : textBytes.Length;
                        string iesData = Encoding.UTF8.GetString(textBytes, 0, byteCount);

                        lightDistribution = new LightDistribution.IesProfile { IesData = iesData };
                    }

                    break;
                default:
                    // Distribution codes outside 0 to 3 also return null.
                    return null;
            }

            var colorTemperature = asset.Get("lightTemperature")?.AsDouble() ?? 3500;
            var colorFilter = asset.Get("filterColor")?.AsVector3() ?? Vector3.One;
            // The temperature, 3500 when absent, is converted to RGB and multiplied by
            // filterColor, whose default is all ones.
            var color = ColorTools.ConvertColorTemperatureToRgb(colorTemperature) * colorFilter;

            var brightness = asset.Get("intensityValue")?.AsDouble() ?? 1500;
            var lossFactor = asset.Get("lightLossFactor")?.AsDouble() ?? 1.0D;
            // Only unit code 3 changes the brightness, multiplying it by electricalEfficiency, so
            // the defaults 1500 and 15 give 22500; candela, lumen, lux and unknown codes keep the
            // raw intensity value.
            var unit = asset.Get("intensityUnits")?.AsInteger() ?? 0;
            switch (unit)
            {
                case 0: // candela
                    break;
                case 1: // lumen
                    break;
                case 2: // lux
                    break;
                case 3: // W/ sr / sq m
                    var efficiency = asset.Get("electricalEfficiency")?.AsDouble() ?? 15;
                    brightness = brightness * efficiency;
                    break;
                default:
                    break;
            }

            // The light loss factor is stored as Falloff, and the given name is copied unchanged.
            return new LightData
            {
                Name = name,
                Distribution = lightDistribution,
                Emitter = emitter,
                Color = color,
                Brightness = brightness,
                Falloff = lossFactor
            };
        }
    }
}
