using UnityEngine;

/// <summary>
/// The player's body: falls onto the ground layers, moves by its velocity each frame, takes
/// knockback, and after a room change hands the point where it lands to DeathCheck.
/// </summary>
public class Gravity : MonoBehaviour
{
    public static Gravity instance;

    [SerializeField] private float _gravity;
    [SerializeField] private LayerMask _groundLayers;
    [SerializeField] private Vector2 _size;
    [SerializeField] private float _knockBackSpeed;
    [SerializeField] private float _knockBackTime;

    private DeathCheck _deathCheck;
    private bool _dead;
    private bool _canSetReset;
    private float _knockBackDirection;
    private float _knockBackEnd;

    public float VelocityH { get; set; }
    public float Velocity { get; set; }
    public bool Grounded { get; private set; }

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        if (instance != this)
        {
            Destroy(gameObject);
        }
    }

    private void Start()
    {
        _deathCheck = GetComponent<DeathCheck>();
    }

    private void Update()
    {
        if (_dead || GameManager.instance.FreezeEverything)
        {
            return;
        }

        Vector2 feet = (Vector2)transform.position + Vector2.down * (_size.y / 2);
        Grounded = Velocity <= 0 && Physics2D.OverlapBox(feet, new Vector2(_size.x, 0.1f), 0, _groundLayers);
        if (Grounded)
        {
            Velocity = 0;
            if (_canSetReset)
            {
                _canSetReset = false;
                _deathCheck.UpdateResetPos(transform.position);
            }
        }
        else
        {
            Velocity -= _gravity * Time.deltaTime;
        }

        // Knockback pushes away from the side it came from, whatever the run asks for.
        float velocityH = Time.time < _knockBackEnd ? -_knockBackDirection * _knockBackSpeed : VelocityH;
        transform.position += new Vector3(velocityH, Velocity) * Time.deltaTime;
    }

    public void Die()
    {
        Reset();
        _dead = true;
    }

    public void Reset()
    {
        _dead = false;
        VelocityH = 0;
        Velocity = 0;
    }

    public void StartKnockBack(float direction)
    {
        _knockBackDirection = direction;
        _knockBackEnd = Time.time + _knockBackTime;
    }

    public void CanSetReset()
    {
        _canSetReset = true;
    }
}
