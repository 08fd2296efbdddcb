using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
namespace Lean.Gui
{
	/// <summary>This component will show an attached game object using the specified transitions, if the current tooltip data matches its own.</summary>
	[RequireComponent(typeof(RectTransform))]
	[HelpURL("http://docs.example/Documentation/LeanGUI#LeanTooltip")]
	[AddComponentMenu("Lean/GUI/Lean Tooltip")]
	public class LeanTooltip : MonoBehaviour
	{
		/// <summary>This allows you to simplify the process of performing an action when the current tooltip is shown.
		/// Example: You could make a text component show the current tooltip text data.
		/// 1. Add a <b>LeanTooltip</b> component to this game object.
		/// 2. Add a <b>UnityEventString</b> to the <b>OnShow</b> event.
		/// 3. Drag the text component in the this event.
		/// 4. Set the event to <b>Component -> Text -> text</b>.</summary>
		[System.Serializable] public class UnityEventString : UnityEngine.Events.UnityEvent<string> {}

		/// <summary>The type of boundary checking this tooltip uses.</summary>
		public enum BoundaryType
		{
			/// <summary>No boundary checking.</summary>
			None,
			/// <summary>Checks will be applied to the transform.pivot value.</summary>
			Pivot,
			/// <summary>Checks will be applied to the transform.position value.</summary>
			Position
		}

		/// <summary>The pointer data associated with the current tooltip data.</summary>
		public static PointerEventData CurrentPointer;

		/// <summary>The current tooltip data the mouse is over.</summary>
		public static LeanTooltipData CurrentData;
		
		/// <summary>Is the current tooltip data shown?
		/// This is used to handle states like: <b>Disabled</b>.</summary>
		public static bool CurrentShow;
		
		[SerializeField]
		private BoundaryType boundary;

		[SerializeField]
		private float showDelay;

		[SerializeField]
		private Lean.Transition.LeanPlayer showTransitions;

		[SerializeField]
		private Lean.Transition.LeanPlayer hideTransitions;

		[SerializeField]
		private UnityEventString onShow;
		
		[SerializeField]
		private UnityEvent onHide;

		[System.NonSerialized]
		private LeanTooltipData tooltip;
		
		[System.NonSerialized]
		private RectTransform cachedRectTransform;

		[System.NonSerialized]
		private bool cachedRectTransformSet;
		
		[System.NonSerialized]
		private float currentDelay;
		
		[System.NonSerialized]
		private bool shown;
		
		/// <summary>
		/// Scratch buffer for GetWorldCorners, shared by every instance.
		/// </summary>
		static private Vector3[] corners = new Vector3[4];
		
		public BoundaryType Boundary
		{
			set
			{
				boundary = value;
			}
			
			get
			{
				return boundary;
			}
		}
		
		public float ShowDelay
		{
			set
			{
				showDelay = value;
			}
			
			get
			{
				return showDelay;
			}
		}
		
		public Lean.Transition.LeanPlayer ShowTransitions
		{
			get
			{
				if (showTransitions == null) showTransitions = new Lean.Transition.LeanPlayer();
				
				return showTransitions;
			}
		}
		
		public Lean.Transition.LeanPlayer HideTransitions
		{
			get
			{
				if (hideTransitions == null) hideTransitions = new Lean.Transition.LeanPlayer();
				
				return hideTransitions;
			}
		}

		public UnityEventString OnShow
		{
			get
			{
				if (onShow == null) onShow = new UnityEventString();
				
				return onShow;
			}
		}
		
		public UnityEvent OnHide
		{
			get
			{
				if (onHide == null) onHide = new UnityEvent();
				
				return onHide;
			}
		}
		
		/// <summary>
		/// Runs every frame: follows the shared hover data, counts the delay, tracks the pointer
		/// and keeps the rect inside the screen.
		/// </summary>
		protected virtual void Update()
		{
			if (cachedRectTransformSet == false)
			{
				cachedRectTransform = GetComponent<RectTransform>(); cachedRectTransformSet = true;
			}
			
			// A false CurrentShow counts as no tooltip, so hovering a disabled element hides it.
			var currentData = CurrentShow == true ? CurrentData : null;

			// Any change, including a move to a different element, restarts the delay and hides
			// first. A new element shows only after the full delay.
			if (tooltip != currentData)
			{
				currentDelay = 0; tooltip = currentData; shown = false; Hide();
			}

			if (tooltip != null)
			{
				// Unscaled time, so the delay still passes when Time.timeScale is zero.
				currentDelay += Time.unscaledDeltaTime;
				
				if (currentDelay >= showDelay)
				{
					if (shown == false)
					{
						Show();
					}
					
					// Position is applied every frame after the delay, so the tooltip follows the
					// pointer.
					if (CurrentPointer != null)
					{
						cachedRectTransform.position = CurrentPointer.position;
					}
				}
			}
			
			if (boundary != BoundaryType.None)
			{
				cachedRectTransform.GetWorldCorners(corners);

				// Min and max over all four corners give the extent even when rotated or scaled.
				// The checks below treat world positions as screen pixels.
				var min = Vector2.Min(corners[0], Vector2.Min(corners[1], Vector2.Min(corners[2], corners[3])));
				var max = Vector2.Max(corners[0], Vector2.Max(corners[1], Vector2.Max(corners[2], corners[3])));
				
				if (boundary == BoundaryType.Pivot)
				{
					var newPivot = cachedRectTransform.pivot;
					
					// Left and bottom win when both edges overflow. Pivot 0 puts the rect right of
					// or above its position, and pivot 1 puts it left of or below.
					if (min.x < 0) newPivot.x = 0; else if (max.x > Screen.width ) newPivot.x = 1;
					if (min.y < 0) newPivot.y = 0; else if (max.y > Screen.height) newPivot.y = 1;
					
					cachedRectTransform.pivot = newPivot;
				}
				
				if (boundary == BoundaryType.Position)
				{
					var newPosition = cachedRectTransform.position;
					
					// Shifts by the overflow. A min.x of -30 adds 30, and a max.x of 1950 on a
					// 1920-wide screen subtracts 30.
					if (min.x <     0) newPosition.x -= min.x; else if (max.x > Screen.width ) newPosition.x -= max.x - Screen.width;
					if (min.y <     0) newPosition.y -= min.y; else if (max.y > Screen.height) newPosition.y -= max.y - Screen.height;
					
					cachedRectTransform.position = newPosition;
				}
			}
		}

		private void Show()
		{
			shown = true;
			
			if (showTransitions != null)
			{
				showTransitions.Begin();
			}
			
			if (onShow != null)
			{
				onShow.Invoke(tooltip.Text);
			}
		}
		
		private void Hide()
		{
			if (hideTransitions != null)
			{
				hideTransitions.Begin();
			}
			
			if (onHide != null)
			{
				onHide.Invoke();
			}
		}
	}
}
