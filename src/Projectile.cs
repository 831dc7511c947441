using UnityEngine;

/// <summary>
/// A shot that flies in its direction at its speed.
/// </summary>
public class Projectile : MonoBehaviour
{
    [SerializeField] private float _speed;

    private Vector3 _direction;

    public void SetDirection(Vector3 direction)
    {
        _direction = direction;
    }

    private void Update()
    {
        transform.position += _direction * _speed * Time.deltaTime;
    }
}
