using System.Collections;
using UnityEngine;

/// <summary>
/// The player's look: its sprite, its aim and the slide of each step. A slide runs from where the
/// player stands to its cell in moveTime, well inside the player's respawnTime.
/// </summary>
public class BlonkAnimation : MonoBehaviour
{
    public Vector2 throwDir;
    public float moveTime = 0.1f;

    public void SetActiveAllSprites(bool active)
    {
        GetComponentInChildren<SpriteRenderer>().enabled = active;
    }

    public void ExecuteMove(Direction dir)
    {
        StartCoroutine(Slide("Move" + dir, false));
    }

    public void ExecuteMoveIntoTarget(Direction dir)
    {
        StartCoroutine(Slide("MoveIntoTarget" + dir, false));
    }

    public void ExecuteMoveIntoTeleporter(Direction dir)
    {
        StartCoroutine(Slide("MoveIntoTeleporter" + dir, false));
    }

    public void ExecuteMoveIntoEnemy(Direction dir)
    {
        StartCoroutine(Slide("MoveIntoEnemy" + dir, true));
    }

    private IEnumerator Slide(string trigger, bool intoEnemy)
    {
        GetComponent<Animator>().SetTrigger(trigger);
        var hub = GameManager.instance.messageHub;
        Vector3 from = transform.position;
        Vector3 to = GameManager.instance.tilemap.CellToWorld(GetComponent<PlayerController>().playerPos);
        hub.BroadcastImmediate(new Message(MessageType.PlayerMoveAnimationStateUpdated, true));
        for (float slid = 0; slid < moveTime;)
        {
            yield return null;
            slid += Time.deltaTime;
            hub.BroadcastImmediate(new Message(MessageType.LerpPlayerPosition, (Vector2)Vector3.Lerp(from, to, slid / moveTime)));
        }
        hub.BroadcastImmediate(new Message(MessageType.PlayerMoveAnimationStateUpdated, false));
        if (intoEnemy)
        {
            // Completes the player's death in the enemy.
            hub.BroadcastImmediate(new Message(MessageType.SquishyMovingIntoEnemyFinish, null));
        }
    }
}
