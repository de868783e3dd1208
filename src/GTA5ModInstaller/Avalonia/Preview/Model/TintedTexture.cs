using System;
using System.Collections.Generic;

namespace GTA5ModInstaller.Avalonia.Preview.Model;

/// <summary>How a surface is drawn: solid, or with its edges softened (decals, glass).</summary>
public enum SurfaceKind { Opaque, Softened }

/// <summary>
/// A diffuse texture with its tint palette: each palette row is one tint; tint 0 is the texture as it
/// is, tint n multiplies it by the palette colour of row n.
/// </summary>
public sealed class TintedTexture
{
    private readonly uint[] _pixels;
    private readonly int _width, _height;
    private readonly uint[] _palette;
    private readonly int _paletteWidth, _paletteHeight;
    private readonly Dictionary<int, PreviewTexture> _cache = new();

    public TintedTexture(uint[] pixels, int width, int height, uint[] palette, int paletteWidth, int paletteHeight)
    {
        _pixels = pixels;
        _width = width;
        _height = height;
        _palette = palette;
        _paletteWidth = paletteWidth;
        _paletteHeight = paletteHeight;
    }

    public PreviewTexture Get(int tint)
    {
        lock (_cache)
        {
            if (_cache.TryGetValue(tint, out var done)) return done;
            var result = tint <= 0 || _paletteHeight <= 0
                ? new PreviewTexture(_width, _height, _pixels)
                : new PreviewTexture(_width, _height, Tint(_palette[Math.Min(tint, _paletteHeight - 1) * _paletteWidth + _paletteWidth / 2]));
            return _cache[tint] = result;
        }
    }

    private uint[] Tint(uint colour)
    {
        var output = new uint[_pixels.Length];
        for (int i = 0; i < _pixels.Length; i++)
        {
            uint p = _pixels[i];
            uint b = (p & 0xFF) * (colour & 0xFF) / 255;
            uint g = ((p >> 8) & 0xFF) * ((colour >> 8) & 0xFF) / 255;
            uint r = ((p >> 16) & 0xFF) * ((colour >> 16) & 0xFF) / 255;
            output[i] = (p & 0xFF000000) | (r << 16) | (g << 8) | b;
        }
        return output;
    }
}
