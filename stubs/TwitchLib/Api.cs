// Stand-in for TwitchLib.Api and TwitchLib.Unity's Api (outside library): the Helix "get users" call the project makes,
// a real HTTP GET (Client-Id and bearer token headers) against BaseUrl, which runs and tests point at 127.0.0.1.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
namespace TwitchLib.Api.Helix.Models.Users.GetUsers
{
    public partial class User
    {
        [JsonProperty("id")] public string Id { get; set; }
        [JsonProperty("login")] public string Login { get; set; }
        [JsonProperty("display_name")] public string DisplayName { get; set; }
        [JsonProperty("broadcaster_type")] public string BroadcasterType { get; set; }
        [JsonProperty("profile_image_url")] public string ProfileImageUrl { get; set; }
    }

    public partial class GetUsersResponse
    {
        [JsonProperty("data")] public User[] Users { get; set; }
    }
}

namespace TwitchLib.Api
{
    using TwitchLib.Api.Helix.Models.Users.GetUsers;

    public partial class ApiSettings
    {
        /// The Helix address; the environment variable TWITCH_HELIX_URL overrides the default.
        public static string BaseUrl = Environment.GetEnvironmentVariable("TWITCH_HELIX_URL") ?? "https://api.twitch.tv/helix";
        public string ClientId { get; set; }
        public string AccessToken { get; set; }
    }

    public partial class HelixUsers
    {
        private readonly ApiSettings settings;
        private static readonly HttpClient http = new HttpClient();

        public HelixUsers(ApiSettings settings)
        {
            this.settings = settings;
        }

        public async Task<GetUsersResponse> GetUsersAsync(List<string> ids = null, List<string> logins = null)
        {
            IEnumerable<string> query = (ids ?? new List<string>()).Select(id => "id=" + Uri.EscapeDataString(id))
                .Concat((logins ?? new List<string>()).Select(login => "login=" + Uri.EscapeDataString(login)));
            using HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, ApiSettings.BaseUrl + "/users?" + string.Join("&", query));
            request.Headers.Add("Client-Id", settings.ClientId ?? "");
            request.Headers.Add("Authorization", "Bearer " + settings.AccessToken);
            using HttpResponseMessage response = await http.SendAsync(request);
            response.EnsureSuccessStatusCode();
            return JsonConvert.DeserializeObject<GetUsersResponse>(await response.Content.ReadAsStringAsync());
        }
    }

    public partial class HelixApi
    {
        public HelixUsers Users { get; }

        public HelixApi(ApiSettings settings)
        {
            Users = new HelixUsers(settings);
        }
    }
}

namespace TwitchLib.Unity
{
    public partial class Api
    {
        public TwitchLib.Api.ApiSettings Settings { get; } = new TwitchLib.Api.ApiSettings();
        public TwitchLib.Api.HelixApi Helix { get; }

        public Api()
        {
            Helix = new TwitchLib.Api.HelixApi(Settings);
        }

        /// Waits in a coroutine for the task, then hands its result to the action (a failed call gives nothing).
        public IEnumerator InvokeAsync<T>(Task<T> task, Action<T> action)
        {
            while (!task.IsCompleted)
            {
                yield return null;
            }
            if (task.Status == TaskStatus.RanToCompletion)
            {
                action(task.Result);
            }
        }
    }
}
