using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

namespace GTA5ModInstaller.Avalonia.Preview.Model;

/// <summary>
/// A triangle batch carrying its own material.
/// </summary>
public sealed class PreviewMesh
{
    /// <summary>x,y,z per vertex, in metres.</summary>
    public required float[] Positions { get; init; }
    public required float[] Normals { get; init; }
    public required float[] Uvs { get; init; }
    public required int[] Indices { get; init; }

    /// <summary>Diffuse texture, if any.</summary>
    public PreviewTexture? Texture { get; init; }

    /// <summary>
    /// Per-tint textures, used for tint index >= 1.
    /// </summary>
    public TintedTexture? Tinted { get; init; }

    public SurfaceKind Kind { get; init; }

    /// <summary>
    /// Positions is a flat x,y,z array, so three floats make one vertex.
    /// </summary>
    public int VertexCount => Positions.Length / 3;

    /// <summary>
    /// Each triangle takes three entries in Indices.
    /// </summary>
    public int TriangleCount => Indices.Length / 3;

    /// <summary>The surface in <paramref name="tint"/>, falling back to the default source.</summary>
    public PreviewTexture? TextureFor(int tint) =>
        tint > 0 && Tinted is not null ? Tinted.Get(tint) : Texture;
}

/// <summary>
/// One renderable weapon part. Pieces are what the view toggles on and off.
/// </summary>
public sealed class PreviewPiece
{
    public required string Id { get; init; }
    public required string Label { get; init; }

    public required string Kind { get; init; }

    /// <summary>Skeleton bone this piece attaches to, when known.</summary>
    public string? Bone { get; init; }

    /// <summary>
    /// Which attachment point this part fits. Null for intrinsic parts.
    /// </summary>
    public string? Slot { get; set; }

    /// <summary>Description of the slot.</summary>
    public string? SlotDescription { get; set; }

    /// <summary>
    /// A part of the ped's own rig rather than something fitted to the weapon.
    /// </summary>
    public bool IsPedPart { get; set; }

    /// <summary>Drawn on load; false for slots and extras that start hidden.</summary>
    public bool DefaultVisible { get; init; }

    public string? Note { get; set; }

    /// <summary>
    /// False for a part that could not be placed on the skeleton.
    /// </summary>
    public bool Attached { get; init; } = true;

    public List<PreviewMesh> Meshes { get; } = [];

    /// <summary>
    /// Starts inverted so the first Vector3.Min/Max takes the real value. A piece whose bounds are
    /// never set keeps Min &gt; Max.
    /// </summary>
    public Vector3 Min { get; set; } = new(float.MaxValue);

    public Vector3 Max { get; set; } = new(float.MinValue);

    public int Triangles => Meshes.Sum(m => m.TriangleCount);

    /// <summary>
    /// Emptiness counts meshes only; a mesh with no vertices still makes the piece non-empty.
    /// </summary>
    public bool IsEmpty => Meshes.Count == 0;
}

/// <summary>
/// Fully decoded diffuse texture with its mip chain.
/// </summary>
public sealed class PreviewTexture
{
    public int Width { get; }

    public int Height { get; }

    /// <summary>Mip levels, level 0 first.</summary>
    public uint[][] Levels { get; }
    public int[] LevelWidths { get; }
    public int[] LevelHeights { get; }
    public bool HasAlpha { get; }

    /// <summary>
    /// Width and height must be at least 1, and level0 must hold width * height pixels in rows; a
    /// zero size makes the clamped indices negative.
    /// </summary>
    public PreviewTexture(int width, int height, uint[] level0)
    {
        List<uint[]> levels = [level0];
        List<int> levelWidths = [width];
        List<int> levelHeights = [height];
        int w = width, h = height;
        uint[] current = level0;
        // The chain runs down to 1x1, e.g. 4x2 → 2x1 → 1x1. Halving rounds down, so an odd last
        // column or row is not sampled. Once a side is 1, the clamps repeat that row or column.
        while (w > 1 || h > 1)
        {
            int nw = Math.Max(1, w / 2), nh = Math.Max(1, h / 2);
            uint[] next = new uint[nw * nh];
            for (int y = 0; y < nh; y++)
            {
                int y0 = Math.Min(h - 1, y * 2), y1 = Math.Min(h - 1, y * 2 + 1);
                for (int x = 0; x < nw; x++)
                {
                    int x0 = Math.Min(w - 1, x * 2), x1 = Math.Min(w - 1, x * 2 + 1);
                    next[y * nw + x] = Average(
                        current[y0 * w + x0], current[y0 * w + x1],
                        current[y1 * w + x0], current[y1 * w + x1]);
                }
            }
            levels.Add(next);
            levelWidths.Add(nw);
            levelHeights.Add(nh);
            current = next;
            (w, h) = (nw, nh);
        }
        Width = width;
        Height = height;
        Levels = [.. levels];
        LevelWidths = [.. levelWidths];
        LevelHeights = [.. levelHeights];
        // Alpha is the top byte; only a pixel under 250 marks the texture as transparent, so
        // near-opaque edges still count as opaque.
        HasAlpha = level0.Any(p => p >> 24 < 250);
    }

    /// <summary>Per-channel average, rounded.</summary>
    private static uint Average(uint a, uint b, uint c, uint d)
    {
        // Adding 2 before dividing by 4 rounds to nearest: 1+1+1+2 = 5 gives 1, 2+2+2+1 = 7 gives
        // 2. The sum is at most 1022, so it cannot spill into the next channel.
        uint Ch(int shift) =>
            (((a >> shift) & 255) + ((b >> shift) & 255) + ((c >> shift) & 255) + ((d >> shift) & 255) + 2) / 4;
        return (Ch(24) << 24) | (Ch(16) << 16) | (Ch(8) << 8) | Ch(0);
    }
}

/// <summary>
/// A weapon's renderable parts and tints.
/// </summary>
public sealed class WeaponModel
{
    public required string Name { get; init; }

    public int TextureCount { get; set; }

    public List<PreviewPiece> Pieces { get; } = [];

    /// <summary>
    /// The swatch for each tint, in order.
    /// </summary>
    public List<WeaponTint> Tints { get; } = [];

    public int Triangles => Pieces.Sum(p => p.Triangles);

    public List<string> Warnings { get; } = [];

    /// <summary>Bounds over <paramref name="pieces"/>, falling back to every piece.</summary>
    public (Vector3 Min, Vector3 Max) Bounds(IEnumerable<PreviewPiece>? pieces = null)
    {
        Vector3 min = new(float.MaxValue), max = new(float.MinValue);
        // Only null selects every piece; an empty list still yields the zero box.
        foreach (PreviewPiece p in pieces ?? Pieces)
        {
            if (p.IsEmpty)
            {
                continue;
            }
            min = Vector3.Min(min, p.Min);
            max = Vector3.Max(max, p.Max);
        }
        // Min still above Max means no non-empty piece contributed, so a zero box at the origin is
        // returned instead of infinite bounds.
        return min.X > max.X ? (Vector3.Zero, Vector3.Zero) : (min, max);
    }
}

/// <summary>One entry of a weapon's tint order.</summary>
public sealed record WeaponTint(int Index, string Name, uint Swatch);
