/*
 * Turns one command line into the input the game would get: a verb, then numbers parsed from the
 * remaining words. Touch, key and mouse verbs set that input for each frame they need and step
 * once per frame, because each step clears the input it saw. The enemy, teleport and send verbs
 * change game state or messages directly. Every verb except wait then runs settleTime more and
 * reports the player and the marker through Status.
 */
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;

/// <summary>
/// Plays one typed command on the scene that SceneBuilder built: sets the input of the frames it
/// needs, steps them and settleTime more, and tells where the player and the marker stand.
/// </summary>
public static class Commands
{
    public const float settleTime = 0.3f;

    public static string Run(string line)
    {
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Words that fail to parse become 0, so "swipe 100 x" gives the numbers 100 and 0; the
        // invariant culture makes "1.5" read the same on any machine.
        var numbers = words.Skip(1).Select(w => float.TryParse(w, CultureInfo.InvariantCulture, out var n) ? n : 0).ToArray();
        var player = UnityEngine.Object.FindObjectOfType<PlayerController>();
        var tilemap = GameManager.instance.tilemap;
        // A drag exists only with exactly two numbers; with any other count it is zero, so a bare
        // "tap" aims at cell (0,0).
        var drag = numbers.Length == 2 ? new Vector2(numbers[0], numbers[1]) : new Vector2();
        // The cast truncates toward zero: 2.7 becomes 2 and -0.5 becomes 0.
        var cell = new Vector3Int((int)drag.x, (int)drag.y, 0);
        // Where the cell's corner, and so a player standing on it, shows on the screen.
        Vector2 cellOnScreen = Camera.main.WorldToScreenPoint(tilemap.CellToWorld(cell));
        var centre = new Vector2(Screen.width / 2f, Screen.height / 2f);
        // Two separate touch positions: for a throw, the first finger stays held as Stationary
        // while the second begins, moves by drag and ends.
        var restingFinger = new Vector2(300, 600);
        var throwingFinger = new Vector2(700, 600);
        // The line must hold at least one word, or words[0] throws.
        switch (words[0])
        {
            case "swipe":
                Frame(Finger(centre, TouchPhase.Began));
                Frame(Finger(centre + drag, TouchPhase.Ended));
                break;
            case "tap":
                Frame(Finger(cellOnScreen, TouchPhase.Began));
                Frame(Finger(cellOnScreen, TouchPhase.Ended));
                break;
            case "throw":
                Frame(Finger(restingFinger, TouchPhase.Began));
                Frame(Finger(restingFinger, TouchPhase.Stationary), Finger(throwingFinger, TouchPhase.Began));
                Frame(Finger(restingFinger, TouchPhase.Stationary), Finger(throwingFinger + drag, TouchPhase.Moved));
                Frame(Finger(restingFinger, TouchPhase.Stationary), Finger(throwingFinger + drag, TouchPhase.Ended));
                break;
            case "key":
                // The key name must match a KeyCode member exactly, or Enum.Parse throws.
                Input.SetKeyDown(Enum.Parse<KeyCode>(words[1]));
                Engine.Step();
                break;
            case "click":
                Input.SetMouseButtonDown(cellOnScreen);
                Engine.Step();
                break;
            case "teleport":
                player.Teleport(cell);
                break;
            case "enemy-moved":
            case "enemy-teleported":
                // Only the first enemy in the list is moved, and the list must not be empty.
                var enemy = EnemyController.activeEnemies[0];
                enemy.currentTilePosition = cell;
                enemy.transform.position = tilemap.CellToWorld(cell);
                var type = words[0] == "enemy-moved" ? MessageType.EnemyMoved : MessageType.EnemyTeleported;
                // Listeners get this message before Run returns, whereas send only queues its
                // message for the hub's next Update, which runs during the settle steps.
                GameManager.instance.messageHub.BroadcastImmediate(new Message(type, new EnemyMoveData(cell)));
                break;
            case "send":
                MessageHub.PushQueue(new Message(Enum.Parse<MessageType>(words[1]), null));
                break;
            case "wait":
                // Needs one number. Unlike the other verbs, wait adds no settleTime.
                Engine.Step(numbers[0]);
                return Status(player);
            default:
                return "unknown command: " + line;
        }
        // At 0.02 s a frame, settleTime 0.3 runs 15 frames.
        Engine.Step(settleTime);
        return Status(player);
    }

    private static string Status(PlayerController player)
    {
        var marker = GameManager.instance.theSpawnPoint;
        // A missing marker tests false through Object's implicit bool and prints "none".
        return $"player {player.playerPos} {player.state} lives {player.lives}, marker " + (marker ? $"{marker.state} {marker.tilePosition}" : "none");
    }

    private static Touch Finger(Vector2 position, TouchPhase phase)
    {
        return new Touch { position = position, phase = phase };
    }

    private static void Frame(params Touch[] touches)
    {
        Input.SetTouches(touches);
        Engine.Step();
    }
}
