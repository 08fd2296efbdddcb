using System;
using UnityEngine;

/// <summary>
/// A plugin is requesting to move items to new orders/positions/rotations etc.
/// </summary>
[Serializable]
public class ItemMoveRequest : IAPIMessage
{
    /// <summary>
    /// Each entry is handled separately. ItemMoveResponse reports success per itemInstanceID.
    /// </summary>
    [NonSerialized]
    public const string NAME = "ItemMoveRequest";

    /// <summary>
    /// Information about how to modify an item's state/location/appearance
    /// </summary>
    [Serializable]
    public class ItemMoveRequestEntry
    {
        /// <summary>
        /// Required.
        /// The item instance ID to use. Get this from the <see cref="ItemListRequest"/> or <see cref="ItemLoadRequest"/>.
        /// </summary>
        public string itemInstanceID;

        /// <summary>
        /// Position X normalized, left side of screen is -1, right is 1.
        /// </summary>
        public float positionX = -10000f;

        /// <summary>
        /// Position Y normalized, lower part of screen is -1, top is 1.
        /// </summary>
        public float positionY = -10000f;

        /// <summary>
        /// How big the item is relative to how big BitBox.gif is in the model editor.
        /// </summary>
        public float size = -10000f;

        /// <summary>
        /// Rotation in degrees.
        /// </summary>
        public float rotation = -10000f;

        /// <summary>
        /// Each item has an order number. 1 is furthest back while 2 and above are in front of model.
        /// You can't leave this as -1, as it will try to set the order to -1.
        /// If you want to keep the order the same, give the order that the item already has.
        /// </summary>
        public int order = -10000;

        /// <summary>
        /// Time this movement should take, in seconds.
        /// 0.0 = immediate.
        /// </summary>
        public float timeInSeconds;

        /// <summary>
        /// Fade movement
        /// </summary>
        public string fadeMode;

        /// <summary>
        /// If flip is also included
        /// </summary>
        public bool setFlip;

        /// <summary>
        /// Horizontal flip
        /// </summary>
        public bool flip;

        /// <summary>
        /// If the user should be able to stop the movement.
        /// </summary>
        public bool userCanStop;
    }

    /// <summary>
    /// A single request can move several items.
    /// </summary>
    public ItemMoveRequestEntry[] itemsToMove;
}

/// <summary>
/// Server answers with an overview about attempts to move items.
/// </summary>
[Serializable]
public class ItemMoveResponse : IAPIMessage
{
    [NonSerialized]
    public const string NAME = "ItemMoveResponse";

    /// <summary>
    /// Information about individual "move" attempts.
    /// </summary>
    [Serializable]
    public class ItemMoveResponseEntry
    {
        /// <summary>
        /// This echoes the instance ID of the entry. errorID stays -1 when the move succeeded.
        /// </summary>
        public string itemInstanceID;
        public bool success;
        public int errorID = -1;
    }

    public ItemMoveResponseEntry[] movedItems;
}
