// Stand-in for the XNA Framework 3.1: vertex buffers, declarations and the VertexPositionTexture vertex.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// A vertex buffer; keeps the vertices given.
    /// </summary>
    public class VertexBuffer
    {
        Array data;

        public VertexBuffer(GraphicsDevice graphicsDevice, int sizeInBytes, BufferUsage usage)
        {
            SizeInBytes = sizeInBytes;
        }

        public int SizeInBytes { get; private set; }

        public void SetData<T>(T[] data) where T : struct
        {
            this.data = (T[])data.Clone();
        }

        /// <summary>Nothing to release: the vertices are ordinary memory.</summary>
        public void Dispose() { }
    }

    /// <summary>
    /// A vertex declaration; keeps its elements.
    /// </summary>
    public class VertexDeclaration
    {
        VertexElement[] elements;

        public VertexDeclaration(GraphicsDevice graphicsDevice, VertexElement[] elements)
        {
            this.elements = (VertexElement[])elements.Clone();
        }

        /// <summary>Nothing to release.</summary>
        public void Dispose() { }
    }

    /// <summary>
    /// One element of a vertex's layout.
    /// </summary>
    public struct VertexElement
    {
        public short Stream;
        public short Offset;
        public VertexElementFormat VertexElementFormat;
        public VertexElementMethod VertexElementMethod;
        public VertexElementUsage VertexElementUsage;
        public byte UsageIndex;

        public VertexElement(short stream, short offset, VertexElementFormat elementFormat,
                             VertexElementMethod elementMethod, VertexElementUsage elementUsage, byte usageIndex)
        {
            Stream = stream;
            Offset = offset;
            VertexElementFormat = elementFormat;
            VertexElementMethod = elementMethod;
            VertexElementUsage = elementUsage;
            UsageIndex = usageIndex;
        }
    }

    /// <summary>
    /// A vertex with a position and texture coordinates (20 bytes).
    /// </summary>
    public struct VertexPositionTexture
    {
        public Vector3 Position;
        public Vector2 TextureCoordinate;

        public VertexPositionTexture(Vector3 position, Vector2 textureCoordinate)
        {
            Position = position;
            TextureCoordinate = textureCoordinate;
        }

        public static readonly VertexElement[] VertexElements = new VertexElement[]
        {
            new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, 12, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0),
        };

        public static int SizeInBytes { get { return 20; } }
    }
}
