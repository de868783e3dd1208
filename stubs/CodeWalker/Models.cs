// Stand-in for the model and texture formats of the outside library CodeWalker.GameFiles / CodeWalker.Utils
// (YftFile, YdrFile, YddFile, YtdFile, PedFile and the types they expose), written from the program's calls.
// Nothing is parsed: Load throws NotSupportedException, which the preview code catches (no preview).
using System;
using SharpDX;

namespace CodeWalker.GameFiles
{
    internal static class ModelSupport
    {
        internal static NotSupportedException Error() => new NotSupportedException("model formats are not supported by this replacement");
    }

    public class YftFile
    {
        public FragType? Fragment { get; set; }
        public void Load(byte[] data, RpfFileEntry entry) => throw ModelSupport.Error();
    }

    public class YdrFile
    {
        public Drawable? Drawable { get; set; }
        public void Load(byte[] data, RpfFileEntry entry) => throw ModelSupport.Error();
    }

    public class YddFile
    {
        public Drawable[]? Drawables { get; set; }
        public DrawableDictionary? DrawableDict { get; set; }
        public void Load(byte[] data, RpfFileEntry entry) => throw ModelSupport.Error();
    }

    public class YtdFile
    {
        public TextureDictionary? TextureDict { get; set; }
        public void Load(byte[] data, RpfFileEntry entry) => throw ModelSupport.Error();
    }

    public class PedFile
    {
        public void Load(byte[] data, RpfFileEntry entry) => throw ModelSupport.Error();
    }

    public class ResourcePointerList64<T>
    {
        public T[]? data_items { get; set; }
    }

    public class FragType
    {
        public FragDrawable? Drawable { get; set; }
        public FragPhysicsLODGroup? PhysicsLODGroup { get; set; }
    }

    public class FragPhysicsLODGroup
    {
        public FragPhysicsLOD? PhysicsLOD1 { get; set; }
    }

    public class FragPhysicsLOD
    {
        public ResourcePointerList64<FragPhysTypeChild>? Children { get; set; }
        public FragTransforms? FragTransforms { get; set; }
        public Vector3 PositionOffset { get; set; }
    }

    public class FragTransforms
    {
        public Matrix[]? Matrices { get; set; }
    }

    public class FragPhysTypeChild
    {
        public ushort BoneTag { get; set; }
        public FragDrawable? Drawable1 { get; set; }
    }

    public class DrawableBase
    {
        public Skeleton? Skeleton { get; set; }
        public DrawableModelsBlock? DrawableModels { get; set; }
        public DrawableModel[]? AllModels { get; set; }
    }

    public class Drawable : DrawableBase
    {
        public string? Name { get; set; }
    }

    public class FragDrawable : DrawableBase
    {
    }

    public class DrawableDictionary
    {
        public ResourcePointerList64<Drawable>? Drawables { get; set; }
        public uint[]? Hashes { get; set; }
    }

    public class Skeleton
    {
        public BonesBlock? Bones { get; set; }
    }

    public class BonesBlock
    {
        public Bone[]? Items { get; set; }
    }

    public class Bone
    {
        public Matrix AbsTransform { get; set; }
    }

    public class DrawableModelsBlock
    {
        public DrawableModel[]? High { get; set; }
    }

    public class DrawableModel
    {
        public DrawableGeometry[]? Geometries { get; set; }
        public byte HasSkin { get; set; }
        public ushort BoneIndex { get; set; }
    }

    public class DrawableGeometry
    {
        public VertexData? VertexData { get; set; }
        public IndexBuffer? IndexBuffer { get; set; }
        public ShaderFX? Shader { get; set; }
    }

    public class IndexBuffer
    {
        public ushort[]? Indices { get; set; }
    }

    public enum VertexComponentType : byte
    {
        Nothing = 0,
        Half2,
        Half4,
        Float2,
        Float3,
        Float4,
        RGBA8SNorm,
    }

    public class VertexDeclaration
    {
        public VertexComponentType GetComponentType(int index) => VertexComponentType.Nothing;
    }

    public class VertexData
    {
        public VertexDeclaration? Info { get; set; }
        public byte[]? VertexBytes { get; set; }
        public int VertexCount { get; set; }
        public Vector2 GetVector2(int v, int c) => throw ModelSupport.Error();
        public Vector3 GetVector3(int v, int c) => throw ModelSupport.Error();
        public Vector4 GetRGBA8SNorm(int v, int c) => throw ModelSupport.Error();
        public Half2 GetHalf2(int v, int c) => throw ModelSupport.Error();
        public Half4 GetHalf4(int v, int c) => throw ModelSupport.Error();
    }

    public class ShaderFX
    {
        public ShaderParametersBlock? ParametersList { get; set; }
        public byte RenderBucket { get; set; }
    }

    public class ShaderParametersBlock
    {
        public ShaderParameter[]? Parameters { get; set; }
        public uint[]? Hashes { get; set; }
    }

    public class ShaderParameter
    {
        public byte DataType { get; set; }
        public object? Data { get; set; }
    }

    public class TextureBase
    {
        public string? Name { get; set; }
        public byte[]? Data { get; set; }
    }

    public class Texture : TextureBase
    {
        public int Width { get; set; }
        public int Height { get; set; }
        public int Levels { get; set; }
    }

    public class TextureDictionary
    {
        public ResourcePointerList64<Texture>? Textures { get; set; }
    }
}

namespace CodeWalker.Utils
{
    using CodeWalker.GameFiles;

    public static class DDSIO
    {
        /// <summary>Stand-in: textures are never decoded here.</summary>
        public static byte[]? GetPixels(Texture texture, int mip) => throw ModelSupport.Error();
    }
}

namespace CodeWalker.Core.Utils
{
    using System.Collections.Generic;
    using CodeWalker.GameFiles;

    /// <summary>Stand-in for the Gen9 (Enhanced) resource converter: nothing is converted.</summary>
    public class Gen9Converter
    {
        public string? InputFolder { get; set; }
        public string? OutputFolder { get; set; }
        public bool ProcessSubfolders { get; set; }
        public bool OverwriteExisting { get; set; }
        public bool CopyUnconverted { get; set; }
        public Action<string>? LogAction { get; set; }
        public Action<float>? ProgressAction { get; set; }
        public Action<bool>? StartStopAction { get; set; }
        public Action<string>? ErrorAction { get; set; }

        /// <summary>Reports that nothing was converted, then signals the stop.</summary>
        public void Convert()
        {
            const string msg = "Gen9 conversion is not available in this replacement; nothing was converted.";
            LogAction?.Invoke(msg);
            ErrorAction?.Invoke(msg);
            StartStopAction?.Invoke(false);
        }

        /// <summary>Returns the input unchanged, converted = false.</summary>
        public static byte[] TryConvert(byte[] data, string fileType, Action<string>? log, string relpath, bool isGen9Input, out bool converted)
        {
            converted = false;
            return data;
        }

        public static bool RequiresConversion(RpfResourceFileEntry entry) => false;
    }
}
