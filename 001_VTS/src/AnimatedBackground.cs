/*
 * A Background whose Load and Unload do nothing, so showing or hiding it only runs the base fade.
 */
using UnityEngine;
using UnityEngine.UI;


public class AnimatedBackground : Background
{
    protected override void Load() { }

    protected override void Unload() { }

    public override void Awake()
    {
        base.Awake();
    }

    public override void Update()
    {
        base.Update();
    }
}
