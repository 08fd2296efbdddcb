/*
 * Scene component that holds editor-set sample chat messages with weights and fake emotes built
 * from sprites. On Awake it registers each fake emote with EmoteInTwitchMessage on desktop and
 * becomes the static instance; GetRandom returns a weighted random sample message.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class FakeEmoteDatabase : MonoBehaviour
{
    [Serializable]
    public class TwitchSampleMessage
    {
        public float Weight;
        public string Message;
    }
    [Serializable]
    public class FakeTwitchEmote
    {
        public string Identifier;
        public List<Sprite> Sprites;
    }

    public List<TwitchSampleMessage> ExampleMessages;
    public List<FakeTwitchEmote> FakeEmotes;


    private static FakeEmoteDatabase _instance;

    private void Awake()
    {
        // On other platforms no fake emotes are registered, so fake emote lookups find nothing.
        if (PlatformHelper.IsDesktop)
        {
            foreach (var item in FakeEmotes)
            {
                EmoteInTwitchMessage.AddFakeEmote(new CachedImageNormalOrAnimated(item.Identifier, item.Sprites));
            }
        }
        _instance = this;
    }

    public static FakeEmoteDatabase Instance()
    {
        return _instance;
    }

    /// <summary>
    /// Weighted pick: with weights 1 and 3 the total is 4; a roll of 2.5 passes 1, then stops at 4
    /// and returns the second message.
    /// </summary>
    public string GetRandom()
    {
        var totalWeight = ExampleMessages.Aggregate(0f, (acc, x) => acc + x.Weight);
        var rand = RandomHelper.RandomFloatInclusive(0f, totalWeight);

        float runningWeight = 0f;
        // Fallback for a roll equal to the total, which the inclusive range allows and the strict
        // comparison never matches; it requires at least one message.
        string message = ExampleMessages[0].Message;
        foreach (var item in ExampleMessages)
        {
            runningWeight += item.Weight;
            if (rand < runningWeight)
            {
                message = item.Message;
                break;
            } 
        }

        return message;
    }
}
