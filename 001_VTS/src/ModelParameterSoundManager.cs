/*
 * Keeps one checker per sound trigger stored in a loaded model's JSON and ticks every checker each
 * frame. LoadParameterSoundTriggers must run first: it caches the model, makes sure the trigger
 * list exists and, only where the platform supports sound, builds the checkers, registers this
 * manager with the shared setup singleton and, for items, plays spawn sounds.
 * AddedByUserOrAtStartup and RemovedByUser keep the checker list in step with trigger edits,
 * matched by trigger ID. PlayUnloadSounds plays delete sounds through the same checkers.
 */
using Live2D.Cubism.Core;
using Live2D.Cubism.Framework;
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ModelParameterSoundManager : MonoBehaviour
{
    [SerializeField]
    public List<ParameterSoundTriggerChecker> soundTriggerCheckers = new List<ParameterSoundTriggerChecker>();
    private VTubeStudioModel vtsModel;
    private List<ParameterSoundTrigger> soundTriggers;

    /// <summary>
    /// Shared by every manager and fetched from the singleton only on the first load.
    /// </summary>
    private static ParameterSoundTriggerSetup soundTriggerSetup;


    public void LoadParameterSoundTriggers(VTubeStudioModel loadedModel, bool modelIsItem)
    {
        // A null model leaves all state untouched, including any earlier model.
        if (loadedModel == null) { return; }
        vtsModel = loadedModel;
        if (soundTriggerSetup == null)
        {
            soundTriggerSetup = SingletonMonoBehaviour<ParameterSoundTriggerSetup>.Instance();
        }

        // Creating the list inside the model JSON means soundTriggers refers to that same list
        // object, so triggers added there later are the ones this manager sees.
        if (vtsModel.ModelJSON.ParameterCustomization.SoundTriggers == null)
        {
            vtsModel.ModelJSON.ParameterCustomization.SoundTriggers = new List<ParameterSoundTrigger>();
        }
        soundTriggers = vtsModel.ModelJSON.ParameterCustomization.SoundTriggers;


        // Without sound support the trigger list is still assigned, but no checkers are built and
        // the manager is not registered with the setup.
        if (!PlatformHelper.SupportsSound)
        {
            return;
        }

        foreach (ParameterSoundTrigger soundTrigger in soundTriggers)
        {
            this.AddedByUserOrAtStartup(soundTrigger);
        }

        soundTriggerSetup.AddTriggerManager(this);

        if (modelIsItem)
        {
            this.playLoadUnloadSounds(LoadUnloadSound.Load);
        }
    }

    void OnDestroy()
    {
        soundTriggerSetup.RemoveTriggerManager(this);
    }

    /// <summary>
    /// Any existing checker with the same ID is dropped first, so re-adding an edited trigger
    /// leaves exactly one checker with fresh state, and the trigger's Checker reference points at
    /// the new one.
    /// </summary>
    public void AddedByUserOrAtStartup(ParameterSoundTrigger soundTrigger)
    {
        ParameterSoundTriggerChecker checker = new ParameterSoundTriggerChecker(vtsModel, soundTrigger);
        this.soundTriggerCheckers.RemoveAll(x => x != null && x.HasTriggerID(soundTrigger.ID));
        soundTrigger.Checker = checker;
        this.soundTriggerCheckers.AddIfNotContainedAndNotNull(checker);
    }
    public void RemovedByUser(ParameterSoundTrigger soundTrigger)
    {
        if (soundTrigger != null)
        {
            this.soundTriggerCheckers.RemoveAll(x => x.HasTriggerID(soundTrigger.ID));
        }
    }

    void Update()
    {
        foreach (ParameterSoundTriggerChecker checker in this.soundTriggerCheckers)
        {
            checker?.Update();
        }
    }

    public void PlayUnloadSounds()
    {
        if (!PlatformHelper.SupportsSound)
        {
            return;
        }

        this.playLoadUnloadSounds(LoadUnloadSound.Unload);
    }

    /// <summary>
    /// A Load call plays only triggers flagged ItemSpawnSound, an Unload call only those flagged
    /// ItemDeleteSound; a trigger with both flags plays once per call, matching the call's type.
    /// </summary>
    private void playLoadUnloadSounds(LoadUnloadSound loadUnloadType)
    {
        foreach (ParameterSoundTriggerChecker checker in this.soundTriggerCheckers)
        {
            if (checker != null)
            {
                ParameterSoundTrigger trigger = checker.GetTrigger();
                if (trigger != null)
                {
                    if (trigger.ItemSpawnSound && loadUnloadType == LoadUnloadSound.Load)
                    {
                        checker.PlayLoadUnloadSound(LoadUnloadSound.Load);
                    }
                    if (trigger.ItemDeleteSound && loadUnloadType == LoadUnloadSound.Unload)
                    {
                        checker.PlayLoadUnloadSound(LoadUnloadSound.Unload);
                    }
                }
            }
        }
    }
}
