// The plugin API as the scene holds it: config, executors (the model and item ones with the Live2D camera), event controller
// with its handlers as children, the permission windows (UI objects with a RectTransform and CanvasGroup) with
// their buttons, the colour controller, hull checker and outline painter the ArtMesh/tint executors and outline
// event read, the discovery broadcast and VTubeStudioAPI with its toggle, port field and session listeners.
// The server binds to 127.0.0.1.
// The API's references to objects that later parts create are blanks of the scene fill until those parts create them;
// the hotkey and item events are joined once everything exists (first frame).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Lean.Gui;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using Object = UnityEngine.Object;

public static partial class Program
{
    static T CreateWindow<T>() where T : Component
    {
        GameObject window = new GameObject(typeof(T).Name);
        window.AddComponent<RectTransform>();
        window.AddComponent<CanvasGroup>();
        Log("started " + typeof(T).Name);
        return window.AddComponent<T>();
    }

    static void Listen<TArg>(UnityEvent<TArg> unityEvent, object target, params string[] methodNames)
    {
        foreach (string name in methodNames)
        {
            MethodInfo method = target.GetType().GetMethod(name, new[] { typeof(TArg) });
            if (method != null)
            {
                unityEvent.AddListener((UnityAction<TArg>)Delegate.CreateDelegate(typeof(UnityAction<TArg>), target, method));
            }
        }
    }

