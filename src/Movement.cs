using UnityEngine;

/// <summary>
/// The player's run: while it has control, the horizontal axis sets the body's horizontal velocity.
/// </summary>
public class Movement : MonoBehaviour
{
    [SerializeField] private float _speed;

    private Gravity _gravity;
    private float _timeControlGiven;

    private void Start()
    {
        _gravity = GetComponent<Gravity>();
    }

    private void Update()
    {
        if (Time.time >= _timeControlGiven)
        {
            _gravity.VelocityH = U.GetAxis(AxisType.HORIZONTAL) * _speed;
        }
    }

    public void GiveControlToPlayer(float delay)
    {
        _timeControlGiven = Time.time + delay;
    }
}
