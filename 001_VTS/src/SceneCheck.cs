using System.Collections.Generic;
using System.Linq;
using Lean.Gui;
using Live2D.Cubism.Core;
using Lean.Transition.Method;
using Newtonsoft.Json;
using System;
using System.IO;
using TouchScript.InputSources;
using UnityEngine.SceneManagement;
using UnityEngine;


public class SceneCheck : MonoBehaviour
{
    public LeanSwitch mainConfigSwitch;

    public TextAsset translationStringIDs;

    public bool allowBuildingWithPlatformOverride;
    public bool allowBuildingWithMobilePointerEmulation;
    public bool apkOnAndroid;
    public bool allowUploading;

    [SerializeField] public BuildType Type;

    // -------------------------------- //

    private static int numberOfIssues;
    private static string scanID;
    
    void Awake()
    {
        DeleteAnnoyingMetaFile();
    }

    private void DeleteAnnoyingMetaFile()
    {
        if (!Application.isEditor) return;
        
        var metaPath = "./Library/PackageCache/com.unity.barracuda@1.3.0-preview/Tools.meta";
        if(File.Exists(metaPath)) {
            File.Delete(metaPath);
        }
    }

    public int DoSceneScan()
    {
        string seperator = "   ----------------------   ";
        DeleteAnnoyingMetaFile();
        initializeScan();

        Debug.Log($"{seperator}Requested scene scan. Scan ID: {scanID}");

        checkHotkeyDebug();
        checkPlatformOverride();
        checkObjectReferenceCheck();
        checkAPILogCheck();
        checkPointerEmulationActive();
        checkAskForRatingOnDesktop();
        checkLive2DModelsInScene();
        checkLeanTransitionsBroken();
        checkLeanTransitionAtEndOfScene();
        checkTODOsInTranslation();
        checkLanguageDebugActive();
        checkAllHotkeyActionDescriptions();
        checkWorkshopUploadsSetToPublic();
        checkRunInBackgroundOn();
#if UNITY_ANDROID
        VTubeStudioAndroidSettings.DoAndroidSettingsCheck();
#endif

        Debug.Log($"{seperator}Scene scan done.");
        printIssueWarning();

        return numberOfIssues;
    }

    private void initializeScan()
    {
        scanID = Guid.NewGuid().ToString();
        numberOfIssues = 0;
        
        if (allowBuildingWithPlatformOverride)
        {
            Debug.LogWarning("You currently allow platform override.");
        }

        if (allowBuildingWithMobilePointerEmulation)
        {
            Debug.LogWarning("You currently allow mobile pointer emulation.");
        }
    }

    private void printIssueWarning()
    {
        if (numberOfIssues == 0)
        {
            Debug.Log("No issues found!");
        }
        else
        {
            Debug.LogError($"Found {numberOfIssues} issue{StringHelper.Plural(numberOfIssues)} in scene!");
        }
    }

    //-----------------------------------------------------------

    private void checkHotkeyDebug()
    {
        HotkeyManager hotkeyManager = FindFirstObjectByType<HotkeyManager>();
        if (hotkeyManager == null || hotkeyManager.debugKeys)
        {
            numberOfIssues++;
            Debug.LogWarning("Invalid hotkey manager settings for build!");
        }
    }

    private void checkLanguageDebugActive()
    {
        if (FindFirstObjectByType<L>() == null || L.debugLogGetStringRequests)
        {
            numberOfIssues++;
            Debug.LogWarning("Localization debugging active! Do not create builds with this active!");
        }
    }

    private void checkAllHotkeyActionDescriptions()
    {
        if (!HotkeyActionDescription.CheckComplete())
        {
            numberOfIssues++;
            Debug.LogWarning("Missing hotkey action descriptions!");
        }
    }

    private void checkWorkshopUploadsSetToPublic()
    {
#if !STEAM
        return;
#else
        FileStorageID[] uploadedItems = FindObjectsByType<FileStorageID>(FindObjectsInactive.Include, FindObjectsSortMode.None);
        if (uploadedItems != null && uploadedItems.Length > 0)
        {
            foreach (FileStorageID uploadChange in uploadedItems)
            {
                if (uploadChange != null && !uploadChange.visibility.Equals(Steamworks.Ugc.Visibility.Public))
                {
                    numberOfIssues++;
                    Debug.LogWarning(
                        $"Workshop item with ID={uploadChange.id} and Name=\"{uploadChange.filename}\" is not set to public.");
                }
            }
        }
#endif
    }

