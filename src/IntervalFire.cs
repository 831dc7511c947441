/*
 * Spawns projectiles from one or two origin transforms, limited to one shot per interval. In
 * player mode, Update fires on button input and does nothing while the game reports death or a
 * menu is open. It also swaps the trail gradient when a charged shot becomes ready or is spent. In
 * enemy mode, each elapsed interval fires only if EnemyAI.CanFire allows it, and the projectiles
 * are moved under this object's parent.
 */
using UnityEngine;

public class IntervalFire : MonoBehaviour
{
    [SerializeField] private bool _player;
    [SerializeField] private GameObject _projectile;
    [SerializeField] private GameObject _chargedProjectile;
    [SerializeField] private Transform _origin;
    [SerializeField] private Transform _origin2;
    [SerializeField] private float _fireInterval;
    private float _lastFire;
    private bool _menuLocked;
    private TrailRenderer _trail;
    private bool _chargeShot;
    private bool _chargeLastFrame;
    [SerializeField] private float _chargeTime;
    [SerializeField] private Gradient _regularColor;
    [SerializeField] private Gradient _chargeColor;
    private EnemyAI _enemyAi;
    [SerializeField] private MenuManager _menuManager;
    private GameManager _gameManager;

    void Start()
    {
        _trail = GetComponent<TrailRenderer>();
        _enemyAi = GetComponent<EnemyAI>();
        _gameManager = GameManager.instance;
    }

    void Update()
    {
        if (_player)
        {
            if (_gameManager.m_Dead)
            {
                return;
            }

            if (_menuManager.Active)
            {
                _menuLocked = true;
            }

            // Closing the menu resets _lastFire, so both the fire interval and the charge time
            // count from that moment.
            if (_menuLocked && !_menuManager.Active)
            {
                _menuLocked = false;
                _lastFire = Time.time;
            }
            
            if (_menuLocked) return;

            // True only when U.Can(Ability.ChargeShot) is true and _chargeTime seconds have passed
            // since _lastFire; Fire reads it before the shot resets the timer, so the next frame
            // turns it off.
            _chargeShot = U.Can(Ability.ChargeShot) && Time.time > _lastFire + _chargeTime;

            if (U.GetButton(ButtonType.FIRE, false) && Time.time > _lastFire + _fireInterval)
            {
                _lastFire = Time.time;
                Fire();
            }

            // The gradient is written only on a change of charge state, not every frame.
            if (_chargeLastFrame && !_chargeShot)
            {
                _trail.colorGradient = _regularColor;
            }
            else if (!_chargeLastFrame && _chargeShot)
            {
                _trail.colorGradient = _chargeColor;
            }

            _chargeLastFrame = _chargeShot;
        }
        else
        {
            if (Time.time > _lastFire + _fireInterval)
            {
                // The timer restarts even when CanFire refuses, so a refused enemy waits a full
                // interval before trying again.
                _lastFire = Time.time;

                if (_enemyAi.CanFire())
                {
                    Fire(true);
                }
            }
        }
    }

    private void Fire(bool changeParent = false)
    {
        // Both projectiles use the same charged or regular prefab, chosen by _chargeShot.
        var p = Instantiate(_chargeShot ? _chargedProjectile : _projectile, _origin.position, _origin.rotation);
        var pscript = p.GetComponent<Projectile>();
        pscript?.SetDirection(_origin.up);
        if (changeParent)
        {
            p.transform.parent = transform.parent;
        }
        
        if (_origin2 != null)
        {
            var p2 = Instantiate(_chargeShot ? _chargedProjectile : _projectile, _origin2.position, _origin2.rotation);
            var pscript2 = p2.GetComponent<Projectile>();
            pscript2?.SetDirection(_origin2.up);
            if (changeParent)
            {
                p2.transform.parent = transform.parent;
            }
        }
    }

    public void IncreaseFireRate()
    {
        // Each call shortens the interval by 20%: 0.5 s becomes 0.4, then 0.32.
        _fireInterval *= 0.8f;
    }
}
