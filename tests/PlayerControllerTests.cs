/*
 * Drives a PlayerController through text commands in small scenes built from character rows, then
 * checks its cell, state, lives, the messages it sends and what it writes to the console. Build
 * makes each scene, subscribes one list to every MessageType and points Console at a StringWriter;
 * Run then feeds swipes, taps, keys, clicks, throws, teleports, game events and enemy moves in
 * order. Assertions also read GameManager.instance and CorpseController.activeCorpses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The game keeps static state, as Unity scripts do.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each job of the player, and the rules they rest on, in a scene built as the example builds it.</summary>
public class PlayerControllerTests
{
    // Top row y = 3: the player at (2, 2), a wall above it, an enemy at (0, 3), the target at
    // (4, 2), a portal at (4, 1), lava at (2, 1) and no tile at (1, 1).
    private static readonly string[] level =
    {
        "E.#..",
        "..P.T",
        ". ~.O",
        "....."
    };

    /// <summary>
    /// Holds every message sent after Build subscribes it, in the order sent.
    /// </summary>
    private readonly List<Message> messages = new List<Message>();
    private readonly StringWriter log = new StringWriter();
    private PlayerController player;

    /// <summary>
    /// Rows are read top row first, with the column as x, so the last row is y = 0. With started
    /// false no command runs, so a test can step the engine through loading itself; otherwise "wait
    /// 0.1" runs before the test's own commands.
    /// </summary>
    private void Build(string[] rows, bool started = true)
    {
        player = SceneBuilder.Build(rows);
        // Matters in tests that build twice: counts then cover only the newest scene.
        messages.Clear();
        foreach (MessageType type in Enum.GetValues(typeof(MessageType)))
        {
            MessageHub.StartListening(type, messages.Add);
        }
        // Texts such as move names, sounds, vibration and path messages are checked in what the
        // game writes to Console after this.
        Console.SetOut(log);
        if (started)
        {
            Commands.Run("wait 0.1");
        }
    }

    private void Run(params string[] lines)
    {
        foreach (var line in lines)
        {
            Commands.Run(line);
        }
    }

    private int Count(MessageType type)
    {
        return messages.Count(m => m.type == type);
    }

    private static Vector3Int Cell(int x, int y)
    {
        return new Vector3Int(x, y, 0);
    }

    [Fact]
    public void StartSnapsThePlayerAndIgnoresInputUntilItIsLoaded()
    {
        // After one step the game is still loading and the player already sits on its cell's
        // corner; the held D is never turned into a move, even once loading ends.
        Build(level, false);
        Input.SetKeyDown(KeyCode.D);
        Engine.Step();
        Assert.Equal(GameState.Loading, GameManager.instance.gameState);
        Assert.Equal(Cell(2, 2), player.playerPos);
        Assert.Equal(GameManager.instance.tilemap.CellToWorld(Cell(2, 2)), player.transform.position);
        Engine.Step();
        Assert.Equal(GameState.Playing, GameManager.instance.gameState);
        Assert.Equal(164, player.calculatedMinDistanceForWalk);
        Assert.Equal(Cell(2, 2), player.playerPos);
    }

    [Fact]
    public void SwipeWalksOneCellWithTheSlideOfWhatItEnters()
    {
        Build(level);
        // From (2, 2) the larger drag component picks the axis: (200, 30) steps right to (3, 2),
        // (200, 0) onto the target at (4, 2), (30, -200) down onto the portal at (4, 1).
        Run("swipe 200 30", "swipe 200 0", "swipe 30 -200");
        Assert.Equal(Cell(4, 1), player.playerPos);
        Assert.Equal(GameManager.instance.tilemap.CellToWorld(Cell(4, 1)), player.transform.position);
        Assert.Equal(3, Count(MessageType.PlayerMoved));
        Assert.Contains("MoveRIGHT", log.ToString());
        Assert.Contains("MoveIntoTargetRIGHT", log.ToString());
        Assert.Contains("MoveIntoTeleporterDOWN", log.ToString());
    }

    [Fact]
    public void BlockedStepLeavesThePlayerWhereItStands()
    {
        Build(level);
        // Up meets the wall at (2, 3), one bump; left reaches (1, 2); down meets (1, 1), which has
        // no tile and counts as the second bump.
        Run("swipe 0 200", "swipe -200 0", "swipe 0 -200");
        Assert.Equal(Cell(1, 2), player.playerPos);
        Assert.Equal(2, Count(MessageType.PlayerWalkedAgainstWall));
        Assert.Contains("sound wallBump", log.ToString());
    }

    [Fact]
    public void DoubleTapWalksThePathAndStopsBeforeAnEnemy()
    {
        Build(level);
        // Two taps on the enemy's cell (0, 3) walk from (2, 2); the walk ends one cell short,
        // after two of the three steps.
        Run("tap 0 3", "tap 0 3", "wait 0.5");
        Assert.Equal(2, Count(MessageType.PlayerMoved));
        // Next to the enemy at (0, 3).
        Assert.Equal(1, Math.Abs(player.playerPos.x) + Math.Abs(player.playerPos.y - 3));
        Assert.Equal(PlayerController.PlayerStates.Alive, player.state);
        Assert.False(GameManager.instance.walkSequenceTarget.enabled);

        // (1, 1) has no tile, so there is no path; the failed double tap is logged and vibrates.
        Run("tap 1 1", "tap 1 1");
        Assert.Contains("no path found", log.ToString());
        Assert.Contains("vibration 125 ms", log.ToString());
    }

    [Fact]
    public void TwoFingerThrowLandsTheMarker()
    {
        Build(level);
        // A drag of 250 to the left aims along Vector3Int.left with distance 2, so the marker
        // lands at (0, 2); Single also requires exactly one aim update.
        Run("throw -250 0");
        var aim = (PlayerTakeAimData)messages.Single(m => m.type == MessageType.SpawnPointThrowDirectionUpdated).data;
        Assert.Equal(Vector3Int.left, aim.step);
        Assert.Equal(2, aim.distance);
        Assert.Equal(SpawnPointState.Landed, GameManager.instance.theSpawnPoint.state);
        Assert.Equal(Cell(0, 2), GameManager.instance.theSpawnPoint.tilePosition);
        Assert.Equal(PlayerController.PlayerStates.Alive, player.state);
    }

    [Fact]
    public void KeysWalkOneCellEach()
    {
        Build(level);
        // Right, down, up, left: (3, 2), (3, 1), (3, 2), then back to (2, 2).
        Run("key D", "key S", "key W", "key A");
        Assert.Equal(4, Count(MessageType.PlayerMoved));
        Assert.Equal(Cell(2, 2), player.playerPos);
    }

    [Fact]
    public void MouseClickAwayFromThePlayerThrowsTowardIt()
    {
        Build(level);
        // A click on the player's own cell throws nothing; a click two cells right throws the
        // marker onto that cell.
        Run("click 2 2");
        Assert.Null(GameManager.instance.theSpawnPoint);
        Run("click 4 2");
        Assert.Equal(Cell(4, 2), GameManager.instance.theSpawnPoint.tilePosition);
        Assert.Equal(new Vector2(200, 0), player.BlonkAnimation.throwDir);
    }

    [Fact]
    public void LavaLeavesACorpseAndRespawnsOnTheMarker()
    {
        Build(level);
        // The marker lands on (4, 2); stepping down into lava at (2, 1) drops lives to 0, leaves a
        // corpse there and puts the player on the marker.
        Run("click 4 2", "key S");
        Assert.Equal(1, Count(MessageType.PlayerDiedByWalkingIntoLava));
        Assert.Equal(1, Count(MessageType.PlayerRespawned));
        Assert.Equal(Cell(4, 2), player.playerPos);
        Assert.Equal(0, player.lives);
        Assert.Equal(Cell(2, 1), CorpseController.activeCorpses.Single().tilePosition);

        // The corpse now covers the lava, so the same step leaves the player alive on (2, 1).
        Run("teleport 2 2", "key S");
        Assert.Equal(Cell(2, 1), player.playerPos);
        Assert.Equal(PlayerController.PlayerStates.Alive, player.state);
        Assert.Equal(0, Count(MessageType.LevelFailed));
    }

    [Fact]
    public void SteppingOntoAnEnemyFailsTheLevelAfterTheSlide()
    {
        Build(level);
        // Left to (1, 2), up to (1, 3), then left onto the enemy at (0, 3); the filter keeps send
        // order, and the check needs exactly these three in this order.
        Run("key A", "key W", "key A");
        var death = new[] { MessageType.SquishyMovingIntoEnemyStart, MessageType.SquishyMovingIntoEnemyFinish, MessageType.LevelFailed };
        Assert.Equal(death, messages.Select(m => m.type).Where(death.Contains));
        Assert.Equal(PlayerController.PlayerStates.Locked, player.state);
    }

    [Fact]
    public void TeleportStandsOnTheCellAtOnce()
    {
        Build(level);
        Run("teleport 4 0");
        Assert.Equal(Cell(4, 0), player.playerPos);
        Assert.Equal(GameManager.instance.tilemap.CellToWorld(Cell(4, 0)), player.transform.position);
        Assert.Equal(1, Count(MessageType.PlayerTeleported));
        Assert.Equal(0, Count(MessageType.PlayerMoveAnimationStateUpdated));

        // (2, 1) is lava and no marker has landed, so this fails the level.
        Run("teleport 2 1");
        Assert.Equal(1, Count(MessageType.LevelFailed));
    }

    [Fact]
    public void GameEventsSetTheState()
    {
        Build(level);
        // The swipe while paused is dropped: after unpausing the player is still on (2, 2).
        Run("send GamePaused", "swipe 200 0");
        Assert.Equal(PlayerController.PlayerStates.Suspended, player.state);
        Run("send GameUnpaused");
        Assert.Equal(PlayerController.PlayerStates.Alive, player.state);
        Assert.Equal(Cell(2, 2), player.playerPos);
        // SpawnPointReturned does not lift the lock that LevelWon set.
        Run("send LevelWon", "send SpawnPointReturned");
        Assert.Equal(PlayerController.PlayerStates.Locked, player.state);
        Run("send LevelReinitialized", "send SpawnPointFellInLavaAndIsReturning");
        Assert.Equal(PlayerController.PlayerStates.AbsorbingSpawnPoint, player.state);
        Run("send SpawnPointReturned");
        Assert.Equal(PlayerController.PlayerStates.Alive, player.state);
        Run("send ResetLevel");
        Assert.Equal(PlayerController.PlayerStates.Locked, player.state);
    }

    [Fact]
    public void PauseAndSlideStackAboveTheStateBeneath()
    {
        Build(level);
        Input.SetKeyDown(KeyCode.D);
        Engine.Step();
        Assert.Equal(PlayerController.PlayerStates.PlayingMoveAnimation, player.state);
        // Input waits for the slide.
        Input.SetKeyDown(KeyCode.D);
        Engine.Step();
        Assert.Equal(Cell(3, 2), player.playerPos);

        // LevelWon arrives under the pause: Suspended stays shown, and unpausing reveals Locked.
        Run("send GamePaused", "send LevelWon");
        Assert.Equal(PlayerController.PlayerStates.Suspended, player.state);
        Run("send GameUnpaused");
        Assert.Equal(PlayerController.PlayerStates.Locked, player.state);
    }

    /// <summary>
    /// Rows, a two-finger drag and the landing cell, or null for a cancelled throw: a wall at x = 2
    /// stops on (1, 0); an untiled cell is passed over to (2, 0); a diagonal between two walls
    /// cancels, past one wall it lands on (1, 1); an untiled cell before a wall leaves nowhere to
    /// land; a 90 drag cancels.
    /// </summary>
    [Theory]
    [InlineData(new[] { "P.#." }, "300 0", "1 0")]
    [InlineData(new[] { "P .." }, "200 0", "2 0")]
    [InlineData(new[] { "#..", "P#." }, "200 200", null)]
    [InlineData(new[] { "...", "P#." }, "200 200", "1 1")]
    [InlineData(new[] { "P #." }, "300 0", null)]
    [InlineData(new[] { "P..." }, "90 0", null)]
    public void ThrowScanStopsBeforeWallsAndSqueezesAndPassesOverEmptyCells(string[] rows, string drag, string landing)
    {
        Build(rows);
        Run("throw " + drag);
        var marker = GameManager.instance.theSpawnPoint;
        Assert.Equal(landing == null ? 1 : 0, Count(MessageType.SpawnPointThrowCancelled));
        if (landing == null)
        {
            Assert.Null(marker);
        }
        else
        {
            Assert.Equal(SpawnPointState.Landed, marker.state);
            Assert.Equal(landing, marker.tilePosition.x + " " + marker.tilePosition.y);
        }
        Assert.Equal(PlayerController.PlayerStates.Alive, player.state);
    }

    [Fact]
    public void AStarGoesAroundWallsAndFindsNoPathToNowhere()
    {
        Build(new[] { "P#.", "..." });
        // The path leaves out the start and ends on the goal, going below the wall at (1, 1); a
        // wall as goal, or the start itself, gives false.
        Assert.True(GameManager.instance.FindPathByAStar(Cell(0, 1), Cell(2, 1), out var path));
        Assert.Equal(new[] { Cell(0, 0), Cell(1, 0), Cell(2, 0), Cell(2, 1) }, path);
        Assert.False(GameManager.instance.FindPathByAStar(Cell(0, 1), Cell(1, 1), out _));
        Assert.False(GameManager.instance.FindPathByAStar(Cell(0, 1), Cell(0, 1), out _));
    }

    [Fact]
    public void LavaCountsLivesDownToAFailedLevel()
    {
        Build(new[] { "~.P.~" });
        Run("key D");
        // No landed marker: the first lava fails the level.
        Run("key D");
        Assert.Equal(1, Count(MessageType.LevelFailed));
        // Failing this way leaves lives at 1.
        Assert.Equal(1, player.lives);

        Build(new[] { "~.P.~" });
        // The marker lands on (3, 0); lava at (0, 0) then drops lives to 0 and respawns the player
        // on the marker.
        Run("click 3 0", "key A", "key A");
        Assert.Equal(Cell(3, 0), player.playerPos);
        Assert.Equal(0, player.lives);
        Assert.Equal(0, Count(MessageType.LevelFailed));
        // Lava at (4, 0) with no lives left fails the level, sets lives back to 1 and locks the
        // player.
        Run("key D");
        Assert.Equal(1, Count(MessageType.PlayerLostAllLives));
        Assert.Equal(1, Count(MessageType.LevelFailed));
        Assert.Equal(1, player.lives);
        Assert.Equal(PlayerController.PlayerStates.Locked, player.state);
    }

    [Fact]
    public void EnemiesReachingThePlayerFailTheLevelAndHoldItsInput()
    {
        Build(level);
        // An enemy beside the player is harmless; one teleported onto (2, 2) fails the level.
        Run("enemy-moved 1 2");
        Assert.Equal(0, Count(MessageType.LevelFailed));
        Run("enemy-teleported 2 2");
        Assert.Equal(1, Count(MessageType.LevelFailed));

        Build(level);
        // With an enemy on the marker at (4, 2), dying in lava at (2, 1) fails the level, triggers
        // the enemy's eating and hides the player's sprite.
        Run("click 4 2", "enemy-moved 4 2", "key S");
        Assert.Equal(1, Count(MessageType.LevelFailed));
        Assert.Contains("Enemy animator trigger EatSquishy", log.ToString());
        Assert.False(player.GetComponent<SpriteRenderer>().enabled);

        Build(level);
        // While enemies are flagged as moving, the key press does not move the player.
        EnemyController.AreEnemiesMoving = true;
        Run("key D");
        Assert.Equal(Cell(2, 2), player.playerPos);
    }
}
