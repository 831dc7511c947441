using UnityEngine;

/// <summary>
/// The player's jump; after a room transition that asks for it, it jumps the player into the room.
/// </summary>
public class RegularJump : MonoBehaviour
{
    [SerializeField] private float _jumpSpeed;

    public void StartTransitionJump()
    {
        GetComponent<Gravity>().Velocity = _jumpSpeed;
    }
}
