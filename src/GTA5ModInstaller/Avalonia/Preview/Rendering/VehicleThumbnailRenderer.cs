using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
using GTA5ModInstaller.Avalonia.Preview.Model;
using SkiaSharp;

namespace GTA5ModInstaller.Avalonia.Preview.Rendering;

/// <summary>
/// Paints the thumbnail of a weapon model directly from the converted
/// <see cref="PreviewMesh"/> data with the <see cref="SoftRenderer"/>.
///
/// The camera is posed three-quarters front and fitted so every vertex of the
/// visible parts lands inside the frame. The rendered subject is then cropped,
/// centred and scaled onto a light backdrop.
/// </summary>
public static class VehicleThumbnailRenderer
{
    // 30 degree vertical field of view.
    private const float Fov = 0.5235988f;

    // Three-quarters front, seen slightly from above.
    private const float DefaultYaw = 2.5830874f;
    private const float DefaultPitch = 0.24434611f;

    /// <summary>
    /// Renders the model at twice the requested resolution, fits it into the
    /// poster and writes it as PNG.
    /// Every failure returns false rather than throwing — a missing thumbnail
    /// must never fail an installation that otherwise succeeded.
    /// </summary>
    public static bool SaveThumbnail(WeaponModel model, string destinationPngPath,
        int width = 640, int height = 360, float? customYaw = null,
        float? customPitch = null)
    {
        // A missing model or a blank path produces no picture and never reaches the file system.
        if (model == null || string.IsNullOrWhiteSpace(destinationPngPath))
        {
            return false;
        }

        try
        {
            List<PreviewPiece> pieces = model.Pieces
                .Where(p => p.DefaultVisible && !p.IsEmpty).ToList();
            // No piece is visible by default, so fall back to every non-empty piece rather than
            // skipping the picture.
            if (pieces.Count == 0)
            {
                pieces = model.Pieces.Where(p => !p.IsEmpty).ToList();
            }
            if (pieces.Count == 0)
            {
                return false;
            }

            List<PreviewMesh> meshes = pieces.SelectMany(p => p.Meshes).ToList();
            if (meshes.Count == 0)
            {
                return false;
            }

            (Vector3 min, Vector3 max) = model.Bounds(pieces);
            Vector3 center = (min + max) * 0.5f;

            // Rendering at twice the size lets the CatmullRom downscale below smooth the edges.
            int rw = width * 2;                 // supersample, then scale down
            int rh = height * 2;
            float aspect = (float)rw / rh;

            float yaw = customYaw ?? DefaultYaw;
            float pitch = customPitch ?? DefaultPitch;

            OrbitCamera probe = new OrbitCamera(yaw, pitch, 1.0f, center, Fov);
            (Vector3 right, Vector3 up, Vector3 forward) = probe.Basis();
            // Shrinking the half-extents to 95% keeps every vertex 5% inside the frame edge.
            const float Margin = 0.95f;          // leave a thin border
            float halfH = MathF.Tan(Fov / 2) * Margin;
            float halfW = halfH * aspect;

            // The 0.001 floor keeps the camera off the centre even for a degenerate model.
            float distance = 0.001f;
            int projected = 0;
            foreach (PreviewMesh mesh in meshes)
            {
                if (mesh.Positions == null)
                {
                    continue;
                }
                for (int i = 0; i < mesh.Positions.Length; i += 3)
                {
                    Vector3 local = new Vector3(
                        mesh.Positions[i],
                        mesh.Positions[i + 1],
                        mesh.Positions[i + 2]) - center;
                    // Depth from the camera is distance + along, so a vertex must satisfy |offset|
                    // / (distance + along) <= halfW (or halfH). With 1280x720, halfH = tan(15°) *
                    // 0.95 ≈ 0.2545; a vertex 0.5 up with along 0 needs distance ≈ 1.96.
                    float along = Vector3.Dot(local, forward);
                    float needed =
                        MathF.Max(
                            MathF.Abs(Vector3.Dot(local, right)) / halfW,
                            MathF.Abs(Vector3.Dot(local, up)) / halfH)
                        - along;
                    if (needed > distance)
                    {
                        distance = needed;
                    }
                    projected++;
                }
            }

            // If no vertex needed more than the floor, fit the bounding box instead.
            float fitted = projected > 0 && distance > 0.001f
                ? distance
                : Math.Max(
                    0.001f,
                    probe.FitDistance(
                        min,
                        max,
                        aspect,
                        fitMargin: 0.05f,
                        declinationAware: false));

            OrbitCamera camera = new OrbitCamera(yaw, pitch, fitted, center, Fov);
            SoftRenderer renderer = new SoftRenderer();
            // The buffer starts all zero, and the crop scan below reads any pixel still 0 as
            // background.
            uint[] backbuffer = new uint[rw * rh];
            renderer.Render(meshes, camera, showtexture: true, backbuffer, rw, rh, tint: 0);

            using SKImage source = SKImage.FromPixelCopy(
                new SKImageInfo(rw, rh, SKColorType.Bgra8888, SKAlphaType.Premul),
                System.Runtime.InteropServices.MemoryMarshal.AsBytes(backbuffer.AsSpan()),
                rw * 4);
            // FromPixelCopy returns null rather than throwing when it cannot build the image.
            if (source == null)
            {
                return false;
            }

            // The part of the frame that actually holds geometry; the poster
            // is composed around it.
            int minX = rw, maxX = -1, minY = rh, maxY = -1;
            // The bounds start inverted (min = size, max = -1), so a frame with no drawn pixel
            // fails the check below.
            for (int y = 0; y < rh; y++)
            {
                int row = y * rw;
                for (int x = 0; x < rw; x++)
                {
                    if (backbuffer[row + x] == 0)
                    {
                        continue;
                    }
                    if (x < minX) minX = x;
                    if (x > maxX) maxX = x;
                    if (y < minY) minY = y;
                    if (y > maxY) maxY = y;
                }
            }

            using SKSurface surface = SKSurface.Create(new SKImageInfo(
                width, height, SKColorType.Bgra8888, SKAlphaType.Premul));
            SKCanvas c = surface.Canvas;
            SKRect dstAll = new SKRect(0, 0, width, height);

            using (SKPaint backing = new SKPaint())
            {
                // A very light radial gradient behind the subject rather than
                // flat white.
                backing.Shader = SKShader.CreateRadialGradient(
                    new SKPoint(dstAll.MidX, dstAll.MidY * 0.45f),
                    width * 0.65f,
                    new[] { new SKColor(250, 252, 255), new SKColor(214, 222, 232) },
                    SKShaderTileMode.Clamp);
                c.DrawRect(dstAll, backing);
            }

            // A gentle contrast lift applied while the render is drawn onto
            // the poster.
            const float PosterLift = 1.08f;
            // The offset keeps mid-grey fixed: 128/255 * 1.08 - 0.0402 ≈ 128/255, so darks darken
            // and lights brighten.
            float posterOffset = (1f - PosterLift) * 128f / 255f;
            float[] posterLight =
            {
                PosterLift, 0, 0, 0, posterOffset,
                0, PosterLift, 0, 0, posterOffset,
                0, 0, PosterLift, 0, posterOffset,
                0, 0, 0, 1, 0
            };

            SKRect srcRect, dstRect;
            if (maxX >= minX && maxY >= minY)
            {
                // Fit the subject into 86% of the width and 82% of the height,
                // centred in the poster.
                float sceneW = maxX - minX + 1f;
                float sceneH = maxY - minY + 1f;
                float maxW = width * 0.86f;
                float maxH = height * 0.82f;
                // Uniform scale, which may also enlarge a small subject. A 1000x400 crop into
                // 640x360 gives min(550.4/1000, 295.2/400) = 0.5504, drawn 550x220 at (44.8,
                // 69.9).
                float scale = Math.Min(maxW / sceneW, maxH / sceneH);
                float drawW = sceneW * scale;
                float drawH = sceneH * scale;
                float left = (width - drawW) * 0.5f;
                float top = (height - drawH) * 0.5f;
                // The max bounds are inclusive pixels, hence the +1 on the right and bottom edges.
                srcRect = new SKRect(minX, minY, maxX + 1, maxY + 1);
                dstRect = new SKRect(left, top, left + drawW, top + drawH);
            }
            else
            {
                // Nothing rendered: keep the whole frame rather than inventing
                // a crop out of garbage bounds.
                srcRect = new SKRect(0, 0, rw, rh);
                dstRect = dstAll;
            }

            using (SKPaint posterPaint = new SKPaint())
            {
                posterPaint.IsAntialias = true;
                posterPaint.ColorFilter = SKColorFilter.CreateColorMatrix(posterLight);
                // The cubic resampler keeps thin edges crisp under the resize.
                SKSamplingOptions sampling = new SKSamplingOptions(SKCubicResampler.CatmullRom);
                c.DrawImage(source, srcRect, dstRect, sampling, posterPaint);
            }

            // Flush before the snapshot so every pending draw lands in the image.
            c.Flush();

            using SKImage finished = surface.Snapshot();
            using SKData data = finished.Encode(SKEncodedImageFormat.Png, 100);
            // A bare file name has no directory part, so nothing is created and the file goes to
            // the current directory.
            string directory = Path.GetDirectoryName(destinationPngPath);
            if (!string.IsNullOrWhiteSpace(directory) && !Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
            using FileStream stream = File.Create(destinationPngPath);
            data.SaveTo(stream);
            return true;
        }
        catch (Exception)
        {
            // Any failure, including encoding or file errors, leaves no thumbnail and reports
            // false.
            return false;
        }
    }
}