    private void checkRunInBackgroundOn()
    {
        if (!Application.runInBackground)
        {
            numberOfIssues++;
            Debug.LogWarning("You have turned off the \"run in background\" feature.");
        }
    }

    private void checkPointerEmulationActive()
    {
        if (!allowBuildingWithMobilePointerEmulation &&
            FindFirstObjectByType<TouchScript.TouchManager>().GetComponent<StandardInput>().EmulateSecondMousePointer)
        {
            numberOfIssues++;
            Debug.LogWarning("Pointer emulation is active!");
        }
    }

    private void checkPlatformOverride()
    {
        if (!allowBuildingWithPlatformOverride && PlatformHelper.EmulatePlatform != null)
        {
            numberOfIssues++;
            Debug.LogWarning("Platform override is active!");
        }
    }

    private void checkObjectReferenceCheck()
    {
        ObjectReferenceChecker objectReferenceChecker = FindFirstObjectByType<ObjectReferenceChecker>();
        if (objectReferenceChecker == null || objectReferenceChecker.DoObjectReferenceScanInEditor == true)
        {
            numberOfIssues++;
            Debug.LogWarning("Cannot build with object reference checker active!");
        }
    }

    private void checkAPILogCheck()
    {
        if (VTubeStudioAPI.doAPILog_DEBUG == true)
        {
            numberOfIssues++;
            Debug.LogWarning("Cannot build with API raw data logging active!");
        }
    }

    private void checkAskForRatingOnDesktop()
    {
        AppRatingManager appRatingManager = FindFirstObjectByType<AppRatingManager>();
        if (appRatingManager == null || appRatingManager.askForRatingOnDesktop == true)
        {
            numberOfIssues++;
            Debug.LogWarning("Cannot build while \"Ask for ratings on desktop\" is active.");
        }
    }

    private static void checkLive2DModelsInScene()
    {
        CubismModel[] cubismModels = FindObjectsByType<CubismModel>(FindObjectsInactive.Include, FindObjectsSortMode.InstanceID);
        if (cubismModels == null || cubismModels.Length <= 0)
        {
            return;
        }

        string defaultModelName = "pudding";
        string secondaryModelName = "net_akari";

        foreach (CubismModel model in cubismModels)
        {
            if (model != null && !model.name.Equals(defaultModelName))
            {
                if (model.name.Equals(secondaryModelName))
                {
                    if (model.gameObject.activeSelf)
                    {
                        numberOfIssues++;
                        Debug.LogWarning(
                            $"Live2D model {model.name} should not be active in builds because it will be activated once it is needed.");
                    }
                }
                else
                {
                    numberOfIssues++;
                    Debug.LogWarning($"Live2D model found in scene: {model.name}");
                }
            }
        }
    }

    private static void checkLeanTransitionAtEndOfScene()
    {
        List<GameObject> rootGameObjects = new List<GameObject>();
        SceneManager.GetActiveScene().GetRootGameObjects(rootGameObjects);

        foreach (GameObject gameObject in rootGameObjects)
        {
            if (gameObject.name.ToLowerInvariant().Contains("lean"))
            {
                numberOfIssues++;
                Debug.LogWarning(
                    $"LeanTransition found at end of scene. Please check if this is intended: \"{gameObject.name}\"");
            }
        }
    }

