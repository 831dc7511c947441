using UnityEngine;

/// <summary>
/// Tells its subclass when the player (the object with Gravity) enters or leaves this object's
/// trigger collider.
/// </summary>
public class PlayerTrigger : MonoBehaviour
{
    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.GetComponent<Gravity>())
        {
            OnPlayerEnter();
        }
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        if (other.GetComponent<Gravity>())
        {
            OnPlayerExit();
        }
    }

    protected virtual void OnPlayerEnter()
    {
    }

    protected virtual void OnPlayerExit()
    {
    }
}
