/*
 * Fires the EatSquishy trigger on the Animator of the enemy's own object.
 */
using UnityEngine;

public class EnemyAnimation : MonoBehaviour
{
    public void EatSquishy()
    {
        GetComponent<Animator>().SetTrigger("EatSquishy");
    }
}
