using System;

namespace Plugin.API
{
    /// <summary>
    /// Marks a method as safe to call from the plugin API endpoint named in the second argument.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class APISafeAttribute : Attribute
    {
        public string Method { get; }

        public string Endpoint { get; }

        public APISafeAttribute(string method, string endpoint)
        {
            Method = method;
            Endpoint = endpoint;
        }
    }
}
