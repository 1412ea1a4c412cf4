#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
#endregion

namespace PenyFarthingRacer
{
    /// <summary>
    /// The height field a terrain model carries as its Tag: a grid of heights, heights[x, z],
    /// spaced evenly and centred on the origin.
    /// </summary>
    public class HeightMapInfo
    {
        #region Fields
        float terrainScale;
        float[,] heights;
        Vector3 heightmapPosition;
        float heightmapWidth;
        float heightmapHeight;
        #endregion

        #region Initialization
        public HeightMapInfo(float[,] heights, float terrainScale)
        {
            this.heights = heights;
            this.terrainScale = terrainScale;

            heightmapWidth = (heights.GetLength(0) - 1) * terrainScale;
            heightmapHeight = (heights.GetLength(1) - 1) * terrainScale;

            // The corner with the smallest x and z.
            heightmapPosition = new Vector3(-heightmapWidth / 2, 0, -heightmapHeight / 2);
        }
        #endregion

        #region Queries
        /// <summary>
        /// Whether the position's x and z lie over the grid (edges included).
        /// </summary>
        public bool IsOnHeightmap(Vector3 position)
        {
            Vector3 positionOnHeightmap = position - heightmapPosition;

            return positionOnHeightmap.X >= 0 && positionOnHeightmap.X <= heightmapWidth &&
                   positionOnHeightmap.Z >= 0 && positionOnHeightmap.Z <= heightmapHeight;
        }

        /// <summary>
        /// The surface height under x and z, interpolated between the four surrounding grid
        /// points. Off the grid, the position is clamped to the nearest edge.
        /// </summary>
        public float GetHeight(Vector3 position)
        {
            Vector3 positionOnHeightmap = position - heightmapPosition;
            float x = MathHelper.Clamp(positionOnHeightmap.X, 0, heightmapWidth) / terrainScale;
            float z = MathHelper.Clamp(positionOnHeightmap.Z, 0, heightmapHeight) / terrainScale;

            // The cell's lower corner, kept one short of the far edge so the cell has four points.
            int left = Math.Min((int)x, heights.GetLength(0) - 2);
            int top = Math.Min((int)z, heights.GetLength(1) - 2);
            float xNormalized = x - left;
            float zNormalized = z - top;

            float topHeight = MathHelper.Lerp(heights[left, top], heights[left + 1, top], xNormalized);
            float bottomHeight = MathHelper.Lerp(heights[left, top + 1], heights[left + 1, top + 1], xNormalized);

            return MathHelper.Lerp(topHeight, bottomHeight, zNormalized);
        }
        #endregion
    }

    /// <summary>
    /// Reads a HeightMapInfo from a model file's tokens: spacing, width, depth, then width * depth
    /// heights, one row of width values per z.
    /// </summary>
    public class HeightMapInfoReader : ContentTypeReader<HeightMapInfo>
    {
        protected override HeightMapInfo Read(ContentReader input, HeightMapInfo existingInstance)
        {
            float terrainScale = input.ReadSingle();
            int width = input.ReadInt32();
            int depth = input.ReadInt32();

            float[,] heights = new float[width, depth];
            for (int z = 0; z < depth; z++)
                for (int x = 0; x < width; x++)
                    heights[x, z] = input.ReadSingle();

            return new HeightMapInfo(heights, terrainScale);
        }
    }
}