    static partial void StartApi()
    {
        if (Object.FindFirstObjectByType<CustomParamsChangedBroadcast>() == null)
        {
            Create<CustomParamsChangedBroadcast>();
        }
        if (Object.FindFirstObjectByType<CustomDataItemWhitelistManager>() == null)
        {
            Create<CustomDataItemWhitelistManager>();
        }
        if (Object.FindFirstObjectByType<CurveHelper>() == null)
        {
            Create<CurveHelper>();
        }

        APIConfig config = Create<APIConfig>();
        config.Hostname = "127.0.0.1";

        GameObject executorObject = new GameObject(nameof(APIExecutors));
        APIExecutors executors = executorObject.AddComponent<APIExecutors>();
        FieldInfo[] executorFields = typeof(APIExecutors).GetFields();
        foreach (FieldInfo field in executorFields)
        {
            field.SetValue(executors, executorObject.AddComponent(field.FieldType));
        }
        executors.ExecutorInstance_AuthenticationTokenRequest.defaultPluginIconImage = new Texture2D(128, 128);
        VTubeStudioModelLoader loader = Object.FindFirstObjectByType<VTubeStudioModelLoader>();
        executors.ExecutorInstance_MoveModelRequest.cam = loader?.Live2DCamera;
        executors.ExecutorInstance_CurrentModelRequest.cam = loader?.Live2DCamera;
        executors.ExecutorInstance_ItemLoadRequest.Live2DModelCamera = loader?.Live2DCamera;
        executors.ExecutorInstance_ItemMoveRequest.Live2DModelCamera = loader?.Live2DCamera;
        executors.ExecutorInstance_ItemPinRequest.Live2DModelCamera = loader?.Live2DCamera;
        AtFirstFrame("ApiSceneJoin", () =>
        {
            HotkeyManager hotkeys = Object.FindFirstObjectByType<HotkeyManager>();
            hotkeys?.hotkeyExecutionResultEvent.AddListener(executors.ExecutorInstance_HotkeyTriggerRequest.HotkeyExecutionFinished);
            ItemController items = Object.FindFirstObjectByType<ItemController>();
            items?.ItemChanged.AddListener(executors.ExecutorInstance_ItemLoadRequest.ItemChangeEvent);
            items?.ItemChanged.AddListener(Handler_ItemEvent.Instance().ItemChangeEvent);
            // A change in the model tab or the hotkeys tab is reported to plugins (ModelConfigChangedEvent).
            Object.FindFirstObjectByType<ConfigTab_VTSModel>()?.currentModelConfigUpdatedEvent.AddListener(Handler_ModelConfigChangedEvent.Instance().ModelConfigUpdatedGeneral);
            Object.FindFirstObjectByType<ConfigTab_Hotkeys>()?.currentModelConfigUpdatedEvent.AddListener(Handler_ModelConfigChangedEvent.Instance().ModelConfigUpdatedHotkeys);
        });
        Log("started APIExecutors with " + executorFields.Length + " executors");

        APIEventController eventController = Create<APIEventController>();
        foreach (Type type in typeof(APIEventController).Assembly.GetTypes())
        {
            if (type.Name.StartsWith("Handler_") && typeof(IAPIEventHandler).IsAssignableFrom(type) && !type.IsAbstract)
            {
                GameObject handler = new GameObject(type.Name);
                handler.transform.SetParent(eventController.transform);
                handler.AddComponent(type);
            }
        }

        APIPermissionWindow permissionWindow = CreateWindow<APIPermissionWindow>();
        foreach ((string name, UnityAction pressed) in new (string, UnityAction)[] { ("Button OK", permissionWindow.ClickedButtonOK), ("Button Cancel", permissionWindow.ClickedButtonCancel), ("Button OK Generic", permissionWindow.ClickedButtonOK_Generic) })
        {
            LeanButton button = new GameObject(name).AddComponent<LeanButton>();
            button.transform.SetParent(permissionWindow.transform);
            button.OnClick.AddListener(pressed);
        }
        PluginPermissionWindow pluginWindow = CreateWindow<PluginPermissionWindow>();
        pluginWindow.allowButton.OnClick.AddListener(pluginWindow.AllowPressed);
        pluginWindow.denyButton.OnClick.AddListener(pluginWindow.DenyPressed);
        pluginWindow.pluginPermissionChanged.AddListener(executors.ExecutorInstance_AuthenticationTokenRequest.OnAuthenticationEvent);

        VTubeStudioAPI api = Create<VTubeStudioAPI>();
        permissionWindow.APIController = api;
        api.portInputField.gameObject.AddComponent<TextMeshProUGUI>();
        JoinToggle(api.apiToggle, api.ToggleAPI);
        api.apiSessionOpenedClosedEvent.AddListener(eventController.APISessionConnectedDisconnected);
        api.apiSessionOpenedClosedEvent.AddListener(executors.ExecutorInstance_ColorTintRequest.APISessionConnectedDisconnected);
        api.apiSessionOpenedClosedEvent.AddListener(executors.ExecutorInstance_ItemLoadRequest.APISessionConnectedDisconnected);

        Create<APIInfoBroadcast>();

        Live2DModelColorController colorController = Create<Live2DModelColorController>();
        ModelMeshHullChecker hullChecker = Create<ModelMeshHullChecker>();
        hullChecker.modelRenderCamera = loader?.Live2DCamera;
        loader?.modelUnloaded.AddListener(_ => hullChecker.ModelUnloaded());
        ModelOutlinePainter outlinePainter = Create<ModelOutlinePainter>();

        var apiObjects = new HashSet<GameObject> { config.gameObject, executorObject, eventController.gameObject, permissionWindow.gameObject, pluginWindow.gameObject, api.gameObject,
            colorController.gameObject, hullChecker.gameObject, outlinePainter.gameObject };
        apiObjects.Add(Object.FindFirstObjectByType<APIInfoBroadcast>().gameObject);
        foreach (Transform handler in eventController.transform)
        {
            apiObjects.Add(handler.gameObject);
        }
        List<MonoBehaviour> apiComponents = apiObjects.SelectMany(o => o.GetComponents<MonoBehaviour>()).ToList();
        foreach (MonoBehaviour component in apiComponents)
        {
            if (loader != null)
            {
                Listen(loader.modelLoaded, component, "ModelLoaded", "Trigger_Loaded");
                Listen(loader.modelLoadStarted, component, "ModelLoadStarted");
                Listen(loader.modelUnloaded, component, "ModelUnloaded", "Trigger_Unloaded");
            }
        }
    }
}
