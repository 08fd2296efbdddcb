/*
 * Registers itself as the singleton on Awake and caches the CollabState singleton on Start;
 * CollabControlWindow places the participant rows under it.
 */
using Lean.Gui;
using Mirror;
using Mirror.Authenticators;
using UnityEngine;

public class CollabControlClientArea : SingletonMonoBehaviour<CollabControlClientArea>
{
    private CollabState collabState;


    private void Awake()
    {
        InitializeSingleton(this);
    }

    private void Start()
    {
        collabState = SingletonMonoBehaviour<CollabState>.Instance();
    }
}
