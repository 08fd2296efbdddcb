// The plugin API as the scene holds it: config, executors, event controller with its handlers as children,
// the permission windows (UI objects with a RectTransform and CanvasGroup), the discovery broadcast and
// VTubeStudioAPI with its toggle, port field and session listeners. The server binds to 127.0.0.1.
using System.Reflection;
using TMPro;
using UnityEngine;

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

    static partial void StartApi()
    {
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
        Log("started APIExecutors with " + executorFields.Length + " executors");

        APIEventController eventController = Create<APIEventController>();
        foreach (System.Type type in typeof(APIEventController).Assembly.GetTypes())
        {
            if (type.Name.StartsWith("Handler_") && typeof(IAPIEventHandler).IsAssignableFrom(type) && !type.IsAbstract)
            {
                GameObject handler = new GameObject(type.Name);
                handler.transform.SetParent(eventController.transform);
                handler.AddComponent(type);
            }
        }

        APIPermissionWindow permissionWindow = CreateWindow<APIPermissionWindow>();
        PluginPermissionWindow pluginWindow = CreateWindow<PluginPermissionWindow>();
        pluginWindow.pluginPermissionChanged.AddListener(executors.ExecutorInstance_AuthenticationTokenRequest.OnAuthenticationEvent);

        VTubeStudioAPI api = Create<VTubeStudioAPI>();
        permissionWindow.APIController = api;
        api.portInputField.gameObject.AddComponent<TextMeshProUGUI>();
        api.apiToggle.OnOn.AddListener(() => api.ToggleAPI(true));
        api.apiToggle.OnOff.AddListener(() => api.ToggleAPI(false));
        api.apiSessionOpenedClosedEvent.AddListener(eventController.APISessionConnectedDisconnected);
        api.apiSessionOpenedClosedEvent.AddListener(executors.ExecutorInstance_ColorTintRequest.APISessionConnectedDisconnected);
        api.apiSessionOpenedClosedEvent.AddListener(executors.ExecutorInstance_ItemLoadRequest.APISessionConnectedDisconnected);

        Create<APIInfoBroadcast>();
    }
}
