/*
 * Message payload holding the player, a cell step, the drag vector and an integer distance, each
 * stored as given.
 */
using UnityEngine;

public class PlayerTakeAimData
{
    public PlayerController player;
    public Vector3Int step;
    public Vector2 drag;
    public int distance;

    public PlayerTakeAimData(PlayerController player, Vector3Int step, Vector2 drag, int distance)
    {
        this.player = player;
        this.step = step;
        this.drag = drag;
        this.distance = distance;
    }
}
