/*
 * Turns a texture's pixel buffer into normalized RGB vectors, lets a subclass rewrite them, and
 * writes the results back in place. ApplyTo treats the buffer from GetArgbPtr as four bytes per
 * pixel: blue, green and red at offsets 0 to 2, and alpha at offset 3. ApplyTo never changes
 * alpha. Each nested record implements ProcessRgb as one per-pixel transform. Because every
 * ApplyTo call changes the same buffer in place, successive calls build on each other.
 * RemoveAlphaChannel sets only the alpha bytes and skips the float round trip.
 */
using System;
using System.Numerics;
using LiveSyncNET;

namespace ElraLor.LiveSync.Revit.Export.Materials;

/// <summary>
/// Process image in order to synchronize it with LiveSync
/// </summary>
public abstract record ImageProcessor
{
    /// <summary>
    /// Process RGB values of input array. In each cell the RGB values are represented in RGB order.
    /// The value of '1' represents the maximum value of channel, '0' represents the minimum value of the channel.
    /// </summary>
    /// <param name="rgb">Array to process</param>
    public abstract void ProcessRgb(Vector3[] rgb);

    /// <summary>
    /// Process the asset
    /// </summary>
    /// <param name="asset">Asset to process</param>
    /// <exception cref="Exception"></exception>
    public unsafe void ApplyTo(TextureAsset asset)
    { 
        // Clamps to the range 0 to 1 before scaling, so out-of-range results such as 1.2 give 255
        // instead of wrapping in the byte cast. With Math.Round's default half-to-even rounding,
        // 0.5 gives 127.5, which rounds to 128.
        byte ToByte(float by) => by <= 0
            ? (byte)0
            : by >= 1
                ? (byte)255
                : (byte)Math.Round(by * 255);
        
        ulong size = 0;
        uint width = 0;
        uint height = 0;
        // The size is divided by 4 below to get a pixel count, so it is used here as a byte count.
        var argb = asset.GetArgbPtr(ref size, ref width, ref height);
        // The checked cast throws OverflowException rather than truncating when there are more
        // than int.MaxValue pixels. Any trailing bytes beyond a multiple of 4 are ignored.
        var arraySize = checked((int)(size / 4));
        
        var array = new Vector3[arraySize];
        
        for (var i = 0; i < arraySize; i++)
        {
            // Bytes come in B, G, R order, so the vector is built in reverse to give X = red, Y =
            // green, Z = blue. For example, bytes 0, 128, 255 become (1, 0.502, 0).
            var blue = argb[i * 4 + 0] / 255f;
            var green = argb[i * 4 + 1] / 255f;
            var red = argb[i * 4 + 2] / 255f;
            var rgb = new Vector3(red, green, blue);
            array[i] = rgb;
        }
        
        ProcessRgb(array);
        
        for (var i = 0; i < arraySize; i++)
        {
            var rgb = array[i];
            // Writes the channels back in the same reversed order and leaves the alpha byte at
            // offset 3 as it was.
            argb[i * 4 + 0] = ToByte(rgb.Z);
            argb[i * 4 + 1] = ToByte(rgb.Y);
            argb[i * 4 + 2] = ToByte(rgb.X);
        }
    }
    
    /// <summary>
    /// Remove alpha channel from texture (3x faster)
    /// </summary>
    /// <param name="asset"></param>
    /// <exception cref="Exception"></exception>
    public static unsafe void RemoveAlphaChannel(TextureAsset asset)
    { 
        ulong size = 0;
        uint width = 0;
        uint height = 0;
        var argb = asset.GetArgbPtr(ref size, ref width, ref height);
        var arraySize = checked((int)(size / 4));

        // Writes only offset 3 of each pixel, making every pixel fully opaque while the color
        // bytes stay unchanged.
        for (var i = 0; i < arraySize; i++)
            argb[i * 4 + 3] = 255;
    }

    #region Built-in Image Processors
    
