/*
 * Converts Revit Transform, XYZ and UV values into System.Numerics types, narrowing each double
 * component to float.
 */
using System.Numerics;
using Autodesk.Revit.DB;

namespace ElraLor.LiveSync.Revit.Export
{
    public static class MathHelper
    {
        /// <summary>
        /// The basis vectors become the first three rows and the origin the fourth, matching the
        /// System.Numerics row-vector convention, so Vector3.Transform(p, m) gives p.X*BasisX +
        /// p.Y*BasisY + p.Z*BasisZ + Origin.
        /// </summary>
        public static Matrix4x4 TransformToMatrix4X4(Transform tr)
        {
            return new Matrix4x4(
                (float)tr.BasisX.X, (float)tr.BasisX.Y, (float)tr.BasisX.Z, 0.0f,
                (float)tr.BasisY.X, (float)tr.BasisY.Y, (float)tr.BasisY.Z, 0.0f,
                (float)tr.BasisZ.X, (float)tr.BasisZ.Y, (float)tr.BasisZ.Z, 0.0f,
                (float)tr.Origin.X, (float)tr.Origin.Y, (float)tr.Origin.Z, 1.0f);
        }

        public static Vector3 ToVector(this XYZ xyz)
        {
            return new Vector3((float)xyz.X, (float)xyz.Y, (float)xyz.Z);
        }
        
        public static Vector2 ToVector(this UV uv)
        {
            return new Vector2((float)uv.U, (float)uv.V);
        }
    }
}
