/*
 * Publishes this object as the shared tooltip target through LeanTooltip's static fields. Pointer
 * enter claims them, pointer exit clears them only while this object still holds them, and each
 * frame a linked selectable's enabled and interactable state decides CurrentShow.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
namespace Lean.Gui
{
	/// <summary>This component registers the attached game object to the <b>LeanTooltip.CurrentData</b> if the cursor is over its attached graphic.</summary>
	[HelpURL("http://docs.example/Documentation/LeanGUI#LeanTooltipData")]
	[AddComponentMenu("Lean/GUI/Lean Tooltip Data")]
	public class LeanTooltipData : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
	{
		[SerializeField]
		private Selectable selectable;

		[Multiline]
		[SerializeField]
		private string text;

		public Selectable Selectable
		{
			set
			{
				selectable = value;
			}
			
			get
			{
				return selectable;
			}
		}
		
		public string Text
		{
			set
			{
				text = value;
			}
			
			get
			{
				return text;
			}
		}
		
		protected virtual void Update()
		{
			// With no selectable assigned, CurrentShow keeps the true value set on pointer enter,
			// so the tooltip shows whatever the control's state.
			if (LeanTooltip.CurrentData == this && selectable != null)
			{
				LeanTooltip.CurrentShow = selectable.enabled == true && selectable.interactable == true;
			}
		}
		
		public void OnPointerEnter(PointerEventData eventData)
		{
			LeanTooltip.CurrentPointer = eventData;
			LeanTooltip.CurrentData    = this;
			LeanTooltip.CurrentShow    = true;
		}
		
		public void OnPointerExit(PointerEventData eventData)
		{
			// Without this check, an exit from an object that has already lost the claim would
			// wipe data another object set on its own enter.
			if (LeanTooltip.CurrentData == this)
			{
				LeanTooltip.CurrentPointer = null;
				LeanTooltip.CurrentData    = null;
				LeanTooltip.CurrentShow    = false;
			}
		}
	}
}