    private static void checkLeanTransitionsBroken() {
        var sortMode = FindObjectsSortMode.InstanceID;

        FindObjectsByType<LeanCanvasGroupAlpha>(sortMode).ToList().ForEach((t) =>       checkTarget(t.Data.Target, t));
        FindObjectsByType<LeanCanvasGroupBlocksRaycasts>(sortMode).ToList().ForEach((t) => checkTarget(t.Data.Target, t));
        FindObjectsByType<LeanCanvasGroupInteractable>(sortMode).ToList().ForEach((t) =>   checkTarget(t.Data.Target, t));
        FindObjectsByType<LeanGraphicColor>(sortMode).ToList().ForEach((t) =>              checkTarget(t.Data.Target, t));
        FindObjectsByType<LeanImageFillAmount>(sortMode).ToList().ForEach((t) =>           checkTarget(t.Data.Target, t));
        FindObjectsByType<LeanRectTransformAnchoredPosition>(sortMode).ToList().ForEach((t) => checkTarget(t.Data.Target, t));
        FindObjectsByType<LeanRectTransformAnchoredPositionX>(sortMode).ToList().ForEach((t) => checkTarget(t.Data.Target, t));
        FindObjectsByType<LeanRectTransformAnchoredPositionY>(sortMode).ToList().ForEach((t) => checkTarget(t.Data.Target, t));
        FindObjectsByType<LeanRectTransformAnchorMax>(sortMode).ToList().ForEach((t) =>       checkTarget(t.Data.Target, t));
        FindObjectsByType<LeanRectTransformAnchorMin>(sortMode).ToList().ForEach((t) =>       checkTarget(t.Data.Target, t));
        FindObjectsByType<LeanRectTransformPivot>(sortMode).ToList().ForEach((t) =>           checkTarget(t.Data.Target, t));
        FindObjectsByType<LeanRectTransformPivotX>(sortMode).ToList().ForEach((t) =>          checkTarget(t.Data.Target, t));
        FindObjectsByType<LeanRectTransformPivotY>(sortMode).ToList().ForEach((t) =>          checkTarget(t.Data.Target, t));
        FindObjectsByType<LeanRectTransformSetAsLastSibling>(sortMode).ToList().ForEach((t) => checkTarget(t.Data.Target, t));
        FindObjectsByType<LeanRectTransformSizeDelta>(sortMode).ToList().ForEach((t) =>       checkTarget(t.Data.Target, t));
        FindObjectsByType<LeanTransformLocalScaleXY>(sortMode).ToList().ForEach((t) =>        checkTarget(t.Data.Target, t));
        FindObjectsByType<LeanAudioSourceVolume>(sortMode).ToList().ForEach((t) =>            checkTarget(t.Data.Target, t));
        FindObjectsByType<LeanGameObjectSetActive>(sortMode).ToList().ForEach((t) =>          checkTarget(t.Data.Target, t));
        FindObjectsByType<LeanSpriteRendererColor>(sortMode).ToList().ForEach((t) =>          checkTarget(t.Data.Target, t));
        FindObjectsByType<LeanTransformEulerAngles>(sortMode).ToList().ForEach((t) =>         checkTarget(t.Data.Target, t));
        FindObjectsByType<LeanTransformLocalEulerAngles>(sortMode).ToList().ForEach((t) =>    checkTarget(t.Data.Target, t));
        FindObjectsByType<LeanTransformLocalPosition>(sortMode).ToList().ForEach((t) =>       checkTarget(t.Data.Target, t));
        FindObjectsByType<LeanTransformLocalPositionX>(sortMode).ToList().ForEach((t) =>      checkTarget(t.Data.Target, t));
        FindObjectsByType<LeanTransformLocalPositionY>(sortMode).ToList().ForEach((t) =>      checkTarget(t.Data.Target, t));
        FindObjectsByType<LeanTransformLocalPositionZ>(sortMode).ToList().ForEach((t) =>      checkTarget(t.Data.Target, t));
        FindObjectsByType<LeanTransformLocalRotation>(sortMode).ToList().ForEach((t) =>       checkTarget(t.Data.Target, t));
        FindObjectsByType<LeanTransformLocalScale>(sortMode).ToList().ForEach((t) =>          checkTarget(t.Data.Target, t));
        FindObjectsByType<LeanTransformPosition>(sortMode).ToList().ForEach((t) =>            checkTarget(t.Data.Target, t));
        FindObjectsByType<LeanTransformRotate>(sortMode).ToList().ForEach((t) =>              checkTarget(t.Data.Target, t));
        FindObjectsByType<LeanTransformRotation>(sortMode).ToList().ForEach((t) =>            checkTarget(t.Data.Target, t));
        FindObjectsByType<LeanTransformTranslate>(sortMode).ToList().ForEach((t) =>           checkTarget(t.Data.Target, t));
    }

