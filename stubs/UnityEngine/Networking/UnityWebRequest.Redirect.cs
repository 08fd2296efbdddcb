// Stand-in for the engine's UnityWebRequest (UnityEngine.Networking), address redirect part (stand-in only):
// the environment variable VTS_URL_REDIRECTS ("https://host.example=http://127.0.0.1:8080;…") sends requests
// for an internet address written in the code to a local server instead. The Twitch token check (set by the start)
// and the Twitch EventSub socket read the same table.
using System;

namespace UnityEngine.Networking
{
    public partial class UnityWebRequest
    {
        internal static string Redirected(string address)
        {
            string redirects = Environment.GetEnvironmentVariable("VTS_URL_REDIRECTS");
            if (string.IsNullOrEmpty(redirects) || address == null)
            {
                return address;
            }
            foreach (string pair in redirects.Split(';', StringSplitOptions.RemoveEmptyEntries))
            {
                int split = pair.IndexOf('=');
                if (split > 0 && address.StartsWith(pair.Substring(0, split), StringComparison.OrdinalIgnoreCase))
                {
                    return pair.Substring(split + 1) + address.Substring(split);
                }
            }
            return address;
        }
    }
}
