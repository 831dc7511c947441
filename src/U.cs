using System;
using UnityEngine;

/// <summary>
/// Shared helpers: input through the game's axis and button types, unlocked abilities, the wall
/// clock and time texts.
/// </summary>
public static class U
{
    public static float GetAxis(AxisType axis)
    {
        return Input.GetAxis(axis == AxisType.HORIZONTAL ? "Horizontal" : "Vertical");
    }

    /// <summary>
    /// While a DialogueManager captures input the button reads as up, unless blockWhenCaptured is
    /// false.
    /// </summary>
    public static bool GetButton(ButtonType button, bool blockWhenCaptured = true)
    {
        return !(blockWhenCaptured && InputCaptured()) && Input.GetButton(ButtonName(button));
    }

    public static bool GetButtonDown(ButtonType button)
    {
        return !InputCaptured() && Input.GetButtonDown(ButtonName(button));
    }

    public static bool Can(Ability ability)
    {
        return GameManager.instance.AbilitiesUnlocked(ability);
    }

    public static long TimeInMilliseconds()
    {
        return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
    }

    /// <summary> 3,723,456 ms gives 01:02:03. </summary>
    public static string HumanReadableSpeedrunFormat(int milliseconds)
    {
        TimeSpan time = TimeSpan.FromMilliseconds(milliseconds);
        return $"{(int)time.TotalHours:00}:{time.Minutes:00}:{time.Seconds:00}";
    }

    /// <summary> 3,723,456 ms gives 01:02:03.456. </summary>
    public static string HumanReadableSpeedrunMilliseconds(int milliseconds)
    {
        return $"{HumanReadableSpeedrunFormat(milliseconds)}.{milliseconds % 1000:000}";
    }

    /// <summary> 3,723,456 ms gives 62:03.456. </summary>
    public static string HumanReadableMilliseconds(int milliseconds)
    {
        TimeSpan time = TimeSpan.FromMilliseconds(milliseconds);
        return $"{(int)time.TotalMinutes:00}:{time.Seconds:00}.{time.Milliseconds:000}";
    }

    private static bool InputCaptured()
    {
        return DialogueManager.instance && DialogueManager.instance.CaptureInput;
    }

    private static string ButtonName(ButtonType button)
    {
        string name = button.ToString();
        return name[0] + name.Substring(1).ToLower();
    }
}
