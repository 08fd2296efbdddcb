// Stand-in for small engine types (UnityEngine): LayerMask, UnityEngine.Assertions.Assert,
// UnityEngine.Diagnostics.Utils and the UnityEngine.PlayerLoop namespace.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    public partial struct LayerMask
    {
        public int m_Mask;

        public int value
        {
            get => m_Mask;
            set => m_Mask = value;
        }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;

        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

        // The project's own layers (its settings) are given the next free user layer when first named.
        static readonly List<string> names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "" };

        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName))
            {
                return -1;
            }
            lock (names)
            {
                int index = names.IndexOf(layerName);
                if (index < 0 && names.Count < 32)
                {
                    names.Add(layerName);
                    index = names.Count - 1;
                }
                return index;
            }
        }
    }
}

namespace UnityEngine.Assertions
{
    public partial class AssertionException : Exception
    {
        public AssertionException(string message, string userMessage) : base(message + (userMessage == null ? "" : " " + userMessage))
        {
        }
    }

    public static partial class Assert
    {
        public static bool raiseExceptions = true;

        static void Fail(string message, string userMessage)
        {
            if (raiseExceptions)
            {
                throw new AssertionException(message, userMessage);
            }
            Debug.LogAssertion(message + " " + userMessage);
        }

        public static void IsTrue(bool condition, string message = null)
        {
            if (!condition)
            {
                Fail("Value was False", message);
            }
        }

        public static void IsFalse(bool condition, string message = null)
        {
            if (condition)
            {
                Fail("Value was True", message);
            }
        }

        public static void IsNotNull(object value, string message = null)
        {
            if (value is Object o ? o == null : value == null)
            {
                Fail("Value was Null", message);
            }
        }

        public static void AreEqual<T>(T expected, T actual, string message = null)
        {
            if (!Equals(expected, actual))
            {
                Fail("Values are not equal. Expected: " + expected + " Actual: " + actual, message);
            }
        }

    }
}

namespace UnityEngine.Diagnostics
{
    public enum ForcedCrashCategory
    {
        AccessViolation,
        FatalError,
        Abort,
        PureVirtualFunction,
        MonoAbort
    }

    public static partial class Utils
    {
        // A stand-in cannot crash the player; it throws instead.
        public static void ForceCrash(ForcedCrashCategory crashCategory)
        {
            throw new InvalidOperationException("Forced crash: " + crashCategory);
        }
    }
}

namespace UnityEngine.PlayerLoop
{
    public partial struct Initialization
    {
    }
}
