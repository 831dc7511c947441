/*
 * While the player stands in this trigger, an indicator shows. An upward vertical input above 0.7
 * then unlocks the linked door, shakes the camera and destroys the panel.
 */
using UnityEngine;

public class DoorPanel : PlayerTrigger {
    [SerializeField] private LockedDoor _door;
    [SerializeField] private GameObject _indicator;

    private bool _canTrigger;

    private void Start()
    {
        _indicator.SetActive(false);
    }

    private void Update() {
        if (_canTrigger && U.GetAxis(AxisType.VERTICAL) > 0.7f) {
            OpenDoor();
        }
    }

    protected override void OnPlayerEnter()
    {
        _indicator.SetActive(true);
        _canTrigger = true;
    }

    protected override void OnPlayerExit()
    {
        _indicator.SetActive(false);
        _canTrigger = false;
    }

    void OpenDoor() {
        _door.BeginDoorUnlock(false);

        CameraFollow.instance.Shake(1, .25f);
        
        // Destroying the panel ends its Update, so the door is unlocked only once.
        Destroy(gameObject);
    }
}
