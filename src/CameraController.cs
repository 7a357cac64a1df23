using UnityEngine;

/// <summary>Sits beside the Camera that the player reads taps through.</summary>
public class CameraController : MonoBehaviour
{
}
