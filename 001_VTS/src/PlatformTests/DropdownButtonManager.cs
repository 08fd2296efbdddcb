/*
 * Keeps a static list of dropdown buttons, filled as each button registers itself, and passes each
 * finished selection-window event to all of them. Each button compares the event ID with its own,
 * so only the button that opened the window reacts.
 */
using System.Collections.Generic;
using UnityEngine;
namespace PlatformTests
{
    public class DropdownButtonManager : MonoBehaviour
    {
        private static List<DropdownButton> allButtons = new List<DropdownButton>();
        /// <summary>
        /// Turns true on the first successful registration and never resets; until then every event
        /// is dropped.
        /// </summary>
        private static bool ready = false;
        
        [SerializeField]
        private string lastReceivedEventID = string.Empty;
        public const string EVENT_ID_BASE = "GenericDropdownSelection_";

		private static DropdownButtonManager instance;
		
		[SerializeField]
		private int totalButtonCount;

		private void Awake()
		{
			instance = this;
		}

		public static void Register(DropdownButton dropdownButton)
        {
            if (dropdownButton != null)
            {
                allButtons.Add(dropdownButton);
                ready = true;

				// totalButtonCount is only an inspector counter, so registrations made while no
				// instance exists are not counted.
				if(instance != null) 
				{
					instance.totalButtonCount++; 
				}
			}
        }

        public static void OnItemSelectionEventOver(string eventID, bool success, int selectedID, string selectedString)
        {
            // Failed or cancelled selections stop here, so buttons reached through this path only
            // ever see success as true.
            if (ready && success && eventID.Contains(EVENT_ID_BASE))
            {
                if (allButtons != null && allButtons.Count > 0)
                {
                    allButtons.ForEach((button) => { button.OnItemSelectionEventOver(eventID, success, selectedID, selectedString); });

                    if (instance != null)
                    {
                        // Records only events that were actually forwarded to the buttons.
                        instance.lastReceivedEventID = eventID; 
                    }
                }
            }
        }
    }
}
