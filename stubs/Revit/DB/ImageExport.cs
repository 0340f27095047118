// Stands in for Revit's image export (ImageExportOptions, Document.ExportImage): draws the faces a 3D view shows,
// shaded flat in their material colour, far to near, into a real image file (System.Drawing).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using DrawingColor = System.Drawing.Color;

namespace Autodesk.Revit.DB
{
    public enum ZoomFitType { FitToPage, Zoom }
    public enum ImageResolution { DPI_72, DPI_150, DPI_300, DPI_600 }
    public enum FitDirectionType { Horizontal, Vertical }
    public enum ExportRange { CurrentView, VisibleRegionOfCurrentView, SetOfViews }
    public enum ImageFileType { BMP, JPEGLossless, JPEGMedium, JPEGSmallest, PNG, TARGA, TIFF }

    public class ImageExportOptions
    {
        private List<ElementId> _views = new();
        /// <summary>
        /// ZoomType and ImageResolution are stored but never read by ExportImage, unlike Revit,
        /// which applies them. Only PixelSize and FitDirection set the image size.
        /// </summary>
        public ZoomFitType ZoomType { get; set; } = ZoomFitType.FitToPage;
        public int PixelSize { get; set; } = 512;
        public ImageResolution ImageResolution { get; set; } = ImageResolution.DPI_72;
        public FitDirectionType FitDirection { get; set; } = FitDirectionType.Horizontal;
        public ExportRange ExportRange { get; set; } = ExportRange.CurrentView;
        public ImageFileType HLRandWFViewsFileType { get; set; } = ImageFileType.PNG;
        public ImageFileType ShadowViewsFileType { get; set; } = ImageFileType.PNG;
        public string FilePath { get; set; } = "";
        public void SetViewsAndSheets(IList<ElementId> viewsAndSheets) => _views = viewsAndSheets.ToList();
        public IList<ElementId> GetViewsAndSheets() => _views.ToList();

        // The part Revit adds to the file name of each exported view, e.g. " - 3D View - {3D}".
        public static string GetFileName(Document document, ElementId viewId)
        {
            var view = document.GetElement(viewId) as View ?? throw new ArgumentException("The id is not a view.", nameof(viewId));
            var name = $" - {(view is View3D ? "3D View" : "Floor Plan")} - {view.Name}";
            return Path.GetInvalidFileNameChars().Aggregate(name, (n, c) => n.Replace(c, '-'));
        }
    }

    public partial class Document
    {
        public void ExportImage(ImageExportOptions options)
        {
            // All three JPEG types go to one JPEG encoder at its default quality and TARGA throws,
            // whereas Revit writes each of these formats. ShadowViewsFileType is never read here,
            // so shaded views also use HLRandWFViewsFileType, unlike Revit, which uses
            // ShadowViewsFileType for them.
            var (format, extension) = options.HLRandWFViewsFileType switch
            {
                ImageFileType.PNG => (ImageFormat.Png, ".png"),
                ImageFileType.BMP => (ImageFormat.Bmp, ".bmp"),
                ImageFileType.TIFF => (ImageFormat.Tiff, ".tif"),
                ImageFileType.TARGA => throw new NotSupportedException("TARGA images are not supported here."),
                _ => (ImageFormat.Jpeg, ".jpg"),
            };
            var views = options.ExportRange == ExportRange.SetOfViews
                ? options.GetViewsAndSheets()
                : ActiveViewId != null ? new List<ElementId> { ActiveViewId } : throw new InvalidOperationException("There is no active view.");
            var basePath = Path.Combine(Path.GetDirectoryName(options.FilePath) ?? "", Path.GetFileNameWithoutExtension(options.FilePath));
            foreach (var viewId in views)
            {
                // Any view that is not a View3D, such as a floor plan or a sheet, throws
                // ArgumentException in this stub, whereas Revit exports those views too.
                var view = GetElement(viewId) as View3D ?? throw new ArgumentException($"{viewId} is not a 3D view.");
                var file = basePath + (options.ExportRange == ExportRange.SetOfViews ? ImageExportOptions.GetFileName(this, viewId) : "") + extension;
                using var image = Draw(view, options.PixelSize, options.FitDirection);
                image.Save(file, format);
            }
        }

        private Bitmap Draw(View3D view, int pixelSize, FitDirectionType fit)
        {
            var o = view.GetOrientation();
            var right = o.ForwardDirection.CrossProduct(o.UpDirection);
            var (extentX, extentY) = view.Extent;
            var (width, height) = fit == FitDirectionType.Horizontal
                ? (pixelSize, Math.Max(1, (int)(pixelSize * extentY / extentX)))
                : (Math.Max(1, (int)(pixelSize * extentX / extentY)), pixelSize);

            // camera space (x right, y up, z depth), then pixels
            PointF? ToPixel(XYZ p)
            {
                var d = p - o.EyePosition;
                var (x, y, z) = (d.DotProduct(right), d.DotProduct(o.UpDirection), d.DotProduct(o.ForwardDirection));
                if (view.IsPerspective && z < 0.1)
                    return null;
                var scale = view.IsPerspective ? View3D.TargetDistance / z : 1;
                return new PointF((float)((x * scale / extentX + 0.5) * width), (float)((0.5 - y * scale / extentY) * height));
            }

            var triangles = new List<(double Depth, PointF[] Corners, DrawingColor Colour)>();
            foreach (var element in new FilteredElementCollector(this, view.Id))
            {
                var transform = element.GeometryTransform;
                foreach (var face in element.Faces)
                {
                    var colour = (GetElement(face.MaterialId ?? ElementId.InvalidElementId) as Material)?.Color is { IsValid: true } c
                        ? DrawingColor.FromArgb(c.Red, c.Green, c.Blue)
                        : DrawingColor.Gray;
                    for (var i = 0; i + 2 < face.Indices.Count; i += 3)
                    {
                        var p = Enumerable.Range(i, 3).Select(k => transform.OfPoint(face.Points[face.Indices[k]])).ToArray();
                        var corners = p.Select(ToPixel).ToArray();
                        if (corners.Any(x => x == null))
                            continue;
                        var normal = (p[1] - p[0]).CrossProduct(p[2] - p[0]).Normalize();
                        var light = 0.4 + 0.6 * Math.Abs(normal.DotProduct(o.ForwardDirection));
                        var depth = p.Average(x => (x - o.EyePosition).DotProduct(o.ForwardDirection));
                        triangles.Add((depth, corners.Select(x => x!.Value).ToArray(),
                            DrawingColor.FromArgb((int)(colour.R * light), (int)(colour.G * light), (int)(colour.B * light))));
                    }
                }
            }

            var image = new Bitmap(width, height);
            using var graphics = Graphics.FromImage(image);
            graphics.Clear(DrawingColor.White);
            foreach (var (_, corners, colour) in triangles.OrderByDescending(t => t.Depth))
            {
                using var brush = new SolidBrush(colour);
                graphics.FillPolygon(brush, corners);
            }

            return image;
        }
    }
}
