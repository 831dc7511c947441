/*
 * Tracks the player's hit points and fuel, and shows both by resizing four sprite bars. TakeDamage
 * handles hits. It rejects a hit while dead, inside the invulnerability window or while flagged
 * invulnerable. Otherwise it starts hitstop, sound and particles, adds knockback and an animation
 * for enemy hits, then lowers health through SetHealth. SetHealth is the only method here that
 * writes health, so every change redraws the bars and any drop restarts the damage timer. Start
 * must run Init before its first SetHealth, because Init is what copies the base value into the
 * maximum.
 */
using System;
using UnityEngine;

public class Health : MonoBehaviour
{
    public enum DamageSource
    {
        Obstacle,
        Enemy
    }
    
    [SerializeField] private int _baseHealth;
    /// <summary>
    /// Runtime maximum: IncreaseHealth raises it, and Init sets it back to _baseHealth.
    /// </summary>
    private int _maxHealth;
    
    [SerializeField] private int _currentHealth;
    public int CurrentHealth => _currentHealth;
    /// <summary>
    /// Time.time of the last hit; together with _iFrameTime it bounds the window in which
    /// TakeDamage ignores new hits.
    /// </summary>
    private float _timeDamaged;
    [SerializeField] private float _iFrameTime;

    [SerializeField] private int _maxFuel;
    private int _currentFuel;

    private Gravity _gravity;
    private DeathCheck _deathCheck;
    private Movement _movement;

    [SerializeField] private ParticleSystem[] _hurtParticles;

    [SerializeField] private float _damagePause;
    [SerializeField] private float _damageTimeScale;
    private float _timePaused;
    private bool _damagePaused;

    private bool _invuln;
    
    [SerializeField] private SpriteRenderer _healthBar;
    [SerializeField] private SpriteRenderer _fuelBar;
    [SerializeField] private SpriteRenderer _healthBG;
    [SerializeField] private SpriteRenderer _fuelBG;

    private Animator _anim;

    private GameManager _gameManager;
    private SFXManager _sfx;

    void Start()
    {
        _deathCheck = GetComponent<DeathCheck>();
        _gravity = GetComponent<Gravity>();
        _movement = GetComponent<Movement>();
        _anim = GetComponentInChildren<Animator>();
        _gameManager = GameManager.instance;
        _sfx = _gameManager.SFXManager;
        
        ResetFuel();

        Init();
        SetHealth(_maxHealth);
    }

    public bool TakeDamage(int damage, DamageSource damageSource, Vector3 damagePosition)
    {
        // A player already at zero or below can't be hit again, so death handling below is not
        // repeated.
        if (_currentHealth <= 0) return false;
        // Example: a hit at 10.0 s with _iFrameTime 1.5 blocks every further hit until after 11.5
        // s.
        if (Time.time < _timeDamaged + _iFrameTime) return false;
        if (_invuln) return false;

        _gameManager.HitstopManager.PlayerHitstop();
        _gameManager.TakeDamage();
        
        _hurtParticles.Play();
        
        // Stamped here as well as in SetHealth, so zero or negative damage still opens the
        // invulnerability window.
        _timeDamaged = Time.time;
        
        _sfx.PlayEffect(SFXType.TakeDamageCommon);
        
        switch (damageSource)
        {
            case DamageSource.Obstacle:
                _sfx.PlayEffect(SFXType.TakeDamageObstacle);
                break;
            case DamageSource.Enemy:
                _sfx.PlayEffect(SFXType.TakeDamageEnemy);
                // Passes the sign of the enemy's x offset from the player: +1 when it is to the
                // right, -1 to the left, and 1 when equal, since Mathf.Sign returns 1 for zero.
                _gravity.StartKnockBack(Mathf.Sign(damagePosition.x - transform.position.x));
                _anim.SetTrigger("Damage");
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(damageSource), damageSource, null);
        }
        
        // Health can fall below zero here, e.g. 1 - 3 gives -2; the checks below only test <= 0.
        SetHealth(_currentHealth - damage);

        var dead = _currentHealth <= 0;

        // Only a fatal enemy hit calls Die here; a fatal obstacle hit is reported only through the
        // return value.
        if (dead && damageSource == DamageSource.Enemy)
        {
            _deathCheck.Die(true, false);   
        }
        return dead;
    }

    public void ResetHealth()
    {
        SetHealth(_maxHealth);
    }

    public bool FullHealth()
    {
        return _currentHealth >= _maxHealth;
    }

    public void ChangeHealth(int difference)
    {
        SetHealth(_currentHealth + difference);
    }

    public void SetHealth(int health)
    {
        // Only a value below the current one counts as damage, so healing or an equal value leaves
        // control and the damage timer alone.
        bool takenDamage = health < _currentHealth;
        _currentHealth = health;
        SetUI();
        if (takenDamage)
        {
            // Movement is optional; without it only the control call is skipped.
            if (_movement != null)
            {
                _movement.GiveControlToPlayer(0);
            }
            _timeDamaged = Time.time;
        }
    }

    public void SetInvuln(bool invuln)
    {
        _invuln = invuln;
    }

    public bool GetInvuln()
    {
        return _invuln;
    }

    public void Init()
    {
        _maxHealth = _baseHealth;
        SetUI();
    }

    public void SetUI()
    {
        // Bars are half a unit tall and half a unit wide per point: 4 health gives (0,1)+(4,0) =
        // (4,1), times 0.5 = (2, 0.5).
        _healthBar.size = (Vector2.up + Vector2.right * _currentHealth) * 0.5f;
        _healthBG.size = (Vector2.up + Vector2.right * _maxHealth) * 0.5f;
        _fuelBar.size = (Vector2.up + Vector2.right * _currentFuel) * 0.5f;
        _fuelBG.size = (Vector2.up + Vector2.right * _maxFuel) * 0.5f;
    }

    public void ResetFuel()
    {
        // Only refills upward, and redraws the bars only when fuel was actually below the maximum.
        if (_currentFuel < _maxFuel)
        {
            _currentFuel = _maxFuel;
            SetUI();
        }
    }

    public bool ChangeFuelWithCheck(int difference)
    {
        // Only an empty or negative tank rejects the change, so any positive amount allows it even
        // if the result goes negative (1 - 3 leaves -2); gains are capped at _maxFuel.
        if (_currentFuel <= 0)
        {
            return false;
        }
        _currentFuel += difference;
        _currentFuel = Mathf.Min(_currentFuel, _maxFuel);
        SetUI();
        return true;
    }

    public void IncreaseFuel()
    {
        // Maximum fuel grows by one per call up to 3; after that the call only refills.
        if (_maxFuel < 3)
        {
            _maxFuel++;
        }
        ResetFuel();
    }

    public void IncreaseHealth()
    {
        // Maximum health grows by one per call up to 6, and health is refilled either way; a later
        // Init drops it back to _baseHealth.
        if (_maxHealth < 6)
        {
            _maxHealth++;
        }
        ResetHealth();
    }
}
