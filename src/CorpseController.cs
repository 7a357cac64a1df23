using System.Collections.Generic;
using UnityEngine;

/// <summary>What is left on a lava cell after a death there; the player may step on it.</summary>
public class CorpseController : MonoBehaviour
{
    public static List<CorpseController> activeCorpses = new List<CorpseController>();

    public Vector3Int tilePosition;

    public static void Spawn(Vector3Int cell)
    {
        var corpse = new GameObject("Corpse").AddComponent<CorpseController>();
        corpse.tilePosition = cell;
        corpse.transform.position = GameManager.instance.tilemap.CellToWorld(cell);
    }

    private void Awake()
    {
        activeCorpses.Add(this);
    }

    private void OnDestroy()
    {
        activeCorpses.Remove(this);
    }
}
