/*
 * Empties the engine, then builds a level from text rows. It first creates a GameManager object
 * that carries the audio source, message hub and UI, an inactive spawn-point object and a camera
 * centred on the grid. It then walks the rows, laying tiles and adding walls, enemies and portals
 * cell by cell. Last comes the player, which stays inactive until all of its components and
 * private fields are set, so that waking it in SetActive(true) runs each Awake with everything in
 * place. Text row 0 becomes the top of the grid.
 */
using System.Reflection;
using UnityEngine;
using UnityEngine.Tilemaps;

/// <summary>
/// Does the engine's part of loading a level: the tilemap from its rows, top row first, and the
/// objects with the fields an inspector would set. A cell: . floor, # wall on floor, ~ lava,
/// T target, P player on floor, E enemy on floor, O portal on floor, a space no tile.
/// </summary>
public static class SceneBuilder
{
    public const int portalLayer = 8;

    public static PlayerController Build(string[] rows)
    {
        // Clear sends OnDestroy, which empties the static enemy, wall and corpse lists, so objects
        // from an earlier level cannot linger.
        Engine.Clear();
        // A static flag survives Engine.Clear, so it is reset here by hand.
        EnemyController.AreEnemiesMoving = false;
        var tilemap = new GameObject("Tilemap").AddComponent<Tilemap>();
        var managers = new GameObject("GameManager");
        // Added before GameManager, because GameManager's Awake runs during AddComponent and
        // fetches this AudioSource.
        managers.AddComponent<AudioSource>();
        var gameManager = managers.AddComponent<GameManager>();
        gameManager.tilemap = tilemap;
        // The hub's Awake clears the static listener table, so any listener registered before this
        // line is lost; Program registers its listeners after Build returns.
        gameManager.messageHub = managers.AddComponent<MessageHub>();
        gameManager.ui = managers.AddComponent<UIController>();
        gameManager.wallBumpSound = new AudioClip { name = "wallBump" };
        gameManager.moveSound = new AudioClip { name = "move" };
        gameManager.playerDeathSound = new AudioClip { name = "playerDeath" };
        gameManager.gameOverSound = new AudioClip { name = "gameOver" };
        gameManager.spawnPointObject = new GameObject("SpawnPoint");
        // While inactive, its controller is neither woken nor updated, and FindObjectOfType does
        // not find it.
        gameManager.spawnPointObject.SetActive(false);
        gameManager.spawnPointObject.AddComponent<SpawnPointController>();
        gameManager.walkSequenceTarget = new GameObject("WalkTarget").AddComponent<SpriteRenderer>();
        gameManager.walkSequenceTarget.enabled = false;
        var camera = new GameObject("Camera");
        camera.AddComponent<Camera>();
        gameManager.cameraController = camera.AddComponent<CameraController>();
        // Example: five columns and three rows put the camera at (2.5, 1.5).
        camera.transform.position = new Vector3(rows[0].Length / 2f, rows.Length / 2f, 0);

        var player = new GameObject("Player");
        player.SetActive(false);
        var floor = new Tile { name = "Floor" };
        var lava = new Tile { name = "Lava" };
        var target = new Tile { name = "Target" };
        // Several P cells leave the player on the last one; with none, the player stays at the
        // origin.
        for (int row = 0; row < rows.Length; row++)
        {
            for (int x = 0; x < rows[row].Length; x++)
            {
                char c = rows[row][x];
                // Flips rows: with three rows, row 0 becomes y 2 and row 2 becomes y 0.
                var cell = new Vector3Int(x, rows.Length - 1 - row, 0);
                var position = tilemap.CellToWorld(cell);
                if (c != ' ')
                {
                    // Every character except a space gets a tile, so #, E, O and P sit on floor
                    // tiles.
                    tilemap.SetTile(cell, c == '~' ? lava : c == 'T' ? target : floor);
                }
                if (c == '#')
                {
                    new GameObject("Wall").AddComponent<WallObject>().transform.position = position;
                }
                else if (c == 'E')
                {
                    var enemy = new GameObject("Enemy");
                    enemy.transform.position = position;
                    enemy.AddComponent<Animator>();
                    enemy.AddComponent<EnemyAnimation>();
                    enemy.AddComponent<EnemyController>().currentTilePosition = cell;
                }
                else if (c == 'O')
                {
                    var portal = new GameObject("Portal");
                    portal.transform.position = position;
                    // Layer 8 matches the mask 1 << 8 = 256 given to the player below, so the
                    // player's portal check finds this collider.
                    portal.layer = portalLayer;
                    portal.AddComponent<Collider2D>();
                    portal.AddComponent<PortalController>();
                }
                else if (c == 'P')
                {
                    // Set down in the cell's middle, as in an editor; Start snaps it to the cell.
                    player.transform.position = position + new Vector3(0.5f, 0.5f, 0);
                }
            }
        }

        player.AddComponent<SpriteRenderer>();
        player.AddComponent<Animator>();
        player.AddComponent<BlonkAnimation>();
        var controller = player.AddComponent<PlayerController>();
        controller.lives = 1;
        // The field names must match private instance fields of PlayerController exactly, or
        // GetField returns null and SetValue throws.
        SetSerialized(controller, "portalLayer", new LayerMask { value = 1 << portalLayer });
        SetSerialized(controller, "getEatenAudio", new AudioClip { name = "getEaten" });
        player.SetActive(true);
        return controller;
    }

    private static void SetSerialized(object component, string field, object value)
    {
        // Only fields declared on the component's own type are found; private fields of a base
        // class are not.
        component.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(component, value);
    }
}
