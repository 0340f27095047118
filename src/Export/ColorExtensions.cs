/*
 * Scales a Revit color's 0–255 channels to a 0–1 Vector3, so (255, 128, 0) becomes about (1,
 * 0.502, 0).
 */
using System.Numerics;
using Color = Autodesk.Revit.DB.Color;

namespace ElraLor.LiveSync.Revit.Export
{
    internal static class ColorExtensions
    {
        public static Vector3 ToVector(this Color color)
        {
            return new Vector3(color.Red / 255f, color.Green / 255f, color.Blue / 255f);
        }
    }
}
