/*
 * The cell an enemy moved or teleported to, carried in messages.
 */
using UnityEngine;

public class EnemyMoveData
{
    public Vector3Int targetPos;

    public EnemyMoveData(Vector3Int targetPos)
    {
        this.targetPos = targetPos;
    }
}
