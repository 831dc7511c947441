/*
 * Slows global time for a short real-time pause when the player or an enemy is hit. Each kind has
 * its own coroutine and flag. A new request stops the running pause of the same kind before
 * starting another. WaitForSecondsRealtime is used so the slowed time scale doesn't stretch the
 * pause itself.
 */
using System.Collections;
using UnityEngine;

public class HitstopManager : MonoBehaviour
{
    [SerializeField] private float _playerHitstopScale;
    [SerializeField] private float _playerHitstopDuration;

    [SerializeField] private float _enemyHitstopScale;
    [SerializeField] private float _enemyHitstopDuration;

    private bool _playerHitstopped;
    private bool _enemyHitStopped;

    private IEnumerator _playerHitstop;
    private IEnumerator _enemyHitstop;

    void Start()
    {
        
    }

    void Update()
    {
        
    }

    public void PlayerHitstop()
    {
        if (_playerHitstopped)
        {
            // The flag stays true across the restart, because the new coroutine sets it again at
            // once.
            StopCoroutine(_playerHitstop);
        }

        _playerHitstop = HitStop(_playerHitstopScale, _playerHitstopDuration, true);
        StartCoroutine(_playerHitstop);
    }

    public void EnemyHitstop()
    {
        if (_enemyHitStopped)
        {
            StopCoroutine(_enemyHitstop);
        }

        _enemyHitstop = HitStop(_enemyHitstopScale, _enemyHitstopDuration, false);
        StartCoroutine(_enemyHitstop);
    }

    private IEnumerator HitStop(float slowTo, float duration, bool player)
    {
        if (player)
        {
            _playerHitstopped = true;
        }
        else
        {
            _enemyHitStopped = true;
        }
        
        Time.timeScale = slowTo;

        yield return new WaitForSecondsRealtime(duration);

        // When an enemy pause ends during a player pause, time stays at the player scale;
        // otherwise it returns to the value stored under the "timescale" key in PlayerPrefs.
        Time.timeScale = (!player && _playerHitstopped) ? _playerHitstopScale : PlayerPrefs.GetFloat("timescale");

        if (player)
        {
            _playerHitstopped = false;
        }
        else
        {
            _enemyHitStopped = false;
        }    
    }
}
