using UnityEngine;

/// <summary>Marks a teleporter cell; its object has a Collider2D on the player's portalLayer.</summary>
public class PortalController : MonoBehaviour
{
}
