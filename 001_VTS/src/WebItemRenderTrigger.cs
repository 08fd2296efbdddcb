using UnityEngine.Rendering;
using Live2D.Cubism.Core;
using UnityEngine;

/// <summary>
/// The source of truth for the Web item render timing.
/// </summary>
public class WebItemRenderTrigger : MonoBehaviour
{
	/// <summary>
	/// The target amount of time between web item renders.
	/// </summary>
	private static float TARGET_TIME = 1.0f / 30.0f;

	/// <summary>
	/// Time factor for web item rendering.
	/// </summary>
	public static float TIME_FACTOR = 2;

	//CACHE
	private WebItemController webItemManager;
	//ENDOF CACHE

	private float timer = 0;
	/// <summary>
	/// Set in Update and consumed in OnPostRender, so at most one web item render happens per
	/// rendered frame.
	/// </summary>
	private bool updateItemsNow = false;

	private void Awake()
	{
		//Disable behaviour if platform doesn't support web items.
		if(PlatformHelper.SupportsWebItems == false)
		{
			this.enabled = false;
			// Disabling first also stops Update for the rest of this frame, because Destroy only
			// takes effect at the end of the frame.
			Destroy(this);
			return;
		}
	}

	private void Start()
	{
		//Cache controller if platform supports web items.
		if(PlatformHelper.SupportsWebItems && webItemManager == null)
		{
			webItemManager = SingletonMonoBehaviour<WebItemController>.Instance();
		}
	}

	/// <summary>
	/// Delta timer for Web item rendering.
	/// </summary>
	private void Update()
	{
		if(PlatformHelper.SupportsWebItems == false)
		{
			return;
		}

		timer += Time.deltaTime;

		// The 3 ms margin lets a frame that arrives just under 1/30 s still trigger. At 60 fps
		// each frame is about 16.7 ms, so every second frame fires and no third frame is needed.
		if(timer >= TARGET_TIME - 0.003f/* minus a small margin */)
		{
			// Resetting to zero drops the overshoot rather than carrying it over, so the average
			// interval can drift above the target.
			timer = 0;
			updateItemsNow = true;
		}
	}

	/// <summary>
	/// REF: https://docs.unity3d.com/ScriptReference/MonoBehaviour.OnPostRender.html
	/// 
	/// OnPostRender is called after a camera has finished rendering the scene.
	/// </summary>
	private void OnPostRender()
	{
		if(updateItemsNow == false)
		{
			return;
		}

		updateItemsNow = false;
		
		// Null when Start ran without web item support, or when no controller was found.
		webItemManager?.OnRenderWebItem();
	}
}
