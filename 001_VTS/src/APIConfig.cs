/*
 * Holds the public API's fixed name, version and log tag, plus settable port, hostname, protocol
 * and endpoint that start as port 8001 on all interfaces over ws.
 */
using UnityEngine;

public class APIConfig : MonoBehaviour
{
    public const int DEFAULT_API_PORT = 8001;
    public const string APIVersion = "1.0";
    public const string APIName = "VTubeStudioPublicAPI";

    public int Port { get; set; } = DEFAULT_API_PORT;
    public int ActualPort { get; set; } = DEFAULT_API_PORT;
    public string Hostname { get; set; } = "0.0.0.0";
    public string Protocol { get; set; } = "ws";
    public string Endpoint { get; set; } = "/";

    public const string API_TAG = "[VTubeStudioAPI]";
    public const string API_TAG_SPACE = API_TAG + " ";
}
