/*
 * Detects player damage and death each LateUpdate while GameManager doesn't report death. It
 * checks for a fall below _deathFloor and for contact with the enemy or obstacle layers, using a
 * box swept from last frame's position and a box overlapped at the current one. Enemy contact
 * costs one health and returns first. Obstacle contact kills unless the player is invulnerable or
 * a level transition is running. Die picks a corpse, informs GameManager and, if the death isn't
 * full, respawns after a second at a reset position that CheckIfBackupPosShouldBeUsed may swap for
 * the backup.
 */
using System.Collections;
using UnityEngine;

public class DeathCheck : MonoBehaviour
{
    [SerializeField] private LayerMask m_Obstacles;
    [SerializeField] private LayerMask _enemies;
    [SerializeField] private Vector2 m_Bounds;
    [SerializeField] private Vector2 m_SpinBounds;
    [SerializeField] private float _deathFloor;
    [SerializeField] private AudioClip m_PlayerDeathSFX;

    [SerializeField] private GameObject _regularCorpse;
    [SerializeField] private GameObject _fullDeathCorpse;
    [SerializeField] private GameObject _electrifiedCorpse;
    
    private Vector2 _posLastFrame;
    private Vector2 _posToResetTo;
    private Vector2 _backupPosToResetTo;
    private float _timeResetPosSet;
    private float _timeBackupPosSet;
    private float _timeLastDied;
    private float _timeRespawned;
    
    private Gravity _grav;
    private RegularJump _jump;
    private Health _health;

    private GameManager _gameManager;
    
    private void Start()
    {
        _grav = GetComponent<Gravity>();
        _jump = GetComponent<RegularJump>();
        _health = GetComponent<Health>();
        _posLastFrame = transform.position;
        _gameManager = GameManager.instance;
    }
    
    private void LateUpdate()
    {
        if (!_gameManager.m_Dead)
        {
            //Check death floor
            var pos = transform.position;
            if (pos.y < _deathFloor)
            {
                Die();
            }
            
            //check for obstacle hit
            var hitInLastFrame = Physics2D.BoxCast(
                _posLastFrame,
                m_Bounds,
                0,
                pos - (Vector3)_posLastFrame,
                Vector2.Distance(pos, _posLastFrame),
                m_Obstacles).collider;

            var hitInCurrentFrame = Physics2D.OverlapBox(
                pos,
                m_Bounds,
                0,
                m_Obstacles);

            var enemyInLastFrame = Physics2D.BoxCast(
                _posLastFrame,
                m_Bounds,
                0,
                pos - (Vector3)_posLastFrame,
                Vector2.Distance(pos, _posLastFrame),
                _enemies).collider;

            var enemyInCurrentFrame = Physics2D.OverlapBox(
                pos,
                m_Bounds,
                0,
                _enemies);
            // Stored before the early returns below, so the next sweep always starts from this
            // frame's position.
            _posLastFrame = pos;

            //if it has hit something, take damage or die
            if (enemyInLastFrame)
            {
                var ai = enemyInLastFrame.GetComponent<EnemyAI>();

                if (ai != null)
                {
                    ai.DealtDamage();
                }

                _health.TakeDamage(1, Health.DamageSource.Enemy, enemyInLastFrame.transform.position);
                return;
            }
            if (enemyInCurrentFrame)
            {
                var ai = enemyInCurrentFrame.GetComponent<EnemyAI>();

                if (ai != null)
                {
                    ai.DealtDamage();
                }
                
                _health.TakeDamage(1, Health.DamageSource.Enemy, enemyInCurrentFrame.transform.position);
                return;
            }
            
            if (!hitInLastFrame && !hitInCurrentFrame)
            {
                return;
            }

            if (_health.GetInvuln())
            {
                return;
            }

            if (_gameManager.LevelTransitioning)
            {
                return;
            }

            Die();
        }
    }

    public void Die(bool fullDeathKnown = false, bool electrified = false)
    {
        // Recorded first so the backup check below measures against this death.
        _timeLastDied = Time.time;
        
        CheckIfBackupPosShouldBeUsed();
        
        // When fullDeathKnown is true, short-circuiting skips TakeDamage entirely; otherwise its
        // result decides whether this death is full.
        var fullDeath = fullDeathKnown || _health.TakeDamage(1, Health.DamageSource.Obstacle, Vector3.zero);
        _gameManager.Die(fullDeath);

        if (!fullDeath)
        {
            StartCoroutine(ResetPosition());
        }

        // An electrified corpse takes precedence over a full-death corpse, then the regular one.
        Instantiate(electrified ? _electrifiedCorpse : fullDeath ? _fullDeathCorpse : _regularCorpse, transform.position, Quaternion.identity);
        _gameManager.SFXManager.PlayEffect(SFXType.Death, 0f, false);
        CameraFollow.instance.Shake(2f, 0.5f);
    }
    
    private IEnumerator ResetPosition()
    {
        // WaitForSeconds uses scaled time.
        yield return new WaitForSeconds(1);
        // Resetting the last-frame position keeps the next sweep from spanning the whole path from
        // death point to respawn point.
        _posLastFrame = _posToResetTo;
        transform.position = _posToResetTo;
        _timeRespawned = Time.time;
        _grav.Reset();
        _gameManager.SetDead(false);
    }

    public void UpdateBackupResetPos(Vector2 pos, TransitionDirection transition)
    {
        var backupPos = pos;

        // Vertical transitions shift the backup one unit up or down; Sideways keeps it as given.
        switch (transition)
        {
            case TransitionDirection.Up:
                backupPos += Vector2.up;
                break;
            case TransitionDirection.Down:
                backupPos += Vector2.down;
                break;
            case TransitionDirection.Sideways:
                break;
        }

        _backupPosToResetTo = backupPos;
        _timeBackupPosSet = Time.time;
    }

    public void UpdateResetPos(Vector2 pos)
    {
        _posToResetTo = pos + Vector2.up * 0.125f;
        _timeResetPosSet = Time.time;
        CheckIfBackupPosShouldBeUsed();
    }

    /// <summary>
    /// Uses the backup when the last death came within 1 s of the reset position being set, within
    /// 1.2 s of the backup being set, or within 0.5 s of the last respawn. Example: a reset set at
    /// 10.0 and a death at 10.6 give 0.6 &lt; 1, so the backup wins.
    /// </summary>
    public void CheckIfBackupPosShouldBeUsed() {
        var resetPosDiff = Extensions.Abs(_timeLastDied - _timeResetPosSet);
        var backupPosDiff = Extensions.Abs(_timeLastDied - _timeBackupPosSet);
        var respawnDiff = Extensions.Abs(_timeLastDied - _timeRespawned);
        
        if (resetPosDiff < 1) {
            _posToResetTo = _backupPosToResetTo;
        }
        else if (backupPosDiff < 1.2f) {
            _posToResetTo = _backupPosToResetTo;
        }
        else if (respawnDiff < .5f) {
            _posToResetTo = _backupPosToResetTo;
        }
    }

    public void InformOfTeleport(Vector3 position)
    {
        // Keeps the next sweep from crossing the teleport path.
        _posLastFrame = position;
    }

    public void Electrify()
    {
        // Passing fullDeathKnown skips TakeDamage, and electrified selects the electrified corpse.
        Die(true, true);
    }
}
