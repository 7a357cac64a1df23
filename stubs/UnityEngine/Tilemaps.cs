// Stands in for Unity's tilemaps: a grid of tiles at cellSize, cell (0, 0, 0) at the origin.
using System;
using System.Collections.Generic;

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
        /// <summary>
        /// Unlike Unity, this field is writable, and WorldToCell and CellToWorld here ignore the
        /// transform and cell gap, scaling by cellSize alone.
        /// </summary>
        private readonly Dictionary<Vector3Int, TileBase> tiles = new Dictionary<Vector3Int, TileBase>();
        public Vector3 cellSize = new Vector3(1, 1, 1);

        public void SetTile(Vector3Int cell, TileBase tile)
        {
            tiles[cell] = tile;
        }

        public TileBase GetTile(Vector3Int cell)
        {
            tiles.TryGetValue(cell, out var tile);
            return tile;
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
