/*
 * Builds a string identifier from a prefix, a random UUID from HashHelper and a static counter,
 * giving "Request_Generic_<uuid>_0" for the first instance. Equality and hashing use that string
 * alone, so two instances match only when their strings are equal.
 */
using System;

public class GenericRequestEventID
{
    // This will assure us that every Generic ID will be unique, especially when using long running Updates
    private static int eventCounter = 0;

    // Constants
    private const string GENERIC_ID_PREFIX = "Request_Generic";

    // Variables
    private readonly string eventID = string.Empty;

    public GenericRequestEventID(string prefixOverride = null)
    {
        string prefix = prefixOverride == null ? GENERIC_ID_PREFIX : prefixOverride;
        // The counter is post-incremented, so each new instance takes the current value and raises
        // it by one.
        eventID = string.Format("{0}_{1}_{2}", prefix, HashHelper.GetRandomUUID(true), eventCounter++);
    }

    public override string ToString()
    {
        return eventID;
    }

    public override bool Equals(object otherIDObject)
    {
        if (otherIDObject == null)
        {
            return false;
        }

        GenericRequestEventID otherGenericRequestEventID = otherIDObject as GenericRequestEventID;
        return (otherGenericRequestEventID != null) && (eventID != null) && (otherGenericRequestEventID.ToString().Equals(eventID));
    }

    public override int GetHashCode()
    {
        return eventID?.GetHashCode() ?? 0;
    }
}
