using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Runs a lambda on a component after a delay in seconds (game time), like Invoke with a method name.
/// </summary>
public static class MonoBehaviourExtensions
{
    public static Coroutine InvokeLambda(this MonoBehaviour behaviour, Action action, float delaySeconds)
    {
        return behaviour.StartCoroutine(invokeAfter(action, delaySeconds));
    }

    private static IEnumerator invokeAfter(Action action, float delaySeconds)
    {
        yield return new WaitForSeconds(delaySeconds);
        action();
    }
}
