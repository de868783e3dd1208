// Stand-in for the outside library SharpDX (SharpDX.Mathematics), written from the program's calls:
// only the plain value types that the archive library's model types hand out (Matrix, Vector2/3/4,
// Half, Half2/Half4). The NuGet package is not used because it brings Roslyn 1.3 assemblies along.
using System;

namespace SharpDX
{
    public struct Vector2
    {
        public float X, Y;
        public Vector2(float x, float y) { X = x; Y = y; }
    }

    public struct Vector3
    {
        public float X, Y, Z;
        public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }
    }

    public struct Vector4
    {
        public float X, Y, Z, W;
        public Vector4(float x, float y, float z, float w) { X = x; Y = y; Z = z; W = w; }
    }

    /// <summary>A 16-bit float; converts to and from float.</summary>
    public struct Half
    {
        public ushort RawValue;
        public Half(float value) { RawValue = BitConverter.HalfToUInt16Bits((System.Half)value); }
        public static implicit operator float(Half h) => (float)BitConverter.UInt16BitsToHalf(h.RawValue);
        public static implicit operator Half(float f) => new Half(f);
    }

    public struct Half2
    {
        public Half X, Y;
    }

    public struct Half4
    {
        public Half X, Y, Z, W;
    }

    /// <summary>Row-major 4x4 matrix, translation in M41..M43.</summary>
    public struct Matrix
    {
        public float M11, M12, M13, M14;
        public float M21, M22, M23, M24;
        public float M31, M32, M33, M34;
        public float M41, M42, M43, M44;

        public static readonly Matrix Identity = new Matrix { M11 = 1f, M22 = 1f, M33 = 1f, M44 = 1f };
    }
}
