/*
 * Drives the grid-based player. It reads keyboard, mouse and touch input and turns it into
 * one-cell steps, walks along a tapped path, or spawn-point throws. Every step and teleport goes
 * through HandleTileEntry, which stops at walls, ends the player on an enemy, handles lava deaths
 * with a corpse and a timed respawn, and picks the move animation. The current state is the top of
 * a stack: pause and move-animation entries sit above a base state, and the state setter swaps the
 * entry beneath them so they stay on top. Game events arrive through MessageHub listeners
 * registered in Start, and results go out as queued or immediate messages.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Tilemaps;

public class PlayerController : MonoBehaviour
{
    public float minSwipeDistY;
    public float minSwipeDistX;
    public float touchTimeForThrow = 0.5f;
    /// <summary>
    /// Upper bound for throw distance in cells; mouse throws clamp to at least 1, two-finger throws
    /// to at least 0.
    /// </summary>
    public int maxThrowDist = 3;
    /// <summary>
    /// Delay in seconds between a lava death and the respawn check in RespawnRoutine.
    /// </summary>
    public float respawnTime = 0.2f;
    public float absorbTime = 2;

    private Vector2 firstTouchStartPos;
    private Vector2 secondTouchStartPos;
    private float touchTimer;
    private bool canThrow;


    private Direction dirToMove;
    private Direction throwDirection;
    /// <summary>
    /// Indexed by (int)Direction in Move, so the first four Direction values must be UP, DOWN,
    /// LEFT, RIGHT in this order.
    /// </summary>
    private readonly Vector3Int[] directions = { Vector3Int.up, Vector3Int.down, Vector3Int.left, Vector3Int.right };

    /// <summary>
    /// Reverse of directions, used by Move(Vector3Int); a step that is not one of these four unit
    /// vectors throws KeyNotFoundException.
    /// </summary>
    private readonly Dictionary<Vector3Int, Direction> dirMap = new Dictionary<Vector3Int, Direction>
    {{ Vector3Int.up, Direction.UP }, { Vector3Int.down, Direction.DOWN }, { Vector3Int.left, Direction.LEFT }, { Vector3Int.right , Direction.RIGHT }};
    public BlonkAnimation BlonkAnimation { get; private set; }


    /// <summary>
    /// Indexed by (int)Direction for throws and aim previews; entries 4 to 7 are up-left, up-right,
    /// down-left, down-right, so the diagonal Direction values must follow that order.
    /// </summary>
    private readonly Vector3Int[] throwDirections =
    {Vector3Int.up, Vector3Int.down, Vector3Int.left, Vector3Int.right, new Vector3Int(-1,1,0), new Vector3Int(1,1,0), new Vector3Int(-1,-1,0), new Vector3Int(1,-1,0)};
    private SpriteRenderer spriteRenderer;
    /// <summary>
    /// The state is the top of stateStack. Assigning a state already anywhere in the stack does
    /// nothing. When Suspended, or PlayingMoveAnimation with at least two entries, is on top, the
    /// entry below is replaced and the top is put back; otherwise the top is replaced. Example:
    /// [Alive, Suspended] with Locked assigned becomes [Locked, Suspended], and the getter still
    /// returns Suspended.
    /// </summary>
    public PlayerStates state
    {
        get { return stateStack.Peek(); }
        set
        {
            if (stateStack.list.Contains(value))
            {
                return;
            }
            if (stateStack.Peek() == PlayerStates.Suspended)
            {
                stateStack.Pop();
                stateStack.Pop();
                stateStack.Push(value);
                stateStack.Push(PlayerStates.Suspended);
            }
            else if (stateStack.Peek() == PlayerStates.PlayingMoveAnimation && stateStack.Count >= 2)
            {
                stateStack.Pop();
                stateStack.Pop();
                stateStack.Push(value);
                stateStack.Push(PlayerStates.PlayingMoveAnimation);
            }
            else
            {
                if (stateStack.Count > 0)
                {
                    stateStack.Pop();
                }
                stateStack.Push(value);
            }
        }
    }
    /// <summary>
    /// Physics layer searched in HandleTileEntry to detect a portal on the entered cell.
    /// </summary>
    [SerializeField] private LayerMask portalLayer;
    /// <summary>
    /// Reads through to GameManager's tilemap on each access; the player keeps no tilemap of its
    /// own.
    /// </summary>
    public Tilemap tilemap
    {
        get { return GameManager.instance.tilemap; }
    }

    /// <summary>
    /// Taps counted within one doubleTapTime window by MultitapCount; reaching 2 triggers
    /// DoubleTap.
    /// </summary>
    private int sequentialTaps;
    /// <summary>
    /// Logical grid cell of the player, set in Start, HandleTileEntry and ExecuteRespawn; the
    /// transform follows separately through animation, teleport snaps and LerpPlayerPosition
    /// messages.
    /// </summary>
    public Vector3Int playerPos;

    public Tile deadBody;
    public Tile lava;

    private TileBase lastTile;

    /// <summary>
    /// Throw distance in cells from the latest aim gesture, written by the input handlers and read
    /// by ThrowSpawnPoint.
    /// </summary>
    private int calculatedThrowDistFromSwipe;

    /// <summary>
    /// Lava deaths left before a lava fall becomes final; restored from startingLives whenever
    /// SetVarsToDeathState runs.
    /// </summary>
    public int lives;
    private int startingLives;

    /// <summary>
    /// Screen pixels of drag per cell of throw distance: a 250 px drag with 100 gives 2 cells.
    /// </summary>
    public int distPerStep = 100;
    public float minDistanceForWalk = 100f;
    public float calculatedMinDistanceForWalk;
    /// <summary>
    /// Divisor in Awake's walk threshold, overwritten from the player's swipe sensitivity; a larger
    /// value lets a shorter drag count as a swipe.
    /// </summary>
    public float minTouchScreenFraction = 15;
    /// <summary>
    /// When false, mouse clicks and two-finger gestures never throw.
    /// </summary>
    public bool hasThrowSpawnPointAbility = true;

    [SerializeField] private AudioClip getEatenAudio;

    private Coroutine walkSequenceRoutine;

    /// <summary>
    /// Created in Start, so nothing may read state before Start runs.
    /// </summary>
    private StackedList<PlayerStates> stateStack;

    private void Awake()
    {
        // Captured before any lava death so SetVarsToDeathState can restore the inspector value.
        startingLives = lives;
        minTouchScreenFraction = GameManager.instance.playerData.swipeSensitivity;
        spriteRenderer = GetComponentInChildren<SpriteRenderer>();
        BlonkAnimation = GetComponentInChildren<BlonkAnimation>();

        // Swipe threshold in pixels; Screen.width / 2 is integer division. Example: 1080 x 1920
        // with sensitivity 15 gives (540 + 1920) / 15 = 164.
        calculatedMinDistanceForWalk = (Screen.width / 2 + Screen.height) / minTouchScreenFraction;
        if (spriteRenderer == null)
        {
            Debug.LogError("Player doesn't have SpriteRenderer on same object as PlayerController...");
        }
    }


    private Coroutine multiTapCountRoutine;

    private void Start()
    {
        stateStack = new StackedList<PlayerStates>();
        throwDirection = Direction.UP;
        // The player starts on the cell under its scene position and is then snapped to that
        // cell's world position.
        var cell = tilemap.WorldToCell(transform.position);
        lastTile = tilemap.GetTile(cell);
        playerPos = cell;

        state = PlayerStates.Alive;

        transform.position = GameManager.instance.tilemap.CellToWorld(playerPos);

        MessageHub.PushQueue(new Message(MessageType.PlayerObjectLoaded, this));

        // Listeners for the game events that change state, kill the player or move its transform.
        MessageHub.StartListening(MessageType.SpawnPointReachedTile, SpawnPointPlaced);
        MessageHub.StartListening(MessageType.LevelWon, OnLevelWon);
        MessageHub.StartListening(MessageType.EnemyMoved, OnEnemyMoved);
        MessageHub.StartListening(MessageType.LevelReinitialized, OnLevelReinitialized);
        MessageHub.StartListening(MessageType.SpawnPointReturned, OnSpawnPointReturned);
        MessageHub.StartListening(MessageType.SpawnPointFellInLavaAndIsReturning, OnSpawnPointFellInLava);
        MessageHub.StartListening(MessageType.LerpPlayerPosition, OnTransformPositionUpdated);
        MessageHub.StartListening(MessageType.PlayerMoveAnimationStateUpdated, OnAnimationStateUpdated);
        MessageHub.StartListening(MessageType.GamePaused, OnGamePaused);
        MessageHub.StartListening(MessageType.GameUnpaused, OnGameUnpaused);
        MessageHub.StartListening(MessageType.EnemyTeleported, OnEnemyTeleported);
        MessageHub.StartListening(MessageType.PlayerRespawned, OnRespawned);
        MessageHub.StartListening(MessageType.ResetLevel, OnResetLevelTriggered);
        MessageHub.StartListening(MessageType.SquishyMovingIntoEnemyFinish, OnSquishyMovingIntoEnemyFinish);

        state = PlayerStates.Alive;
    }

    private void OnSquishyMovingIntoEnemyFinish(Message obj)
    {
        DieDefinite();
    }

    /// <summary>
    /// A level reset puts the player into the same locked, reset state as a final death, without
    /// the failure messages.
    /// </summary>
    private void OnResetLevelTriggered(Message obj)
    {
        SetVarsToDeathState();
    }

    /// <summary>
    /// Reacts to the PlayerRespawned message that ExecuteRespawn queues: if an enemy already stands
    /// on the spawn cell, the player is eaten there and the level fails.
    /// </summary>
    private void OnRespawned(Message obj)
    {
        foreach (var enemy in EnemyController.activeEnemies)
        {
            if (enemy.currentTilePosition == playerPos)
            {
                GameManager.instance.PlaySfx(getEatenAudio);
                enemy.enemyAnimation.EatSquishy();
                BlonkAnimation.SetActiveAllSprites(false);
                DieDefinite();
            }
        }
    }

    /// <summary>
    /// Ends the player when an enemy teleports onto its cell, but only while Alive or walking; in
    /// other states, such as a pending lava respawn, the hit is ignored.
    /// </summary>
    private void OnEnemyTeleported(Message obj)
    {
        if (state == PlayerStates.Alive || state == PlayerStates.WalkSequence)
        {
            if (playerPos == ((EnemyMoveData)obj.data).targetPos)
            {
                StopWalkSequenceRoutine();
                GameManager.instance.PlaySfx(getEatenAudio);
                DieDefinite();
            }
        }
    }

    /// <summary>
    /// Same check for a normal enemy step: the enemy's target cell equals the player's cell.
    /// </summary>
    private void OnEnemyMoved(Message obj)
    {
        if (state == PlayerStates.Alive || state == PlayerStates.WalkSequence)
        {
            if (playerPos == ((EnemyMoveData)obj.data).targetPos)
            {
                StopWalkSequenceRoutine();
                GameManager.instance.PlaySfx(getEatenAudio);
                DieDefinite();
            }
        }
    }

    /// <summary>
    /// Removes the pause entry only if it is on top; any other top leaves the stack unchanged.
    /// </summary>
    private void OnGameUnpaused(Message obj)
    {
        if (stateStack.Peek() == PlayerStates.Suspended)
        {
            stateStack.Pop();
        }
    }

    /// <summary>
    /// Pushes directly instead of using the setter, so Suspended sits above the current state and
    /// Update's switch, which only handles Alive, ignores input until unpause.
    /// </summary>
    private void OnGamePaused(Message obj)
    {
        stateStack.Push(PlayerStates.Suspended);
    }

    /// <summary>
    /// True puts PlayingMoveAnimation on top, blocking input and walk steps until the matching
    /// false removes it.
    /// </summary>
    private void OnAnimationStateUpdated(Message obj)
    {
        if ((bool)obj.data)
        {
            stateStack.Push(PlayerStates.PlayingMoveAnimation);
        }
        else
        {
            // FirstOrDefault yields Dead, the enum's zero value, when no PlayingMoveAnimation
            // entry exists, so comparing with Dead tells whether there is one to remove.
            PlayerStates stateToBeRemoved = stateStack.list.FirstOrDefault(st => st == PlayerStates.PlayingMoveAnimation);
            if (stateToBeRemoved != PlayerStates.Dead)
            {
                stateStack.Remove(stateToBeRemoved);
            }
        }
    }

    private void OnTransformPositionUpdated(Message obj)
    {
        // The Vector2 data becomes a Vector3 with z set to 0.
        transform.position = (Vector2)obj.data;
    }

    private void OnSpawnPointFellInLava(Message obj)
    {
        state = PlayerStates.AbsorbingSpawnPoint;
    }

    private void OnSpawnPointReturned(Message obj)
    {
        // A return that arrives during a throw or after the player was locked must not unlock
        // input.
        if (state == PlayerStates.ThrowingSpawnPoint || state == PlayerStates.Locked)
        {
            return;
        }
        state = PlayerStates.Alive;
    }

    /// <summary>
    /// Shows the sprite again and returns to Alive after a level restart.
    /// </summary>
    private void OnLevelReinitialized(Message obj)
    {
        spriteRenderer.enabled = true;
        state = PlayerStates.Alive;
    }

    void Update()
    {
        if (GameManager.instance.gameState == GameState.Loading)
        {
            return;
        }

        switch (state)
        {
            case PlayerStates.Alive:
                // Input waits while enemies move or the spawn point is in flight or dissolving, so
                // the player cannot act mid-turn.
                if (EnemyController.AreEnemiesMoving)
                {
                    return;
                }
                if (GameManager.instance.theSpawnPoint != null && (GameManager.instance.theSpawnPoint.state == SpawnPointState.Flying || GameManager.instance.theSpawnPoint.state == SpawnPointState.Dissolving))
                {
                    return;
                }

                if (state == PlayerStates.Locked || state == PlayerStates.Dead || state == PlayerStates.Suspended || state == PlayerStates.WalkSequence || state == PlayerStates.PlayingMoveAnimation)
                {
                    return;
                }

                // All three handlers run each frame; each can start a move or a throw.
                HandleSwipeInput();
                HandleKeyboardInput();
                HandleMouseInput();
                break;
        }
    }

    void HandleKeyboardInput()
    {
        // The else-if chain lets only one key move the player per frame, checked in W, S, A, D
        // order.
        if (Input.GetKeyDown(KeyCode.W))
        {
            dirToMove = Direction.UP;
            Move(dirToMove);
        }
        else if (Input.GetKeyDown(KeyCode.S))
        {
            dirToMove = Direction.DOWN;
            Move(dirToMove);
        }
        else if (Input.GetKeyDown(KeyCode.A))
        {
            dirToMove = Direction.LEFT;
            Move(dirToMove);
        }
        else if (Input.GetKeyDown(KeyCode.D))
        {
            dirToMove = Direction.RIGHT;
            Move(dirToMove);
        }
    }

    /// <summary>
    /// Minimum drag in pixels for a throw, measured from the player's screen position for the mouse
    /// and as the relative two-finger drag for touch.
    /// </summary>
    public float minTouchDistanceThrow = 100;

    void HandleMouseInput()
    {
        if (Input.GetMouseButtonDown(0) && hasThrowSpawnPointAbility)
        {
            // Aim vector in screen pixels from the player to the cursor; its length picks the
            // distance and its angle the direction.
            Vector2 playerToMouse = Input.mousePosition - Camera.main.WorldToScreenPoint(transform.position);
            if (playerToMouse.magnitude < minTouchDistanceThrow)
            {
                canThrow = false;
            }
            else
            {
                canThrow = true;
            }
            float angleFromXAxis = Vector3.Angle(Vector3.right, playerToMouse);
            // Example: a 250 px vector with distPerStep 100 gives 2; anything under 100 px still
            // gives 1.
            calculatedThrowDistFromSwipe = Mathf.Clamp((int)(playerToMouse.magnitude / distPerStep), 1, maxThrowDist);
            throwDirection = GetDirByAngle(angleFromXAxis, playerToMouse);
            // The aim direction is shown even when the click is too close to throw.
            BlonkAnimation mouseAim = FindObjectOfType<BlonkAnimation>();
            if (mouseAim)
            {
                mouseAim.throwDir = playerToMouse;
            }
            if (canThrow)
            {
                if (!ThrowSpawnPoint(throwDirection))
                {
                    MessageHub.PushQueue(new Message(MessageType.SpawnPointThrowCancelled, null));
                }
            }
        }
    }

    /// <summary>
    /// Runs for the object's lifetime: each time a tap arrives it waits doubleTapTime and clears
    /// the count, so a second tap inside that window is a double tap and a third is ignored.
    /// </summary>
    IEnumerator MultitapCount()
    {
        while (true)
        {
            yield return new WaitUntil(CheckSeqTapsGreaterZero);
            yield return new WaitForSeconds(doubleTapTime);
            sequentialTaps = 0;
        }
    }

    private bool CheckSeqTapsGreaterZero()
    {
        return sequentialTaps > 0;
    }

    public float doubleTapTime = 0.4f;
    void Tap()
    {
        // Started lazily; SetVarsToDeathState stops all coroutines and clears this field so the
        // next tap restarts it.
        if (multiTapCountRoutine == null)
        {
            multiTapCountRoutine = StartCoroutine(MultitapCount());
        }
        sequentialTaps++;
        if (sequentialTaps == 2)
        {
            DoubleTap();

        }
    }
    private void DoubleTap()
    {
        // Maps the first touch to a cell; adding half a cell before WorldToCell picks the cell
        // whose origin, where the player is drawn, is nearest the touch.
        var pos = GameManager.instance.tilemap.WorldToCell(GameManager.instance.cameraController.GetComponent<Camera>().ScreenToWorldPoint(Input.touches[0].position) + new Vector3(GameManager.instance.tilemap.cellSize.x / 2f, GameManager.instance.tilemap.cellSize.y / 2f, 0));
        Debug.Log(pos);
        if (GameManager.instance.FindPathByAStar(playerPos, pos, out List<Vector3Int> path))
        {
            ActivateWalkSequence(path);
        }
        else
        {
            Debug.Log("no path found");
            GameManager.instance.ui.TriggerVibration(125, true);
        }
    }

    /// <summary>
    /// Replaces any running walk; points must be non-empty because its last cell becomes the marked
    /// target.
    /// </summary>
    private void ActivateWalkSequence(List<Vector3Int> points)
    {
        StopWalkSequenceRoutine();
        GameManager.instance.SetWalkSequenceTarget(points[points.Count - 1]);
        walkSequenceRoutine = StartCoroutine(WalkSequenceRoutine(points));
    }

    private void StopWalkSequenceRoutine()
    {
        GameManager.instance.DeactivateWalkSequenceTarget();
        if (walkSequenceRoutine != null)
        {
            StopCoroutine(walkSequenceRoutine);
        }
    }

    /// <summary>
    /// Walk steps are allowed only when the top state is Alive or WalkSequence and no enemy moves,
    /// so a step waits out pauses, move animations and enemy turns.
    /// </summary>
    private bool IsInMachineControllableState()
    {
        if (state == PlayerStates.Alive || state == PlayerStates.WalkSequence)
        {
            if (!EnemyController.AreEnemiesMoving)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Takes one path cell per wait; each step is the difference from the current cell, so it must
    /// be a single cardinal unit vector for Move(Vector3Int).
    /// </summary>
    IEnumerator WalkSequenceRoutine(List<Vector3Int> points)
    {
        for (int i = 0; i < points.Count; i++)
        {
            yield return new WaitUntil(IsInMachineControllableState);
            // While WalkSequence is on top, Update's switch skips manual input.
            state = PlayerStates.WalkSequence;
            var step = points[i] - playerPos;
            // The walk ends short of any cell that now holds an enemy or a wall.
            if (EnemyController.activeEnemies.FirstOrDefault(e => e.currentTilePosition == points[i]) != null)
            {
                break;
            }
            if (WallObject.IsWallAt(points[i]))
            {
                break;
            }
            Move(step);
        }
        // Reached on completion or a break, handing control back to manual input.
        GameManager.instance.DeactivateWalkSequenceTarget();
        walkSequenceRoutine = null;
        state = PlayerStates.Alive;
    }

    void HandleSwipeInput()
    {
        // One finger: a touch shorter than the threshold is a tap, a longer one a four-way step.
        if (Input.touchCount == 1)
        {
            var touch = Input.touches[0];
            switch (touch.phase)
            {
                case TouchPhase.Began:
                    firstTouchStartPos = touch.position;
                    break;
                case TouchPhase.Ended:
                    Vector2 swipeData = touch.position - firstTouchStartPos;


                    if (swipeData.magnitude < calculatedMinDistanceForWalk)
                    {
                        firstTouchStartPos = new Vector2();
                        Tap();
                        break;
                    }
                    // The larger axis wins; an exact diagonal (|x| == |y|) counts as vertical.
                    if (Mathf.Abs(swipeData.x) > Mathf.Abs(swipeData.y))
                    {
                        if (swipeData.x > 0)
                        {
                            dirToMove = Direction.RIGHT;
                        }
                        else
                        {
                            dirToMove = Direction.LEFT;
                        }
                    }
                    else
                    {
                        if (swipeData.y > 0)
                        {
                            dirToMove = Direction.UP;
                        }
                        else
                        {
                            dirToMove = Direction.DOWN;
                        }
                    }


                    Move(dirToMove);
                    break;
            }
        }
        else if (hasThrowSpawnPointAbility && Input.touchCount == 2)
        {
            // Two fingers: the second finger aims a throw relative to the first.
            var firstTouch = Input.touches[0];
            var secondTouch = Input.touches[1];
            canThrow = true;
            Vector2 firstTouchData = firstTouch.position - firstTouchStartPos;
            Vector2 secondTouchData = secondTouch.position - secondTouchStartPos;
            // Subtracting the first finger's drift makes the aim the second finger's motion
            // relative to the first, so moving both fingers together cancels out.
            secondTouchData -= firstTouchData;

            if (secondTouchData.magnitude < minTouchDistanceThrow)
            {
                canThrow = false;
            }

            float angleFromXAxis = Vector3.Angle(Vector3.right, secondTouchData);
            // The lower bound is 0 here, unlike mouse input; a distance of 0 makes ThrowSpawnPoint
            // find no landing cell and return false.
            calculatedThrowDistFromSwipe = Mathf.Clamp((int)(secondTouchData.magnitude / distPerStep), 0, maxThrowDist);

            switch (secondTouch.phase)
            {
                case TouchPhase.Began:
                    secondTouchStartPos = secondTouch.position;
                    break;
                case TouchPhase.Moved:
                    // The preview gets the cell offset from throwDirections indexed by the chosen
                    // Direction.
                    GameManager.instance.messageHub.BroadcastImmediate(new Message(MessageType.SpawnPointThrowDirectionUpdated, new PlayerTakeAimData(this, throwDirections[(int)GetDirByAngle(angleFromXAxis, secondTouchData)], secondTouchData, calculatedThrowDistFromSwipe)));
                    break;
                case TouchPhase.Stationary:
                    break;
                case TouchPhase.Ended:
                    throwDirection = GetDirByAngle(angleFromXAxis, secondTouchData);
                    if (canThrow)
                    {
                        if (!ThrowSpawnPoint(throwDirection))
                        {
                            GameManager.instance.messageHub.BroadcastImmediate(new Message(MessageType.SpawnPointThrowCancelled, this));
                        }
                    }
                    else
                    {
                        MessageHub.PushQueue(new Message(MessageType.SpawnPointThrowCancelled, null));
                    }
                    // The finger still down becomes the start of any following one-finger gesture,
                    // so lifting one finger does not read as a swipe.
                    firstTouchStartPos = Input.touches[0].position;
                    break;
                case TouchPhase.Canceled:
                    firstTouchStartPos = Input.touches[0].position;
                    MessageHub.PushQueue(new Message(MessageType.SpawnPointThrowCancelled, null));
                    break;
            }

            switch (firstTouch.phase)
            {
                case TouchPhase.Began:
                    firstTouchStartPos = firstTouch.position;
                    break;
                case TouchPhase.Ended:
                    throwDirection = GetDirByAngle(angleFromXAxis, secondTouchData);
                    if (canThrow)
                    {
                        if (!ThrowSpawnPoint(throwDirection))
                        {
                            MessageHub.PushQueue(new Message(MessageType.SpawnPointThrowCancelled, null));
                        }
                    }
                    else
                    {
                        MessageHub.PushQueue(new Message(MessageType.SpawnPointThrowCancelled, null));
                    }
                    // Same reset when the first finger lifts: the second finger's position becomes
                    // the new start.
                    firstTouchStartPos = Input.touches[1].position;
                    break;
                case TouchPhase.Canceled:
                    firstTouchStartPos = secondTouch.position;
                    MessageHub.PushQueue(new Message(MessageType.SpawnPointThrowCancelled, null));
                    break;
            }
        }
    }

    /// <summary>
    /// Vector3.Angle gives 0 to 180 degrees without sign, so the sign of y separates up from down;
    /// 45-degree bands centred on 0, 45, 90, 135 and 180 pick the direction. Example: (-1, -2) is
    /// about 116.6 degrees, inside 112.5 to 157.5, with y &lt; 0, so DOWNLEFT. The result is also
    /// stored in throwDirection.
    /// </summary>
    Direction GetDirByAngle(float angle, Vector2 swipeDir)
    {
        bool swipeUp = swipeDir.y > 0;
        if (angle <= 112.5f && angle > 67.5f)
        {
            if (swipeUp)
            {
                throwDirection = Direction.UP;
            }
            else
            {
                throwDirection = Direction.DOWN;
            }
        }
        else if (angle <= 67.5f && angle > 22.5f)
        {
            if (swipeUp)
            {
                throwDirection = Direction.UPRIGHT;
            }
            else
            {
                throwDirection = Direction.DOWNRIGHT;
            }
        }
        else if (angle <= 157.5f && angle > 112.5f)
        {
            if (swipeUp)
            {
                throwDirection = Direction.UPLEFT;

            }
            else
            {
                throwDirection = Direction.DOWNLEFT;
            }
        }
        else if (angle <= 22.5f || angle > 157.5f)
        {
            // Near-horizontal vectors use the x sign; x == 0 falls to LEFT.
            if (swipeDir.x > 0)
            {
                throwDirection = Direction.RIGHT;
            }
            else if (swipeDir.x <= 0)
            {
                throwDirection = Direction.LEFT;
            }
        }
        return throwDirection;
    }

    /// <summary>
    /// Steps one cell in a cardinal direction. HandleTileEntry returns the old cell when the step
    /// is blocked or ends on an enemy. PlayerMoved is broadcast only when the cell changed and the
    /// top state is still Alive or PlayingMoveAnimation, so a lava death that leaves Dead or Locked
    /// on top broadcasts nothing.
    /// </summary>
    void Move(Direction dir)
    {
        var ogPos = playerPos;
        var step = directions[(int)dir];
        var tile = tilemap.GetTile(playerPos + step);
        var trgPos = HandleTileEntry(tile, ogPos, ogPos + step);
        if (trgPos != ogPos)
        {
            if (state == PlayerStates.Alive || state == PlayerStates.PlayingMoveAnimation)
            {
                GameManager.instance.messageHub.BroadcastImmediate(new Message(MessageType.PlayerMoved, new PlayerMoveData(this, ogPos, trgPos)));
            }
        }
        lastTile = tile;
    }
    /// <summary>
    /// Same as Move(Direction) for a unit vector step; it also records the matching Direction in
    /// dirToMove for the animation.
    /// </summary>
    void Move(Vector3Int dir)
    {
        var ogPos = playerPos;
        dirToMove = dirMap[dir];
        var tile = tilemap.GetTile(playerPos + dir);
        var trgPos = HandleTileEntry(tile, ogPos, ogPos + dir);
        if (trgPos != ogPos)
        {
            if (state == PlayerStates.Alive || state == PlayerStates.PlayingMoveAnimation)
            {
                GameManager.instance.messageHub.BroadcastImmediate(new Message(MessageType.PlayerMoved, new PlayerMoveData(this, ogPos, trgPos)));
            }
        }
        lastTile = tile;
    }

    private void SpawnPointPlaced(Message msg)
    {
        state = PlayerStates.Alive;
    }

    /// <summary>
    /// None is -1, which leaves Dead as 0, the enum's default value; OnAnimationStateUpdated relies
    /// on that.
    /// </summary>
    public enum PlayerStates
    {
        None = -1,
        Dead,
        Alive,
        ThrowingSpawnPoint,
        AbsorbingSpawnPoint,
        Locked,
        WalkSequence,
        PlayingMoveAnimation,
        Suspended
    }

    private void OnLevelWon(Message msg)
    {
        StopWalkSequenceRoutine();
        state = PlayerStates.Locked;
    }

    /// <summary>
    /// Resolves entering trgPos and returns the cell the caller should report: ogPos when nothing
    /// moved or the player walked into an enemy, otherwise the new cell. playerPos is committed
    /// before the enemy and lava checks, so those checks and the animations use the new cell.
    /// </summary>
    Vector3Int HandleTileEntry(TileBase tile, Vector3Int ogPos, Vector3Int trgPos, bool isTeleport = false)
    {
        if (!GameManager.IsTileWalkable(trgPos))
        {
            GameManager.instance.PlaySfx(GameManager.instance.wallBumpSound);
            MessageHub.PushQueue(new Message(MessageType.PlayerWalkedAgainstWall, new PlayerMoveData(this, ogPos, trgPos)));
            return ogPos;
        }
        playerPos = trgPos;
        GameManager.instance.PlaySfx(GameManager.instance.moveSound);

        // Walking into an enemy: playerPos already holds the enemy's cell, but ogPos is returned
        // so no move is broadcast; death completes when SquishyMovingIntoEnemyFinish arrives.
        var enemy = EnemyController.activeEnemies.FirstOrDefault(en => en.currentTilePosition == playerPos);
        if (enemy != null)
        {
            GameManager.instance.messageHub.BroadcastImmediate(new Message(MessageType.SquishyMovingIntoEnemyStart, enemy.enemyAnimation));
            state = PlayerStates.Dead;
            GameManager.instance.PlaySfx(getEatenAudio);
            BlonkAnimation.ExecuteMoveIntoEnemy(dirToMove);
            return ogPos;
        }

        // A corpse on a lava cell lets the player stand there without dying.
        var corpse = CorpseController.activeCorpses.FirstOrDefault(cc => cc.tilePosition == playerPos);
        if (GameManager.instance.IsTileLava(tile) && corpse == null)
        {
            lives--;
            GameManager.instance.PlaySfx(GameManager.instance.playerDeathSound);
            // Example with lives 1: the first lava fall leaves 0 and respawns if the spawn point
            // has landed; the next leaves -1 and fails the level. A missing spawn point, or one
            // flying, dissolving or dissolved, makes the fall final whatever lives remain.
            if (lives < 0 || GameManager.instance.theSpawnPoint == null || GameManager.instance.theSpawnPoint.state == SpawnPointState.Flying || GameManager.instance.theSpawnPoint.state == SpawnPointState.Dissolved || GameManager.instance.theSpawnPoint.state == SpawnPointState.Dissolving)
            {
                state = PlayerStates.Dead;
                DieDefinite();
            }
            else if (lives >= 0 && GameManager.instance.theSpawnPoint != null && GameManager.instance.theSpawnPoint.state == SpawnPointState.Landed)
            {
                // Leaves a corpse on the lava cell, then respawns at the spawn point after
                // respawnTime.
                CorpseController.Spawn(playerPos);
                state = PlayerStates.Dead;
                GameManager.instance.messageHub.BroadcastImmediate(new Message(MessageType.PlayerDiedByWalkingIntoLava, new PlayerMoveData(this, ogPos, trgPos)));
                StartCoroutine(RespawnRoutine());
            }
        }
        // The entry animation still plays after a lava death; teleports skip it and snap the
        // transform.
        if (!isTeleport)
        {
            // A PortalController on portalLayer within 0.1 units of the cell's world position
            // selects the teleporter animation; a tile named Target selects the goal animation.
            Collider2D collider = Physics2D.OverlapCircle(tilemap.CellToWorld(playerPos), .1f, portalLayer);
            if (collider != null && collider.gameObject.GetComponent<PortalController>() != null)
            {
                BlonkAnimation.ExecuteMoveIntoTeleporter(dirToMove);
            }
            else if (tile.name == "Target")
            {
                BlonkAnimation.ExecuteMoveIntoTarget(dirToMove);
            }
            else
            {
                BlonkAnimation.ExecuteMove(dirToMove);
            }
        }
        else
        {
            transform.position = tilemap.CellToWorld(playerPos);
        }
        return playerPos;
    }

    /// <summary>
    /// Moves the player to pos through HandleTileEntry with isTeleport set, so walls, enemies and
    /// lava still apply but no walk animation plays; PlayerTeleported is sent only if the cell
    /// changed.
    /// </summary>
    public void Teleport(Vector3Int pos)
    {
        var tile = tilemap.GetTile(pos);
        var ogPos = playerPos;
        var trgPos = HandleTileEntry(tile, playerPos, pos, true);
        if (trgPos != ogPos)
        {
            GameManager.instance.messageHub.BroadcastImmediate(new Message(MessageType.PlayerTeleported, new PlayerMoveData(this, ogPos, trgPos)));
        }
        lastTile = tilemap.GetTile(trgPos);
    }

    /// <summary>
    /// Final death: queues PlayerLostAllLives, resets player state, then queues LevelFailed.
    /// </summary>
    public void DieDefinite()
    {
        MessageHub.PushQueue(new Message(MessageType.PlayerLostAllLives, this));
        GameManager.instance.PlaySfx(GameManager.instance.gameOverSound);
        SetVarsToDeathState();
        MessageHub.PushQueue(new Message(MessageType.LevelFailed, this));
    }

    /// <summary>
    /// Stops every coroutine on this object (walk, tap counter, respawn), empties the state stack
    /// before setting Locked, and restores lives; the player stays locked until LevelReinitialized
    /// sets Alive.
    /// </summary>
    private void SetVarsToDeathState()
    {
        StopAllCoroutines();
        stateStack.Flush();
        multiTapCountRoutine = null;
        state = PlayerStates.Locked;
        lives = startingLives;
    }

    /// <summary>
    /// The first pass scans outward for the first blocking cell and cuts the reach to the cell
    /// before it; the second scans back from that reach to the nearest cell with a tile and throws
    /// there. Example: distance 3 upward with an unwalkable tile two cells up gives reach 1. With
    /// no such cell it restores Alive and returns false; on success the state stays
    /// ThrowingSpawnPoint until a spawn point message resets it.
    /// </summary>
    private bool ThrowSpawnPoint(Direction dir)
    {
        canThrow = false;
        state = PlayerStates.ThrowingSpawnPoint;
        int calculatedThrowDist = calculatedThrowDistFromSwipe;
        Vector3Int tilePos = Vector3Int.zero;
        for (int i = 1; i <= calculatedThrowDistFromSwipe; i++)
        {
            tilePos = playerPos + throwDirections[(int)dir] * i;
            bool sideOneBlocked = false, sideTwoBlocked = false;
            // A diagonal step is blocked only if both orthogonal neighbours are unwalkable: for
            // UPRIGHT from (0,0), cell (1,1) checks (0,1) and (1,0).
            if (dir == Direction.DOWNLEFT || dir == Direction.DOWNRIGHT || dir == Direction.UPLEFT || dir == Direction.UPRIGHT)
            {
                var sideOne = tilePos - new Vector3Int(throwDirections[(int)dir].x, 0, 0);
                var sideTwo = tilePos - new Vector3Int(0, throwDirections[(int)dir].y, 0);
                if (!GameManager.IsTileWalkable(sideOne))
                {
                    sideOneBlocked = true;
                }
                if (!GameManager.IsTileWalkable(sideTwo))
                {
                    sideTwoBlocked = true;
                }
            }
            var tile = tilemap.GetTile(tilePos);
            // Cells without a tile never stop the scan, so a throw can pass over them but cannot
            // land on them.
            if (tile != null)
            {
                if (!GameManager.IsTileWalkable(tilePos) || (sideOneBlocked && sideTwoBlocked))
                {
                    calculatedThrowDist = i - 1;
                    break;
                }
            }
        }
        for (int i = calculatedThrowDist; i > 0; i--)
        {
            tilePos = playerPos + throwDirections[(int)dir] * i;
            var tile = tilemap.GetTile(tilePos);
            if (tile != null)
            {
                if (GameManager.instance.theSpawnPoint == null)
                {
                    // Created at the player's position on the first throw and kept in GameManager.
                    GameManager.instance.theSpawnPoint = Instantiate(GameManager.instance.spawnPointObject, transform.position, Quaternion.identity).GetComponent<SpawnPointController>();
                }
                // Passes the distance requested by the gesture, not the shortened reach.
                GameManager.instance.theSpawnPoint.Shoot(tilePos, playerPos, true, calculatedThrowDistFromSwipe);
                return true;
            }

        }
        state = PlayerStates.Alive;
        return false;
    }

    /// <summary>
    /// After respawnTime, a missing or dissolved spawn point fails the level; a dissolving one is
    /// waited out and then also fails it; otherwise the player respawns.
    /// </summary>
    IEnumerator RespawnRoutine()
    {
        yield return new WaitForSeconds(respawnTime);
        if (GameManager.instance.theSpawnPoint == null || GameManager.instance.theSpawnPoint.state == SpawnPointState.Dissolved)
        {
            DieDefinite();
            yield break;
        }
        if (!GameManager.instance.theSpawnPoint.isNotDissolving())
        {
            yield return new WaitUntil(GameManager.instance.theSpawnPoint.isNotDissolving);
            DieDefinite();
            yield break;
        }
        ExecuteRespawn();
    }

    private void ExecuteRespawn()
    {
        // Places the player on the spawn point's cell and snaps the transform there; the queued
        // PlayerRespawned also triggers OnRespawned's enemy check.
        playerPos = GameManager.instance.theSpawnPoint.tilePosition;
        transform.position = GameManager.instance.tilemap.CellToWorld(playerPos);
        lastTile = GameManager.instance.tilemap.GetTile(playerPos);
        spriteRenderer.enabled = true;
        state = PlayerStates.Alive;
        MessageHub.PushQueue(new Message(MessageType.PlayerRespawned, this));
    }
}
