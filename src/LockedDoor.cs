using System.Collections;
using UnityEngine;

/// <summary>
/// A door held shut by its blocking object. Once unlocked it is listed in GameManager.UnlockedDoors,
/// so it is open from the start thereafter.
/// </summary>
public class LockedDoor : MonoBehaviour
{
    [SerializeField] private GameObject _blocker;
    [SerializeField] private float _openTime;

    private void Start()
    {
        if (GameManager.instance.UnlockedDoors.HasElement(name))
        {
            BeginDoorUnlock(true);
        }
    }

    public void BeginDoorUnlock(bool instant)
    {
        GameManager.instance.UnlockedDoors.AddElementWithCheck(name, true);
        StartCoroutine(Open(instant));
    }

    private IEnumerator Open(bool instant)
    {
        if (!instant)
        {
            yield return new WaitForSeconds(_openTime);
        }
        _blocker.SetActive(false);
    }

    public void BeginDoorLock()
    {
        _blocker.SetActive(true);
    }
}
