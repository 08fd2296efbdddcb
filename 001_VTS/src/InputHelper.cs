/*
 * Static keyboard query helpers built on Unity's legacy Input class, plus a singleton registration
 * in Awake. The combo overloads return true only on the frame when the last key of the combo goes
 * down while the other keys are already held, in any order.
 */
using UnityEngine;
using System.Runtime.CompilerServices;

public class InputHelper : SingletonMonoBehaviour<InputHelper>
{
    private void Awake()
    {
        InitializeSingleton(this);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool KeyPressedThisFrame(KeyCode keyCode)
    {
        return Input.GetKeyDown(keyCode);
    }
    

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool KeyReleasedThisFrame(KeyCode keyCode)
    {
        return Input.GetKeyUp(keyCode);
    }

    /// <summary>
    /// The one-key overload behaves the same as KeyPressedThisFrame.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool KeyComboPressed(KeyCode keyCode1)
    {
        return Input.GetKeyDown(keyCode1);
    }
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool KeyComboPressed(KeyCode keyCode1, KeyCode keyCode2)
    {
        // order doesn't matter technically, this is only the order in which it appears here
        return Input.GetKey(keyCode1) && Input.GetKeyDown(keyCode2) || Input.GetKey(keyCode2) && Input.GetKeyDown(keyCode1);
    }

    /// <summary>
    /// Each case checks that one key went down this frame while the other two are held, so pressing
    /// all three on the same frame counts only if the checks still find two keys held.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool KeyComboPressed(KeyCode keyCode1, KeyCode keyCode2, KeyCode keyCode3)
    {
        // order doesn't matter technically, this is only the order in which it appears here
        return (Input.GetKey(keyCode1) && Input.GetKey(keyCode2) && Input.GetKeyDown(keyCode3)) || (Input.GetKey(keyCode2) && Input.GetKey(keyCode3) && Input.GetKeyDown(keyCode1)) || (Input.GetKey(keyCode1) && Input.GetKey(keyCode3) && Input.GetKeyDown(keyCode2));
    }
}
