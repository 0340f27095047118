/*
 * Two colour helpers on 0–1 RGB vectors: one turns a Kelvin temperature into an RGB tint using
 * piecewise log and power curves, and the other reduces a colour to one luminance value.
 */
using System;
using System.Numerics;

namespace ElraLor.LiveSync.Revit.Export
{
    public static class ColorTools
    {
        /// <summary>
        /// Converts color temperature (in Kelvin) to rgb color.
        /// </summary>
        /// <param name="kelvin">Color temperature (in Kelvin) to convert.</param>
        /// <returns>Rgb vector from 0.0 to 1.0 scale.</returns>
        public static Vector3 ConvertColorTemperatureToRgb(double kelvin)
        {
            // clamps number to 0-255 range
            double Clamp(double x)
            {
                if (x < 0)
                    return 0;

                if (x > 255)
                    return 255;

                return x;
            }

            // all calculations require kelvin / 100
            double temp = kelvin / 100;

            // variable declaration
            double red, green, blue;

            // At or below 6600 K red is full. For example, 6500 K gives temp 65, green ≈ 254.1 and
            // blue ≈ 250.0, or about (1, 0.997, 0.981).
            if (temp <= 66)
            {
                red = 255;
                green = temp;
                green = 99.4708025861 * Math.Log(green) - 161.1195681661;
                green = Clamp(green);
                // Within this branch the test holds only at exactly 66, and there blue is full.
                if (temp >= 66)
                {
                    blue = 255;
                }
                else if (temp <= 19)
                {
                    blue = 0;
                }
                else
                {
                    blue = temp - 10;
                    blue = 138.5177312231 * Math.Log(blue) - 305.0447927307;
                    blue = Clamp(blue);
                }
            }
            else
            {
                // Above 6600 K blue is full. For example, 10000 K feeds 40 to both power curves,
                // giving red ≈ 201.7 and green ≈ 218.1, or about (0.79, 0.86, 1).
                red = temp - 60;
                red = 329.698727446 * Math.Pow(red, -0.1332047592);
                red = Clamp(red);
                green = temp - 60;
                green = 288.1221695283 * Math.Pow(green, -0.0755148492);
                green = Clamp(green);
                blue = 255;
            }

            return new Vector3((float)(red / 255.0), (float)(green / 255.0), (float)(blue / 255.0));
        }

        public static double GetColorLuminance(Vector3 rgb)
        {
            // The weights add up to 1, so white gives 1 and black gives 0.
            return rgb.X * 0.2126 + rgb.Y * 0.7152 + rgb.Z * 0.0722;
        }
    }
}
