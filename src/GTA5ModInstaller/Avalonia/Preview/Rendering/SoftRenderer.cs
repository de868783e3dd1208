// Stand-in: the software rasteriser of the model preview is not rebuilt here (a renderer is out of
// scope). OrbitCamera does the camera arithmetic its callers use; SoftRenderer draws nothing, so a
// thumbnail comes out as an empty (background) image.
using System;
using System.Collections.Generic;
using System.Numerics;
using GTA5ModInstaller.Avalonia.Preview.Model;

namespace GTA5ModInstaller.Avalonia.Preview.Rendering;

/// <summary>A camera circling a centre point: yaw and pitch in radians, distance in metres, vertical field of view in radians.</summary>
public sealed class OrbitCamera
{
    public float Yaw { get; }
    public float Pitch { get; }
    public float Distance { get; }
    public Vector3 Center { get; }
    public float Fov { get; }

    public OrbitCamera(float yaw, float pitch, float distance, Vector3 center, float fov)
    {
        Yaw = yaw;
        Pitch = pitch;
        Distance = distance;
        Center = center;
        Fov = fov;
    }

    /// <summary>The camera's right, up and forward (looking at the centre) unit vectors; Z is up.</summary>
    public (Vector3 right, Vector3 up, Vector3 forward) Basis()
    {
        var forward = Vector3.Normalize(new Vector3(
            -MathF.Cos(Pitch) * MathF.Sin(Yaw), -MathF.Cos(Pitch) * MathF.Cos(Yaw), -MathF.Sin(Pitch)));
        var right = Vector3.Normalize(Vector3.Cross(forward, Vector3.UnitZ));
        var up = Vector3.Cross(right, forward);
        return (right, up, forward);
    }

    /// <summary>The distance at which a box's bounding sphere fills the view, plus a margin.</summary>
    public float FitDistance(Vector3 min, Vector3 max, float aspect, float fitMargin, bool declinationAware)
    {
        float radius = (max - min).Length() * 0.5f;
        float halfFov = MathF.Min(Fov, 2 * MathF.Atan(MathF.Tan(Fov / 2) * aspect)) / 2;
        if (declinationAware)
            halfFov *= MathF.Max(0.5f, MathF.Cos(Pitch));
        return radius / MathF.Sin(halfFov) * (1 + fitMargin);
    }
}

/// <summary>Stand-in renderer: leaves the pixel buffer as it is.</summary>
public sealed class SoftRenderer
{
    public void Render(List<PreviewMesh> meshes, OrbitCamera camera, bool showtexture, uint[] pixels, int width, int height, int tint)
    {
    }
}
