/*
 * Builds Camera records from Revit 3D views and maps them into an output coordinate system.
 * ReadFromView(View3D) supplies the eye position and the forward and up vectors, and picks a
 * perspective or orthogonal camera. The ViewNode and UIView overloads start from that and fill in
 * field of view, clipping distances or orthogonal size from export camera info or the view's zoom
 * corners. The coordinate conversion then transforms, swaps axes and scales through `with` copies
 * rather than changing the input.
 */
using ElraLor.LiveSync.Revit.Model;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Numerics;

namespace ElraLor.LiveSync.Revit.Export;

public class CameraExporter
{
    [return: NotNullIfNotNull(nameof(camera))]
    public Camera? ToLumionCoordinateSystem(Camera? camera, Matrix4x4 locationTransform)
    {
        if (camera is null)
        {
            return null;
        }
        // Positions go through the full transform, translation included, while direction and up
        // use TransformNormal, which ignores it. Y and Z are then swapped, so (1, 2, 3) becomes
        // (1, 3, 2); only positions and lengths are multiplied by ScaleFactor, and directions are
        // just reordered.
        var position = Vector3.Transform(camera.Position, locationTransform);
        position = new Vector3(position.X, position.Z, position.Y) * RevitCoordinateSystem.ScaleFactor;
        var direction = Vector3.TransformNormal(camera.Direction, locationTransform);
        direction = new Vector3(direction.X, direction.Z, direction.Y);
        var up = Vector3.TransformNormal(camera.Up, locationTransform);
        up = new Vector3(up.X, up.Z, up.Y);

        camera = camera with
        {
            Position = position,
            Direction = direction,
            Up = up,
        };

        // The copy keeps its runtime type, so the subtype checks still apply; clipping distances
        // and orthogonal size are lengths and get the same scale as the position.
        if (camera is PerspectiveCamera pers)
        {
            return pers with
            {
                NearClippingDistance = pers.NearClippingDistance * RevitCoordinateSystem.ScaleFactor,
                FarClippingDistance = pers.FarClippingDistance * RevitCoordinateSystem.ScaleFactor,
            };
        }
        else if (camera is OrthogonalCamera orth)
        {
            return orth with
            {
                OrthogonalSize = orth.OrthogonalSize * RevitCoordinateSystem.ScaleFactor,
            };
        }
        else
        {
#pragma warning disable CA1308
            return camera;
#pragma warning restore CA1308
        }
    }

    public Camera? ReadFromExporter(
        Document document,
        ViewNode node)
    {
        // Returns null when the node has no camera info or its view is not a View3D.
        var cameraInfo = node.GetCameraInfo();
        if (cameraInfo is null)
        {
            return null;
        }
        var view3d = document.GetElement(node.ViewId) as View3D;
        if (view3d is null)
        {
            return null;
        }
        var camera = ReadFromView(view3d);

        if (camera is PerspectiveCamera perspectiveCamera)
        {
            // Vertical field of view from the vertical extent at the target distance,
            // 2·atan(extent / (2·distance)); extent 2 at distance 1 gives 2·atan(1), or 90
            // degrees.
            double verticalFov = 2 * Math.Atan(cameraInfo.VerticalExtent / (2 * cameraInfo.TargetDistance));
            return perspectiveCamera with
            {
                NearClippingDistance = cameraInfo.NearDistance,
                FarClippingDistance = cameraInfo.FarDistance,
                VerticalFieldOfViewDeg = verticalFov / Math.PI * 180,
            };
        }

        if (camera is OrthogonalCamera orthogonalCamera)
        {
            return orthogonalCamera with
            {
                OrthogonalSize = new((float)cameraInfo.HorizontalExtent, (float)cameraInfo.VerticalExtent),
            };
        }

        return camera;
    }

    public Camera? ReadFromView(Document document, UIView uiView)
    {
        var view3d = document.GetElement(uiView.ViewId) as View3D;
        if (view3d is null)
        {
            return null;
        }
        var camera = ReadFromView(view3d);

        // Needs exactly two zoom corners, otherwise the unrefined camera is returned. The target
        // lies on the view axis at corner1's depth, and the corners' offsets along up above and
        // below it give the visible height; distance 10 with 5 above and 5 below gives 2·atan2(10,
        // 20), about 53.13 degrees.
        if (camera is PerspectiveCamera perspectiveCamera
            && uiView.GetZoomCorners().Select(x => x.ToVector()).ToArray() is [var corner0, var corner1])
        {
#pragma warning disable S1854
            var position = perspectiveCamera.Position;
            var direction = perspectiveCamera.Direction;
            var up = perspectiveCamera.Up;
            var targetDistance = Vector3.Dot(direction, corner1 - position);
            var target = position + targetDistance * direction;
            var topExtent = Vector3.Dot(up, corner1 - target);
            var bottomExtent = Vector3.Dot(up, target - corner0);
            var verticalFov = 2 * Math.Atan2(topExtent + bottomExtent, 2 * targetDistance);
            return perspectiveCamera with
            {
                VerticalFieldOfViewDeg = verticalFov / Math.PI * 180,
            };
        }

        if (camera is OrthogonalCamera orthogonalCamera
            && uiView.GetZoomCorners().Select(x => x.ToVector()).ToArray() is [var corner0o, var corner1o])
        {
            // Recentres on the midpoint of the two corners; width and height are the absolute
            // projections of their diagonal on the right and up axes, so corner order does not
            // matter.
            var position = (corner0o + corner1o) / 2f;
            var diff = corner0o - corner1o;
            var right = Vector3.Cross(orthogonalCamera.Direction, orthogonalCamera.Up);
            var height = Math.Abs(Vector3.Dot(diff, orthogonalCamera.Up));
            var width = Math.Abs(Vector3.Dot(diff, right));
            return orthogonalCamera with
            {
                Position = position,
                OrthogonalSize = new(width, height),
            };
        }

        return camera;
    }

    /// <summary>
    /// Sets only position, direction and up; field of view, clipping and orthogonal size are left
    /// to the callers above.
    /// </summary>
    public Camera ReadFromView(View3D view)
    {
        var orientation = view.GetOrientation();
        var position = orientation.EyePosition.ToVector();
        var direction = orientation.ForwardDirection.ToVector();
        var up = orientation.UpDirection.ToVector();
        if (view.IsPerspective)
        {
            return new PerspectiveCamera
            {
                Position = position,
                Direction = direction,
                Up = up,
            };
        }
        else
        {
            return new OrthogonalCamera
            {
                Position = position,
                Direction = direction,
                Up = up,
            };
        }
    }
}
