using UnityEngine;

/// <summary>
/// Lets an enemy fire while the player is within range, except for a pause after it touched the
/// player.
/// </summary>
public class EnemyAI : MonoBehaviour
{
    [SerializeField] private float _range;
    [SerializeField] private float _pauseTime;

    private float _pauseEnd;

    public bool CanFire()
    {
        return Time.time >= _pauseEnd && Vector2.Distance(transform.position, Gravity.instance.transform.position) <= _range;
    }

    public void DealtDamage()
    {
        _pauseEnd = Time.time + _pauseTime;
    }
}
