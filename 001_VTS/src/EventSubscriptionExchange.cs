using System;

/**
 *  {} when unsubscribing or <IAPIEventConfig> depending on which Event you want to subscribe to
 */
[Serializable]
public class EventSubscriptionRequest : IAPIMessage
{
    [NonSerialized]
    new public const string NAME = "EventSubscriptionRequest";
    /// <summary>
    /// Raw message text, kept out of serialised output by NonSerialized.
    /// </summary>
    [NonSerialized]
    public string message;

    public string eventName;
    /// <summary>
    /// Defaults to true, so a request without this field subscribes.
    /// </summary>
    public bool subscribe = true;
}


/**
 * The same thing, but you can have a strongly typed config message.
 */
[Serializable]
public class EventSubscriptionRequestGeneric<T> : IAPIMessage where T : IAPIEventConfig
{
    /// <summary>
    /// Shares its NAME with EventSubscriptionRequest, so both types describe the same message, and
    /// this one gives the config a type.
    /// </summary>
    [NonSerialized]
    new public const string NAME = "EventSubscriptionRequest";
    [NonSerialized]
    public string message;

    public string eventName;
    [UnityEngine.SerializeField]
    public T config;
    public bool subscribe = true;
}


[Serializable]
public class EventSubscriptionResponse : IAPIMessage
{
    [NonSerialized]
    new public const string NAME = "EventSubscriptionResponse";

    public int subscribedEventCount;
    public string[] subscribedEvents;
}
