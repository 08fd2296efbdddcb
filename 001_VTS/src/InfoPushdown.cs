/*
 * Manages a stack of on-screen notification entries. Push either updates a live entry with the
 * same message ID or clones the disabled template under the holder, after moving every existing
 * entry down one slot and removing those past the slot limit. Entries report back through Remove
 * and RecalculatePositionForAllItems, which stacks all live entries from newest to oldest.
 * GetIconForType maps a type to its configured texture. The shared InfoWindow reference is set in
 * Start, so a Push with onlyShowOnce depends on Start having run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using EditorCools;
using InfoWindowNamespace;
using UnityEngine;

/// <summary>
/// Pairs a pushdown type with the texture shown for it; the Icons list holds these and is edited in
/// the inspector.
/// </summary>
[System.Serializable]
public class InfoPushdownTypeIcon
{
	public InfoPushdownType PushdownIconType;
	public Texture2D PushdownIconTexture;
}

public class InfoPushdown : SingletonMonoBehaviour<InfoPushdown>
{
	/// <summary>
	/// Vertical gap in pixels that RecalculatePositionForAllItems adds below each entry's height
	/// when stacking.
	/// </summary>
	private const int CELL_DIST = 30; //distance between cells

	/// <summary>
	/// Entries in creation order, oldest first. Push appends new ones, and Remove drops each one
	/// when it deletes itself.
	/// </summary>
	private List<InfoPushdownEntry> pushdownEntries = new List<InfoPushdownEntry>();

	/// <summary>
	/// Set in Start and read only by Push when onlyShowOnce is set.
	/// </summary>
	private static InfoWindow infoWindow;
	private bool doTests = false;

	private List<System.Tuple<float, InfoPushdownType, string>>
		testData = new List<System.Tuple<float, InfoPushdownType, string>>();

	[SerializeField]
	string EDITOR_TEST_pushdownText;

#pragma warning disable 0414
	[Button]
	void EDITOR_TEST_ShowPushdown()
	{
		if (Application.isPlaying && Application.isEditor)
		{
			// Turns a null inspector string into an empty one before pushing.
			EDITOR_TEST_pushdownText = EDITOR_TEST_pushdownText == null ? "" : EDITOR_TEST_pushdownText;
			Push(InfoPushdownType.CatHeart, EDITOR_TEST_pushdownText);
		}
	}

	[Button]
	void EDITOR_TEST_ShowPushdownRandom()
	{
		if (Application.isPlaying && Application.isEditor)
		{
			// Pushes text between 10 and 900 characters long, to try the layout on long messages.
			string randomText = StringHelper.GetRandomString(RandomHelper.RandomIntInclusive(10, 900));
			Push(InfoPushdownType.CatHeart, randomText); ;
		}
	}
#pragma warning restore 0414

	public GameObject PushdownTemplate;
	public GameObject InfoPushdownHolder;
	public List<InfoPushdownTypeIcon> Icons;

	// Use this for initialization
	private void Awake()
	{
		InitializeSingleton(this); //setup singelton instance

		// The template must be inactive so that clones made in Push start disabled until
		// InfoPushdownEntry.Initialize activates them.
		PushdownTemplate.SetActive(false); //prefab gameobject must be disabled! //set false now, only enable at runtime
		bool isDesktop = PlatformHelper.IsDesktop;

		doTests = false;
		// When doTests is true, each pass adds the timed test entries with a timestamp in their
		// text and starts one delayed Push coroutine for each entry in testData.
		for (int i = 0; i < 2; i++)
		{
			if (doTests)
			{
				string testText = " " + TimeHelper.UnixTimestamp().ToString() + " ";
				testData.Add(dataForTest(3.4f, InfoPushdownType.Cat, "Pog" + testText));
				testData.Add(dataForTest(4f, InfoPushdownType.CatWoozy, "Pog" + testText));
				testData.Add(dataForTest(4.4f, InfoPushdownType.CatCancel, "Pog" + testText));
				testData.Add(dataForTest(5f, InfoPushdownType.CatDum, "Pog" + testText));
				testData.Add(dataForTest(6f, InfoPushdownType.CatMedal, "Pog" + testText));
				testData.Add(dataForTest(6f, InfoPushdownType.CatMedal, "Pog" + testText));
				testData.Add(dataForTest(6f, InfoPushdownType.CatHeart, "Pog" + testText));
				testData.Add(dataForTest(7f, InfoPushdownType.CatQuestion, "Pog" + testText));
				testData.Add(dataForTest(7.5f, InfoPushdownType.CatQuestion, "Pog" + testText));
				testData.Add(dataForTest(7.9f, InfoPushdownType.CatSus, "Pog" + testText));
				testData.Add(dataForTest(7.9f, InfoPushdownType.CatStab, "Pog" + testText));
				testData.Add(dataForTest(8f, InfoPushdownType.CatStab, "Pog" + testText));
				testData.Add(dataForTest(8.4f, InfoPushdownType.CatWao, "Pog" + testText));
				testData.Add(dataForTest(10.5f, InfoPushdownType.CatUnknown, "Pog" + testText));
				testData.Add(dataForTest(10.7f, InfoPushdownType.CatWoozy, "Pog" + testText));


				foreach (Tuple<float, InfoPushdownType, string> data in testData)
				{
					float time = data.Item1;
					InfoPushdownType pushdownType = data.Item2;
					string text = data.Item3;
					StartCoroutine(Pushdown_Test_FixedData(time, pushdownType, text));
				}
			}
		}




	}

	// Use this for initialization
	private void Start()
	{
		infoWindow = InfoWindow.Instance();
	}

	private Tuple<float, InfoPushdownType, string> dataForTest(float delayTime, InfoPushdownType type, string text)
	{
		// The delay is clamped to 0..60 and then moved 8 seconds later, so 3.4 becomes 11.4 and 70
		// becomes 68.
		delayTime = MathExtensions.ClampBetween(delayTime, 0, 60);
		delayTime += 8;

		return new Tuple<float, InfoPushdownType, string>(delayTime, type, text);
	}

	private IEnumerator Pushdown_Test_FixedData(float delayTime, InfoPushdownType type, string text)
	{
		yield return new WaitForSeconds(delayTime);
		Instance().Push(type, text);
	}

	public void Push(InfoPushdownType pushdownType, string text, int extraLength = 0, float timeOverride = -1, bool onlyShowOnce = false, string messageID = null, bool updateWobble = true)
	{
		if (onlyShowOnce)
		{
			// Blank texts and texts of six characters or fewer always show. Longer ones return
			// early when InfoWindow reports them as being in its do-not-show list.
			if (text != null && !StringHelper.IsNullOrEmptyOrWhitespace(text) && text.Length > 6)
			{
				if (infoWindow.CheckIfMessageIsInDoNotShowListAndAdd_External(text))
				{
					return;
				}
			}
		}

		//check for messageID
		bool hasMessageID = StringHelper.IsNonEmptyString(messageID);
		// Without a caller ID a random UUID is used, so the new entry cannot match an existing one
		// and the lookup below is skipped.
		messageID = hasMessageID ? messageID : HashHelper.GetRandomUUID();
		if (hasMessageID) //check if messageID already exists
		{
			// Entries that have started fading out are skipped, so a repeated ID during fade-out
			// creates a fresh entry instead of reviving the fading one.
			for (int i = 0; i < pushdownEntries.Count; i++)
			{
				InfoPushdownEntry entry = pushdownEntries[i];
				if (entry != null && !entry.HasDeletionStarted() && entry.HasThisID(messageID))
				{ //entry already exists, just update it
					entry.UpdateEntry(pushdownType, text, updateWobble);
					return;
				}
			}
			//doesnt exist, continue
		}

		//Add here entries that are above the maximum on screen limit
		
		List<InfoPushdownEntry> itemsOffScreen= new List<InfoPushdownEntry>();
		// Every existing entry moves down one slot. Once its count passes
		// MAX_ONSCREEN_PUSHDOWN_ITEMS (52), it is collected for removal, so an entry is removed on
		// the 53rd push after its own.
		for (int i = 0; i < pushdownEntries.Count; i++)
		{
			//see if item is faded out =>remove
			if (!pushdownEntries[i].PushDown())
			{
				itemsOffScreen.Add(pushdownEntries[i]);
			}
		}
		// RemoveOffScreen calls Remove, which edits pushdownEntries. Removing inside the loop
		// above would shift indexes while it runs.
		itemsOffScreen.ForEach((offScreenEntry) => { offScreenEntry.RemoveOffScreen(); }); //remove outside of loop, Remove() accesses list

		// The clone is added to the list before Initialize, so it is already listed when its
		// height coroutine later calls RecalculatePositionForAllItems.
		GameObject g = GameObject.Instantiate(PushdownTemplate, InfoPushdownHolder.transform);
		InfoPushdownEntry comp = g.GetComponent<InfoPushdownEntry>();
		pushdownEntries.Add(comp);

		comp.Initialize(pushdownType, text, extraLength, timeOverride, messageID);
	}

	public bool HasCurrentlyShownMessageWithID(string messageID)
	{
		// Null or empty IDs never match, and entries already fading out do not count as shown.
		if (messageID != null && StringHelper.IsNonEmptyString(messageID))
		{
			for (int i = 0; i < pushdownEntries.Count; i++)
			{
				InfoPushdownEntry entry = pushdownEntries[i];
				if (entry != null && !entry.HasDeletionStarted() && entry.HasThisID(messageID))
				{
					return true;
				}
			}
		}
		return false;
	}

	public static Texture2D GetIconForType(InfoPushdownType type)
	{
		InfoPushdown inst = Instance();
		if (inst != null)
		{
			List<InfoPushdownTypeIcon> icons = inst.Icons;

			foreach (InfoPushdownTypeIcon iconObj in icons)
			{
				if (type.Equals(iconObj.PushdownIconType))
				{
					return iconObj.PushdownIconTexture;
				}
			}
			return icons[0].PushdownIconTexture; //default icon
		}
		return null;
	}

	public void Remove(InfoPushdownEntry infoPushdownEntry)
	{
		if (infoPushdownEntry != null)
		{
			// Called from each entry's deleteEntry; entries that are not in the list are ignored.
			if (pushdownEntries.Contains(infoPushdownEntry))
			{
				pushdownEntries.Remove(infoPushdownEntry);
			}
		}
	}

	/// <summary>
	/// Walks from the newest entry (end of list) to the oldest. The newest gets offset 0, and each
	/// older live entry is placed its height plus CELL_DIST further down. Example: with newest
	/// heights 120 then 180, the offsets are 0, -150, then -360 for a third entry. Entries fading
	/// out keep their last target and take no space, so the entries below them move up.
	/// </summary>
	public void RecalculatePositionForAllItems()
	{
		int currentPosHead = 0;
		for (int i = pushdownEntries.Count - 1; i >= 0; i--)
		{
			InfoPushdownEntry entry = pushdownEntries[i];
			if (entry == null)
			{
				continue;
			}
			bool startedEntriesDeletion = entry.HasDeletionStarted();
			if (!startedEntriesDeletion)
			{
				entry.SetPushdownAmount(currentPosHead);
			}
			currentPosHead += startedEntriesDeletion ? 0 : ((entry.GetEntryHeight() + CELL_DIST) * -1);
		}
	}
}
