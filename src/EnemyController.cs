using System.Collections.Generic;
using UnityEngine;

public class EnemyController : MonoBehaviour
{
    public static List<EnemyController> activeEnemies = new List<EnemyController>();
    /// <summary>Set by whatever moves the enemies; the player takes no input meanwhile.</summary>
    public static bool AreEnemiesMoving;

    public Vector3Int currentTilePosition;
    public EnemyAnimation enemyAnimation;

    private void Awake()
    {
        enemyAnimation = GetComponent<EnemyAnimation>();
        activeEnemies.Add(this);
    }

    private void OnDestroy()
    {
        activeEnemies.Remove(this);
    }
}
