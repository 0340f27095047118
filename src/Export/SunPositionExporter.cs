/*
 * Turns a 3D view's sun and shadow settings into a sun description. Still images and sun studies
 * yield a date, time and location, while the lighting mode yields explicit azimuth and altitude
 * angles. A north angle taken from the project location's rotation is applied or left out,
 * depending on whether exported coordinates are map-relative (Origin or BasePoint).
 */
using System;
using System.Numerics;
using ElraLor.LiveSync.Revit.Model;
using Autodesk.Revit.DB;

namespace ElraLor.LiveSync.Revit.Export
{
    public class SunPositionExporter
    {
        /// <summary>
        /// Returns true only in lighting mode with RelativeToView set; a view without settings
        /// gives false.
        /// </summary>
        public bool HasViewDependentSunPosition(View3D view)
        {
            var settings = view.SunAndShadowSettings;
            return settings != null && settings.SunAndShadowType == SunAndShadowType.Lighting && settings.RelativeToView;
        }
        
        public SunPosition ExportSun(View3D view, DocumentCoordinateSystem coordinateSystem)
        {
            var settings = view.SunAndShadowSettings;
            if (settings == null)
            {
                return null;
            }
            
            double northAngle = 0.0D;
            var coordsRelativeToMap = coordinateSystem == DocumentCoordinateSystem.Origin ||
                                      coordinateSystem == DocumentCoordinateSystem.BasePoint;
            // If the element is missing or is not a ProjectLocation, the north angle stays 0.
            var location = view.Document.GetElement(settings.ProjectLocationId) as ProjectLocation;
            if (location != null)
            {
                var locationMatrix = MathHelper.TransformToMatrix4X4(location.GetTransform());
                // TransformNormal ignores translation, so only the location's rotation turns the X
                // axis; a rotation mapping X to +Y gives Atan2 = π/2.
                var north = Vector3.TransformNormal(Vector3.UnitX, locationMatrix);
                northAngle = Math.Atan2(north.Y, north.X); // radians
            }

            switch (settings.SunAndShadowType)
            {
                case SunAndShadowType.StillImage:
                case SunAndShadowType.OneDayStudy:
                case SunAndShadowType.MultiDayStudy:
                    var time = settings.ActiveFrameTime;
                    // A time zone of -5 with DST gives a -4 hour offset, and the shifted ticks are
                    // paired with that same offset.
                    var offset = TimeSpan.FromHours(settings.TimeZone + (settings.UsesDST ? 1 : 0));
                    time = time.Add(offset); // ActiveFrameTime is UTC: to the project's local time
                    return new DateTimeSunPosition {
                        LocationName = settings.ProjectLocationName,
                        Latitude = settings.Latitude,
                        Longitude = settings.Longitude,
                        Time = new DateTimeOffset(time.Ticks, offset),
                        NorthAngle = coordsRelativeToMap ? -northAngle : 0.0D };
                case SunAndShadowType.Lighting:
                    var azimuth = settings.Azimuth; // radians
                    var altitude = settings.Altitude; // radians

                    if (settings.RelativeToView) // view dependent
                    {
                        var orientation = view.GetOrientation();
                        var up = orientation.UpDirection.ToVector();
                        var forward = orientation.ForwardDirection.ToVector();
                        // The rows right, forward and up carry a view-space vector into world
                        // space, with right = forward × up.
                        var right = Vector3.Cross(forward, up);

                        var viewMatrix = new Matrix4x4(
                            right.X, right.Y, right.Z, 0,
                            forward.X, forward.Y, forward.Z, 0,
                            up.X, up.Y, up.Z, 0,
                            0, 0, 0, 1);

                        // In view space, azimuth runs from forward toward right and altitude up
                        // from the horizontal; azimuth 0 and altitude 0 give (0,1,0), which
                        // becomes the view's forward direction.
                        var viewSunDirection = new Vector4(
                            (float)Math.Sin(azimuth) * (float)Math.Cos(altitude),
                            (float)Math.Cos(azimuth) * (float)Math.Cos(altitude),
                            (float)Math.Sin(altitude),
                            0.0f
                        );

                        var sunVector = Vector4.Transform(viewSunDirection, viewMatrix);

                        // http://www.pveducation.org/pvcdrom/properties-of-sunlight/azimuth-angle
                        var proj = new Vector2(sunVector.X, sunVector.Y);
                        var projLength = proj.Length();
                        
                        var sunAltitude = Math.Atan2(sunVector.Z, projLength); // altitude

                        // Atan2(X, Y) measures the world azimuth from +Y toward +X, the same sense
                        // as the view-space angle.
                        var sunAzimuth = Math.Atan2(sunVector.X, sunVector.Y);

                        return new ExplicitSunPosition()
                        {
                            Azimuth = sunAzimuth + (coordsRelativeToMap ? 0.0D : northAngle),
                            Altitude = sunAltitude
                        };
                    }
                    else // world-based sun position, not view dependent
                    {
                        return new ExplicitSunPosition()
                        {
                            Azimuth = azimuth - (coordsRelativeToMap ? northAngle : 0.0D),
                            Altitude = altitude
                        };
                    }
                default:
                    // Any other sun type throws instead of returning null.
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
