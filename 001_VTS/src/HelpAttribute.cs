using System;

using UnityEngine;


/// <summary>
/// Used to mark a public field to display help box in inspector.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class HelpAttribute : PropertyAttribute {

    /// <summary>
    /// Read by the inspector drawer; readonly so the box text is fixed at declaration.
    /// </summary>
    public readonly string text;
    public readonly MessageType type;

    /// <summary>
    ///     Show a help box on the inspector.
    /// </summary>
    /// <param name="text">Text of help box.</param>
    /// <param name="type">Type of help box.</param>
    public HelpAttribute(string text, MessageType type = MessageType.Info) {
        this.text = text;
        this.type = type;
    }
}