    /// <summary>
    /// Default image processor
    /// </summary>
    public record DefaultImageProcessor : ImageProcessor
    {
        /// <summary>
        /// Whether to invert color
        /// </summary>
        public bool Invert { get; init; }

        /// <summary>
        /// Brightness
        /// </summary>
        public double Brightness { get; init; } = 1;

        /// <inheritdoc cref="ImageProcessor.ProcessRgb"/>
        public override void ProcessRgb(Vector3[] rgb)
        {
            // A brightness of exactly 1 changes nothing, so the multiply is skipped. Any other
            // value, including 0, is applied.
            var processBrightness = !Brightness.Equals(1.0);
            switch (Invert)
            {
                case true when processBrightness:
                {
                    // Brightness is applied before inverting. With Brightness 0.5, a channel of
                    // 0.8 becomes 1 - 0.4 = 0.6.
                    for (var i = 0; i < rgb.Length; i++)
                        rgb[i] = Vector3.One - rgb[i] * (float)Brightness;
                    break;
                }
                
                case true:
                {
                    for (var i = 0; i < rgb.Length; i++)
                        rgb[i] = Vector3.One - rgb[i];
                    break;
                }

                default:
                {
                    if (processBrightness)
                        for (var i = 0; i < rgb.Length; i++)
                            rgb[i] = rgb[i] * (float)Brightness;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Fade to color
    /// </summary>
    public record ImageFadeImageProcessor : ImageProcessor
    {
        /// <summary>
        /// Color to fade to
        /// </summary>
        public Vector3 Color { get; init; }

        /// <summary>
        /// Fade percentage
        /// </summary>
        public double ImageFade { get; init; }

        /// <inheritdoc cref="ImageProcessor.ProcessRgb"/>
        public override void ProcessRgb(Vector3[] rgb)
        {
            // ImageFade is the share kept from the image: 0 gives Color everywhere and 1 leaves
            // the image unchanged. With 0.25, a channel of 0.8 and a color channel of 0.4 give 0.2
            // + 0.3 = 0.5.
            for (var i = 0; i < rgb.Length; i++) 
                rgb[i] = rgb[i] * (float)ImageFade + Color * (float)(1.0 - ImageFade);
        }
    }

    /// <summary>
    /// Tint image
    /// </summary>
    public record TintImageProcessor : ImageProcessor
    {
        /// <summary>
        /// Color for tint
        /// </summary>
        public Vector3 Color { get; init; }

        /// <inheritdoc cref="ImageProcessor.ProcessRgb"/>
        public override void ProcessRgb(Vector3[] rgb)
        {
            // Multiplies component by component, so white leaves pixels unchanged. Tint (1, 0.5,
            // 0) turns gray 0.8 into (0.8, 0.4, 0).
            for (var i = 0; i < rgb.Length; i++) 
                rgb[i] = rgb[i] * Color;
        }
    }

    /// <summary>
    /// Image to grayscale
    /// </summary>
    public record GrayscaleImageProcessor : ImageProcessor
    {
        /// <inheritdoc cref="ImageProcessor.ProcessRgb"/>
        public override void ProcessRgb(Vector3[] rgb)
        {
            for (var i = 0; i < rgb.Length; i++)
            {
                // The single luminance value is copied into all three channels, which makes the
                // pixel gray.
                var y = ColorTools.GetColorLuminance(rgb[i]);
                rgb[i] = new Vector3((float)y);
            }
        }
    }

    /// <summary>
    /// Reverse y of normal
    /// </summary>
    public record FixNormalMapImageProcessor : ImageProcessor
    {
        /// <inheritdoc cref="ImageProcessor.ProcessRgb"/>
        public override void ProcessRgb(Vector3[] rgb)
        {
            // Mirrors only the green channel to reverse the normal's Y direction. A value of 0.25
            // becomes 0.75, and 0.5 stays 0.5.
            for (var i = 0; i < rgb.Length; i++) 
                rgb[i].Y = 1.0f - rgb[i].Y;
        }
    }
    
    #endregion
}
