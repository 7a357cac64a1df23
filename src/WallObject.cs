using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>A wall standing on a floor tile; no one walks onto its cell.</summary>
public class WallObject : MonoBehaviour
{
    private static readonly List<WallObject> walls = new List<WallObject>();

    private void Awake()
    {
        walls.Add(this);
    }

    private void OnDestroy()
    {
        walls.Remove(this);
    }

    public static bool IsWallAt(Vector3Int cell)
    {
        return walls.Any(wall => GameManager.instance.tilemap.WorldToCell(wall.transform.position) == cell);
    }
}
