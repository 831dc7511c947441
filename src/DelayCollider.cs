/*
 * After _delay seconds of scaled time, adds a trigger CircleCollider2D of radius _radius, so the
 * object only starts detecting overlaps then.
 */
using System.Collections;
using UnityEngine;

public class DelayCollider : MonoBehaviour
{
    [SerializeField] private float _delay;
    [SerializeField] private float _radius;
    
    private void Start()
    {
        StartCoroutine(TurnOnCollider());
    }

    private IEnumerator TurnOnCollider()
    {
        yield return new WaitForSeconds(_delay);

        var col = gameObject.AddComponent<CircleCollider2D>();
        col.radius = _radius;
        col.isTrigger = true;
    }
}