    private static void checkTarget(UnityEngine.Object target, MonoBehaviour targetObject)
    {
        if (target == null)
        {
            string hierachyThisFar = bold(targetObject.name);

            Transform parent = targetObject.transform.parent;

            int iterations = 0;
            while (parent != null && iterations < 1024)
            {
                hierachyThisFar = hierachyThisFar + "  <==  " + bold(parent.name);
                parent = parent.parent;

                iterations++;
                if (iterations == 1024)
                {
                    Debug.LogError("Maximum scene tree depth reached. Aborting.");
                }
            }

            Debug.LogWarning("Found broken transition: " + hierachyThisFar);
            numberOfIssues++;
        }
    }

    private static string bold(string stringToReturnBold)
    {
        return $"<b>{ stringToReturnBold }</b>";
    }

    private void checkTODOsInTranslation()
    {
        List<string> files = (from f in Directory.GetFiles(IOHelper.GetLanguageFolderPath(), "*.*", SearchOption.AllDirectories) select Path.GetFileName(f)).ToList();
        if (!files.Contains("VTS Community Localization - English.csv"))
        {
            Debug.LogWarning("English language file not found.");
            numberOfIssues++;
        }
        if (!files.Contains("VTS Community Localization - Japanese.csv"))
        {
            Debug.LogWarning("Japanese language file not found.");
            numberOfIssues++;
        }
        if (!files.Contains("adding_your_own_language.txt"))
        {
            Debug.LogWarning("Translation help file not found.");
            numberOfIssues++;
        }

        List<string> DEBUG_foundSettingsIDs = new List<string>();
        AllStringsJSON allValidIDs = JsonConvert.DeserializeObject<AllStringsJSON>(translationStringIDs.text);
        foreach (string text in allValidIDs.strings)
        {
            DEBUG_foundSettingsIDs.Add(text);
        }

        foreach (string testedLanguage in IOHelper.FindAllTranslationFiles(false))
        {
        }
    }
    
    public static string CheckPreprocessorFlags()
    {
        if (!Application.isEditor)
        {
            return string.Empty;
        }

        return string.Empty;
    }
    
    private static bool fileContainsPreprocessorFlagActive(string fullFilePath, string flagName)
    {
        if (fullFilePath == null || fullFilePath.IsNullOrEmptyOrWhitespace()
            || flagName == null || flagName.IsNullOrEmptyOrWhitespace())
        {
            return false;
        }

        string SceneCheckFileName = typeof(SceneCheck).ToString() + ".cs";
        if (fullFilePath.TrimAndLower().EndsWith(SceneCheckFileName.TrimAndLower(), StringComparison.InvariantCultureIgnoreCase))
        {   
            // We do not check the file we are currently in because that would cause a false positive
            return false;
        }

        if (!IOHelper.CheckIfFileExists(fullFilePath))
        {
            Debug.LogWarning("Preprocessor flag check file not found: " + fullFilePath);
            return true;
        }

        string fileContent;
        try
        {
            fileContent = IOHelper.ReadTextFile(fullFilePath);
        }
        catch
        {
            fileContent = null;
        }

        if (fileContent == null || fileContent.IsNullOrEmptyOrWhitespace())
        {
            Debug.LogWarning("Preprocessor flag check file could not be read or is empty: " + fullFilePath);
            return true;
        }

        if (fileContent.ContainsCaseInsensitive(flagName))
        {
            if (fileContent.ContainsCaseInsensitive("//#define " + flagName)
                || fileContent.ContainsCaseInsensitive("// #define " + flagName)
                || fileContent.ContainsCaseInsensitive("//  #define " + flagName))
            {
                // The preprocessor flag is commented out
                return false;
            }
            return true;
        }
        return false;
    }
    
    [Serializable]
    public enum BuildType
    {
        PrivateBeta,
        PublicBeta,
        Release
    }
}
