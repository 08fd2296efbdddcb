/*
 * Shape of the JSON messages the Discord Reactive page emits, read through Newtonsoft.Json: a type
 * string plus a state carrying connection and premium flags, the logged-in user and the member
 * list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class DiscordReactiveMessage
{
	[Serializable]
	public class DiscordReactiveUpdate
	{
		[Serializable]
		public class DiscordReactiveUpdateLoggedInUser
		{
			public string id;
			public string name;
			public string avatar;
		}
		[Serializable]
		public class DiscordReactiveUpdateMembers
		{
			public string id;
			public string name;
			public string url;
			public string avatar;
		}
		public bool isConnected;
		public bool isPremium;
		public bool isInVoice;
		public DiscordReactiveUpdateLoggedInUser user;
		public List<DiscordReactiveUpdateMembers> members;
	}

	public string type = "";
	public DiscordReactiveUpdate state;
}
