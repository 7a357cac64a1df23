/*
 * Holds the scene's shared references and settings under a static instance and answers questions
 * about cells on the tilemap. A cell is walkable when it has a tile and no wall stands on it, and
 * FindPathByAStar searches only such cells. gameState turns from Loading to Playing when a
 * PlayerObjectLoaded message arrives. The listener for it is registered in Start, on the first
 * frame, so an earlier broadcast of that message is missed. Sounds play through the AudioSource on
 * the same object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Tilemaps;

public class GameManager : MonoBehaviour
{
    public static GameManager instance;

    public Tilemap tilemap;
    public PlayerData playerData = new PlayerData();
    public GameState gameState = GameState.Loading;
    public SpawnPointController theSpawnPoint;
    public GameObject spawnPointObject;
    public SpriteRenderer walkSequenceTarget;
    public CameraController cameraController;
    public UIController ui;
    public MessageHub messageHub;
    public AudioClip wallBumpSound;
    public AudioClip moveSound;
    public AudioClip playerDeathSound;
    public AudioClip gameOverSound;

    private AudioSource audioSource;

    private void Awake()
    {
        // The GameManager woken last wins, and every static caller reads this instance.
        instance = this;
        audioSource = GetComponent<AudioSource>();
    }

    private void Start()
    {
        MessageHub.StartListening(MessageType.PlayerObjectLoaded, OnPlayerObjectLoaded);
    }

    private void OnPlayerObjectLoaded(Message msg)
    {
        gameState = GameState.Playing;
    }

    public void PlaySfx(AudioClip clip)
    {
        audioSource.PlayOneShot(clip);
    }

    public static bool IsTileWalkable(Vector3Int cell)
    {
        // A lava tile counts as walkable; a floor tile with a wall on it does not.
        return instance.tilemap.GetTile(cell) != null && !WallObject.IsWallAt(cell);
    }

    public bool IsTileLava(TileBase tile)
    {
        // Matches by tile name, which SceneBuilder sets to "Lava"; a null tile throws.
        return tile.name == "Lava";
    }

    /// <summary>
    /// A* over walkable 4-neighbours, each step costing 1, guided by the Manhattan distance. The
    /// path runs from the cell after start up to goal; false where there is none or it is empty.
    /// </summary>
    public bool FindPathByAStar(Vector3Int start, Vector3Int goal, out List<Vector3Int> path)
    {
        path = new List<Vector3Int>();
        var cameFrom = new Dictionary<Vector3Int, Vector3Int>();
        var cost = new Dictionary<Vector3Int, int> { { start, 0 } };
        var open = new List<Vector3Int> { start };
        while (open.Count > 0)
        {
            // Sorts the whole open list on each pass to find the lowest cost plus Manhattan
            // distance. OrderBy is stable, so on a tie the cell added first wins.
            var current = open.OrderBy(c => cost[c] + Math.Abs(goal.x - c.x) + Math.Abs(goal.y - c.y)).First();
            if (current == goal)
            {
                // Walks back from goal, leaving start out. If start equals goal the path stays
                // empty and the method returns false.
                for (var cell = goal; cell != start; cell = cameFrom[cell])
                {
                    path.Insert(0, cell);
                }
                // Example: from (0,0) to (2,0) on open floor gives the path (1,0), (2,0) and true.
                return path.Count > 0;
            }
            open.Remove(current);
            foreach (var step in new[] { Vector3Int.up, Vector3Int.down, Vector3Int.left, Vector3Int.right })
            {
                var next = current + step;
                // start itself need not be walkable, but an unwalkable goal is never reached. A
                // cell already expanded is reopened if a cheaper cost to it turns up.
                if (IsTileWalkable(next) && (!cost.ContainsKey(next) || cost[current] + 1 < cost[next]))
                {
                    cost[next] = cost[current] + 1;
                    cameFrom[next] = current;
                    if (!open.Contains(next))
                    {
                        open.Add(next);
                    }
                }
            }
        }
        // The open list runs out only after every reachable tiled cell has been tried, and path is
        // then left empty.
        return false;
    }

    public void SetWalkSequenceTarget(Vector3Int cell)
    {
        walkSequenceTarget.transform.position = tilemap.CellToWorld(cell);
        walkSequenceTarget.enabled = true;
    }

    public void DeactivateWalkSequenceTarget()
    {
        walkSequenceTarget.enabled = false;
    }
}
