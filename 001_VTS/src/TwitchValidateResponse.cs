/*
 * Maps a JSON token-info body onto properties via Newtonsoft.Json, with Login and Scopes matched
 * by Newtonsoft's default case-insensitive name lookup.
 */
using Newtonsoft.Json;

public class TwitchValidateResponse
{
    [JsonProperty("client_id")] public string ClientID { get; set; }
    public string Login { get; set; }
    public string[] Scopes { get; set; }
    [JsonProperty("user_id")] public string UserID { get; set; }
    [JsonProperty("expires_in")] public long ValidForSeconds { get; set; }
}
