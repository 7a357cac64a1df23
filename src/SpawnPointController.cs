/*
 * Flies the marker from one cell's world corner to another over flyTime. When the flight ends, the
 * marker stores the target cell, becomes Landed and queues SpawnPointReachedTile for the hub's
 * next Update. Shoot stops any flight still running, so only the latest throw lands.
 */
using System.Collections;
using UnityEngine;

/// <summary>The respawn marker that the player throws.</summary>
public class SpawnPointController : MonoBehaviour
{
    public SpawnPointState state;
    public Vector3Int tilePosition;
    public float flyTime = 0.2f;

    public void Shoot(Vector3Int target, Vector3Int from, bool thrown, int distance)
    {
        state = SpawnPointState.Flying;
        StopAllCoroutines();
        StartCoroutine(Fly(target, from));
    }

    private IEnumerator Fly(Vector3Int target, Vector3Int from)
    {
        Vector3 start = GameManager.instance.tilemap.CellToWorld(from);
        Vector3 end = GameManager.instance.tilemap.CellToWorld(target);
        for (float flown = 0; flown < flyTime;)
        {
            yield return null;
            flown += Time.deltaTime;
            // At 0.02 s a frame, a flyTime of 0.2 takes about ten frames; Lerp clamps t at 1, so a
            // flown time that overshoots still ends exactly on the target.
            transform.position = Vector3.Lerp(start, end, flown / flyTime);
        }
        tilePosition = target;
        state = SpawnPointState.Landed;
        MessageHub.PushQueue(new Message(MessageType.SpawnPointReachedTile, this));
    }

    public bool isNotDissolving()
    {
        // True for Flying, Landed and Dissolved.
        return state != SpawnPointState.Dissolving;
    }
}
