// Stands in for Unity's tilemaps: a grid of tiles at cellSize, cell (0, 0, 0) at the origin.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Tilemaps
{
    public class TileBase : Object
    {
    }

    public class Tile : TileBase
    {
    }

    public class Tilemap : Component
    {
        private readonly Dictionary<Vector3Int, TileBase> tiles = new Dictionary<Vector3Int, TileBase>();
        public Vector3 cellSize = new Vector3(1, 1, 1);

        public BoundsInt cellBounds
        {
            get
            {
                var cells = tiles.Keys.ToList();
                return new BoundsInt
                {
                    min = new Vector3Int(cells.Min(c => c.x), cells.Min(c => c.y), cells.Min(c => c.z)),
                    max = new Vector3Int(cells.Max(c => c.x) + 1, cells.Max(c => c.y) + 1, cells.Max(c => c.z) + 1)
                };
            }
        }

        public void SetTile(Vector3Int cell, TileBase tile)
        {
            tiles[cell] = tile;
        }

        public TileBase GetTile(Vector3Int cell)
        {
            tiles.TryGetValue(cell, out var tile);
            return tile;
        }

        public TileBase[] GetTilesBlock(BoundsInt bounds)
        {
            var block = new List<TileBase>();
            for (int z = bounds.min.z; z < bounds.max.z; z++)
            {
                for (int y = bounds.min.y; y < bounds.max.y; y++)
                {
                    for (int x = bounds.min.x; x < bounds.max.x; x++)
                    {
                        block.Add(GetTile(new Vector3Int(x, y, z)));
                    }
                }
            }
            return block.ToArray();
        }

        public Vector3Int WorldToCell(Vector3 position)
        {
            return new Vector3Int((int)Math.Floor(position.x / cellSize.x), (int)Math.Floor(position.y / cellSize.y), (int)Math.Floor(position.z / cellSize.z));
        }

        /// <summary>The cell's corner.</summary>
        public Vector3 CellToWorld(Vector3Int cell)
        {
            return new Vector3(cell.x * cellSize.x, cell.y * cellSize.y, cell.z * cellSize.z);
        }
    }
}
