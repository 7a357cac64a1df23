/*
 * Message payload for a player step: the player and its from and to cells.
 */
using UnityEngine;

public class PlayerMoveData
{
    public PlayerController player;
    public Vector3Int from;
    public Vector3Int to;

    public PlayerMoveData(PlayerController player, Vector3Int from, Vector3Int to)
    {
        this.player = player;
        this.from = from;
        this.to = to;
    }
}
