using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Mirror.Authenticators
{
    /// <summary>
    /// Lets a participant into a collab session: the client sends its password hash, the netcode version
    /// and its nickname; the host answers with a code and, when accepted, the session and folder keys,
    /// the data FPS, the session's age, the invited users and the items this user already shared in the
    /// session. Only invited, not kicked Steam users with the right password and version get in; a refused
    /// connection is dropped shortly after the answer.
    /// </summary>
    public class VTSNetAuthenticator : NetworkAuthenticator
    {
        public const string NETCODE_VERSION = VNet.VNET_NETCODE_VERSION;

        public const byte CODE_OK = 0;
        public const byte CODE_WRONG_PASSWORD = 1;
        public const byte CODE_WRONG_VERSION = 2;
        public const byte CODE_NOT_ON_GUEST_LIST = 3;

        private const float REJECT_DISCONNECT_DELAY_SECONDS = 1f;

        public struct AuthRequestMessage : NetworkMessage
        {
            public byte[] AuthKey;
            public byte[] Version;
            public string Nickname;
        }

        public struct AuthResponseMessage : NetworkMessage
        {
            public byte Code;
            public byte[] SessionKey;
            public byte[] FolderKey;
            public int DataFPS;
            public uint SessionUptime;
            public List<SteamIDUserName> InvitedUsers;
            public List<string> YourSharedItems;
        }

        public struct SteamIDUserName
        {
            public ulong SteamID;
            public string UserName;
            public int Order;
        }

        public CollabNotification CollabNotif;

        private string nickname;
        private HashedPassword password;
        private List<CollabParticipant> participants = new List<CollabParticipant>();
        private readonly HashSet<ulong> kickedUsers = new HashSet<ulong>();
        private readonly Dictionary<NetworkConnection, string> nicknames = new Dictionary<NetworkConnection, string>();

        public void SetCredentials(string nickname, HashedPassword password, List<CollabParticipant> participants)
        {
            this.nickname = nickname;
            this.password = password;
            this.participants = participants ?? new List<CollabParticipant>();
            kickedUsers.Clear();
        }

        public void UserWasKicked(ulong steamID)
        {
            kickedUsers.Add(steamID);
        }

        public string GetNickname(NetworkConnection conn)
        {
            return conn != null && nicknames.TryGetValue(conn, out string name) ? name : null;
        }

        public override void OnStartServer()
        {
            NetworkServer.RegisterHandler<AuthRequestMessage>(OnAuthRequestMessage, false);
        }

        public override void OnStopServer()
        {
            NetworkServer.UnregisterHandler<AuthRequestMessage>();
            nicknames.Clear();
        }

        public override void OnStartClient()
        {
            NetworkClient.RegisterHandler<AuthResponseMessage>(OnAuthResponseMessage, false);
        }

        public override void OnStopClient()
        {
            NetworkClient.UnregisterHandler<AuthResponseMessage>();
        }

        public override void OnServerAuthenticate(NetworkConnection conn)
        {
            // Waits for the client's AuthRequestMessage.
        }

        public override void OnClientAuthenticate()
        {
            NetworkClient.Send(new AuthRequestMessage
            {
                AuthKey = password?.GetHashedPassword(),
                Version = Encoding.UTF8.GetBytes(NETCODE_VERSION),
                Nickname = nickname
            });
        }

        private void OnAuthRequestMessage(NetworkConnection conn, AuthRequestMessage msg)
        {
            bool isLocalHost = SteamHelper.ParticipantIsLocalhost(conn);
            ulong steamID = isLocalHost ? (ulong)SteamManager.GetSteamUserID() : VNetHelper.GetSteamIDForConnectionOnServer(conn);
            byte code = CheckRequest(msg, steamID, isLocalHost);

            CollabState collabState = CollabState.Instance();
            AuthResponseMessage response = new AuthResponseMessage { Code = code, InvitedUsers = new List<SteamIDUserName>(), YourSharedItems = new List<string>() };
            if (code == CODE_OK)
            {
                response.SessionKey = collabState.GetSessionID();
                response.FolderKey = collabState.GetFolderID();
                response.DataFPS = MessageHandler_FPS.GetFPS();
                response.SessionUptime = (uint)collabState.GetSessionOpenSeconds();
                response.InvitedUsers = GetInvitedUsers();
                response.YourSharedItems = MessageHandler_ItemUpdate.GetItemsSharedWithinThisSessionBy(steamID);
            }
            Debug.Log($"{VNetID.LOG_ID} Authentication of Steam ID {steamID}{(isLocalHost ? " (you)" : "")}: code {code}.");
            conn.Send(response);

            if (code == CODE_OK)
            {
                nicknames[conn] = msg.Nickname;
                if (!isLocalHost && msg.Nickname != null)
                {
                    SteamNameDatabase.RegisterKnownNickname(steamID, msg.Nickname);
                }
                ServerAccept(conn);
            }
            else
            {
                conn.isAuthenticated = false;
                StartCoroutine(RejectAfterDelay(conn));
            }
        }

        /// <summary>
        /// The host itself always gets in. Others need the netcode version, an invitation that was not
        /// withdrawn, and the client password (checked against the host's salted hash).
        /// </summary>
        public byte CheckRequest(AuthRequestMessage msg, ulong steamID, bool isLocalHost)
        {
            if (isLocalHost)
            {
                return CODE_OK;
            }
            if (msg.Version == null || Encoding.UTF8.GetString(msg.Version) != NETCODE_VERSION)
            {
                return CODE_WRONG_VERSION;
            }
            if (steamID == 0 || kickedUsers.Contains(steamID) || !IsInvited(steamID))
            {
                return CODE_NOT_ON_GUEST_LIST;
            }
            if (password == null || msg.AuthKey == null || !password.CheckPasswordValid(msg.AuthKey, false))
            {
                return CODE_WRONG_PASSWORD;
            }
            return CODE_OK;
        }

        private bool IsInvited(ulong steamID)
        {
            foreach (CollabParticipant participant in participants)
            {
                if (participant != null && participant.HasUser() && participant.GetSteamID() == steamID)
                {
                    return true;
                }
            }
            return false;
        }

        private List<SteamIDUserName> GetInvitedUsers()
        {
            List<SteamIDUserName> users = new List<SteamIDUserName>();
            foreach (CollabParticipant participant in participants)
            {
                if (participant != null && participant.HasUser())
                {
                    users.Add(new SteamIDUserName { SteamID = participant.GetSteamID(), UserName = participant.GetName(), Order = participant.GetEntryID() });
                }
            }
            return users;
        }

        private System.Collections.IEnumerator RejectAfterDelay(NetworkConnection conn)
        {
            yield return new WaitForSeconds(REJECT_DISCONNECT_DELAY_SECONDS);
            ServerReject(conn);
        }

        private void OnAuthResponseMessage(AuthResponseMessage msg)
        {
            if (msg.Code == CODE_OK)
            {
                CollabState collabState = CollabState.Instance();
                if (!NetworkServer.active)
                {
                    collabState.SetSessionID(msg.SessionKey, msg.FolderKey);
                    collabState.SetSessionSecondsActive((int)msg.SessionUptime);
                    MessageHandler_FPS.Instance().SetFPSFromHost(msg.DataFPS);
                }
                CollabControlWindow.Instance()?.SetUsers(msg.InvitedUsers);
                VNetLocalItemState.Instance().SetPreviouslySharedItems(msg.SessionKey, msg.YourSharedItems);
                ClientAccept();
                return;
            }

            CollabNotificationType failure = msg.Code == CODE_WRONG_PASSWORD ? CollabNotificationType.FailedToConnectWrongPassword
                : msg.Code == CODE_WRONG_VERSION ? CollabNotificationType.FailedToConnectWrongVersion
                : msg.Code == CODE_NOT_ON_GUEST_LIST ? CollabNotificationType.FailedToConnectNotOnGuestList
                : CollabNotificationType.FailedToConnect;
            Debug.LogError($"{VNetID.LOG_ID} Collab host refused the connection: {failure}.");
            CollabNotif?.TriggerNotification(failure, null);
            ClientReject();
        }
    }
}
