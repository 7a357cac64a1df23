using UnityEngine;

public class UIController : MonoBehaviour
{
    /// <summary>Handheld.Vibrate takes no length, so the length asked for is logged.</summary>
    public void TriggerVibration(int milliseconds, bool force)
    {
        Debug.Log("vibration " + milliseconds + " ms");
        Handheld.Vibrate();
    }
}
