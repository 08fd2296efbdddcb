using UnityEngine;
using UnityEngine.Playables;

/**
	Represents a widget main script.

	Add this script as the only component to a gameObject with a UI-Prefab loaded, then save as prefab.
 */
abstract public class IVTSWidgetMainScript : MonoBehaviour
{
    /**
		Called when the widget is loaded. Only called once at this instance
	 */
    abstract public void WidgetLoadStarted(VTSWidgetStartOptions startOptions);

    /**
		Called when the widget should unload. After this call a delay of 1.1 seconds should be waited before destroying this gameObject (will get UI fadeout animation).
	 */
    abstract public void WidgetUnloadStarted();

    /**
		Called just before deleting the widget
	 */
    abstract public void WidgetFadedOutWillDeleteWidgetNow();
}
