/*
 * Evaluates dialogue conditions through the static CheckCondition. None always passes, and
 * HasMoney passes when GameManager's Money is at least amount.
 */
using System;
using UnityEngine;

public class DialogueCondition : MonoBehaviour {
    public enum Type
    {
        None,
        HasMoney,
        HasGrapple,
        HasSpin,
        HasDash,
        HasAimedGrapple,
        HasSLowFall,
        HasAirDash,
        KnowsSomething
    }

    public static bool CheckCondition(Type type, int amount) {
        switch (type) {
            case Type.None: return true;
            case Type.HasMoney: return GameManager.instance.Money >= amount;
            // Any other Type, such as HasGrapple or KnowsSomething, throws
            // ArgumentOutOfRangeException.
            default: throw new ArgumentOutOfRangeException(nameof(type), type, null);
        }
    }

    private void Start()
    {
    
    }

    // Update is called once per frame
    private void Update()
    {
    
    }
}
