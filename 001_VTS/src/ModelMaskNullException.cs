/*
 * Declares a serializable exception that only forwards its constructor arguments to Exception.
 */
using System;


[Serializable]
public class ModelMaskNullException : Exception
{
    public ModelMaskNullException() { }
    public ModelMaskNullException(string message) : base(message) { }
    public ModelMaskNullException(string message, Exception inner) : base(message, inner) { }
    /// <summary>
    /// Serialization constructor used when the exception is deserialized; it pairs with the
    /// Serializable attribute.
    /// </summary>
    protected ModelMaskNullException(
        System.Runtime.Serialization.SerializationInfo info,
        System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
}
