/*
 * Hosts a networked game on start and advertises it as a public lobby. Unity Services are
 * initialized, then the user signs in anonymously. StartHostWithRelay creates a Relay allocation
 * and starts the NetworkManager as host. CreateLobby publishes the relay join code under
 * "JoinCode" and starts a heartbeat. RefreshLobbies fills a dropdown with open lobbies, and
 * JoinLobby swaps the own lobby for the selected one and restarts networking as a relay client.
 * The `lobby` field is shared: the heartbeat runs while it is set, and totalPlayers from the last
 * refresh gates both host and client start.
 */
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using TMPro;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using Unity.Networking.Transport.Relay;
using Unity.Services.Authentication;
using Unity.Services.Core;
using Unity.Services.Lobbies;
using Unity.Services.Lobbies.Models;
using Unity.Services.Relay;
using Unity.Services.Relay.Models;
using UnityEngine;
using UnityEngine.SceneManagement;
using WebSocketSharp;

public class LobbyHelper : MonoBehaviour
{
    /// <summary>
    /// Read at each host or client start: true selects "wss" over WebSockets, false selects "dtls".
    /// </summary>
    public bool alwaysWebSocket = true;
    string LobbyName = "";
    /// <summary>
    /// Seconds SetLobbyName waits; only the last name set within that window is sent.
    /// </summary>
    static float ChangeNameDelay = 1;
    /// <summary>
    /// Compared with totalPlayers, the player sum over the lobbies from the last refresh.
    /// </summary>
    static int MaxTotalPlayers = 40;
    /// <summary>
    /// Parallel to LobbyDropDownIDs: index i in both lists is the same lobby and dropdown option i.
    /// </summary>
    List<string> LobbyDropDownNames = new List<string>();
    List<string> LobbyDropDownIDs = new List<string>();
    Lobby lobby;

    public TMP_InputField NameText;
    /// <summary>
    /// Written only by RefreshLobbies, so it stays 0 until the first refresh.
    /// </summary>
    int totalPlayers;
    public TMP_Dropdown LobbyDropDown;
    string relayCode;

    async void Start()
    {
        await UnityServices.InitializeAsync();
        await AuthenticationService.Instance.SignInAnonymouslyAsync();
        CreateLobby();
    }
    void OnDestroy() {
        DeleteCurrentLobby();
    }

    // Updates the outgoing lobbyname. Does not update the name instantly
    public async void SetLobbyName(string lobbyName)
    {
        if (lobby == null) {
            return;
        }
        lobbyName = GetCleanName(lobbyName);
        LobbyName = lobbyName;

        // Example: setting "ab" then "abc" within a second; the first call wakes to find LobbyName
        // "abc" and sends nothing.
        await Task.Delay((int)(ChangeNameDelay * 1000));

        // Only changes if the lobbyName fits the one that was trying to be set in the first place
        if (LobbyName == lobbyName)
        {
            UpdateLobbyOptions options = new UpdateLobbyOptions
            {
                Name = lobbyName
            };
            Debug.Log("Update lobby name");

            await LobbyService.Instance.UpdateLobbyAsync(lobby.Id, options);
        }
    }

    async void DeleteCurrentLobby()
    { 
        if (lobby == null) {
            return;
        }

        try 
        { 
            // Make a copy to avoid race and set lobby to null ASAP
            string lobby_id = lobby.Id;   
            // Clearing the field also ends HeartbeatLobbyCoroutine at its next check, since it
            // loops only while lobby is set.
            lobby = null;         

            // Send the async callback to delete the old lobby
            await LobbyService.Instance.DeleteLobbyAsync(lobby_id);
        }
        catch(LobbyServiceException e)
        {
            Debug.Log(e);
        }
    }

    // Create a lobby named after the local relay join code
    async void CreateLobby()
    {
        // Create relay code instead
        relayCode = await StartHostWithRelay();
        // If hosting failed, relayCode is null and there is no game to advertise.
        if (relayCode == null) {
            Debug.Log("Create Failed");
            return;
        }

        // Drops any earlier lobby before the new one is created; the default name embeds the join
        // code.
        DeleteCurrentLobby();
       
        LobbyName = "Player_" + relayCode;
        NameText.text = LobbyName;
        // Same 8 as StartHostWithRelay's default relay connection count.
        int maxPlayers = 8;
        CreateLobbyOptions options = new CreateLobbyOptions
        {
            IsPrivate = false,
            Data = new Dictionary<string, DataObject>()
            {
                {
                    "JoinCode", new DataObject(
                        visibility: DataObject.VisibilityOptions.Public,
                        value: relayCode,
                        index: DataObject.IndexOptions.S1)
                }
            }
        };
        lobby = await LobbyService.Instance.CreateLobbyAsync(LobbyName, maxPlayers, options);
        // WaitForSecondsRealtime keeps the 15-second interval independent of Time.timeScale.
        StartCoroutine(HeartbeatLobbyCoroutine(15));

        Debug.Log("Create "+ relayCode);
    }

    IEnumerator HeartbeatLobbyCoroutine(float waitTimeSeconds) {
        WaitForSecondsRealtime delay = new WaitForSecondsRealtime(waitTimeSeconds);
        while (lobby != null) {
            // The ping is fired and not awaited; the coroutine only waits between sends.
            LobbyService.Instance.SendHeartbeatPingAsync(lobby.Id);
            yield return delay;
        }
    }

    // Attempt to join the selected lobby
    public async void JoinLobby()
    {
        try
        { 
            // Once the join is accepted, the host's own lobby is deleted and replaced by the joined
            // one.
            Lobby joinedLobby = await LobbyService.Instance.JoinLobbyByIdAsync(GetSelectedLobbyID());
            // Joining first means a join that throws leaves the own lobby and host untouched.
            DeleteCurrentLobby();
            lobby = joinedLobby;

            // TryGetValue sets join_code to null when the key is absent.
            lobby.Data.TryGetValue("JoinCode", out DataObject join_code);
            relayCode = join_code?.Value;
            // A null or empty code returns false before the NetworkManager is shut down, so the
            // host keeps running in that case.
            bool success = await StartClientWithRelay(relayCode);
            Debug.Log("Join " + relayCode + " " + (success ? "Success" : "Failed"));
        }
        catch (LobbyServiceException e)
        {
            Debug.Log(e);
        }
    }

    // Get selected lobby from the dropdown menu
    string GetSelectedLobbyID()
    {
        // Gives an empty ID when the selection has no entry, for example before any refresh.
        if (LobbyDropDown.value >= LobbyDropDownIDs.Count || LobbyDropDownIDs.Count == 0)
        {
            return "";
        }
        return LobbyDropDownIDs[LobbyDropDown.value];
    }

    // Refresh the lobbies that are outgoing
    public async void RefreshLobbies()
    {
        try
        {
            QueryLobbiesOptions options = new QueryLobbiesOptions();
            // At most 50 lobbies are listed, so totalPlayers counts only those.
            options.Count = 50;

            // Filter for open lobbies only
            options.Filters = new List<QueryFilter>()
            {
                new QueryFilter(
                    field: QueryFilter.FieldOptions.AvailableSlots,
                    op: QueryFilter.OpOptions.GT,
                    value: "0")
            };

            // Order by newest lobbies first
            options.Order = new List<QueryOrder>()
            {
                new QueryOrder(
                    asc: false,
                    field: QueryOrder.FieldOptions.Created)
            };

            QueryResponse response = await LobbyService.Instance.QueryLobbiesAsync(options);
            totalPlayers = 0;
            int currentGame = 0;
            LobbyDropDownNames.Clear();
            LobbyDropDownIDs.Clear();
            // The loop variable hides the field, so the own lobby is reached through this.lobby.
            foreach (Lobby lobby in response.Results)
            {
                LobbyDropDownNames.Add(lobby.Name);
                LobbyDropDownIDs.Add(lobby.Id);
                totalPlayers += lobby.Players.Count;
                if (this.lobby != null && lobby.Id == this.lobby.Id) {
                    // Keeps the own lobby selected after the list is rebuilt; if it is not listed,
                    // selection falls back to index 0, the newest.
                    currentGame = LobbyDropDownIDs.Count - 1;
                }
            }

            LobbyDropDown.ClearOptions();
            LobbyDropDown.AddOptions(LobbyDropDownNames);
            LobbyDropDown.value = currentGame;
        }
        catch (LobbyServiceException e)
        {
            Debug.Log(e);
        }
    }

    public string GetCleanName(string RawText) {
        string cleanedName = "";
        // Example: "My Lobby!" becomes "MyLobby", and "!!!" becomes "NoName"; IsLetterOrDigit also
        // accepts non-Latin letters.
        foreach (char ch in RawText) {
            // Allows underscores
            if (char.IsLetterOrDigit(ch) || ch == '_') {
                cleanedName+=ch;
            }
        }
        // If nothing is left after cleaning it just becomes a default name
        if (cleanedName.IsNullOrEmpty()) {
            cleanedName = "NoName";
        }
        return cleanedName;
    }

    public async Task<string> StartHostWithRelay(int maxConnections = 8)
    {
        if (totalPlayers >= MaxTotalPlayers) {
            Debug.Log("Cannot start multiplayer. Too many players right now.");
            return null;
        }

        bool useWebSocket = alwaysWebSocket;

        Allocation allocation = await RelayService.Instance.CreateAllocationAsync(maxConnections);
        UnityTransport transport = NetworkManager.Singleton.GetComponent<UnityTransport>();
        // The protocol string and UseWebSockets are set from the same flag so they agree: "wss"
        // with WebSockets, "dtls" without.
        transport.SetRelayServerData(new RelayServerData(allocation,
                                                         useWebSocket? "wss": "dtls"));
        transport.UseWebSockets = useWebSocket;
        string joinCode = await RelayService.Instance.GetJoinCodeAsync(allocation.AllocationId);

        // A null return tells CreateLobby that hosting failed.
        return NetworkManager.Singleton.StartHost()? joinCode: null;
    }

    public async Task<bool> StartClientWithRelay(string joinCode)
    {
        if (totalPlayers >= MaxTotalPlayers) {
            Debug.Log("Cannot start multiplayer. Too many players right now.");
            return false;
        }
        if (string.IsNullOrEmpty(joinCode)) {
            return false;
        }

        // Stops the host started on launch before the same NetworkManager connects as a client.
        NetworkManager.Singleton.Shutdown();

        bool useWebSocket = alwaysWebSocket;

        JoinAllocation allocation = await RelayService.Instance.JoinAllocationAsync(joinCode);
        UnityTransport transport = NetworkManager.Singleton.GetComponent<UnityTransport>();
        transport.SetRelayServerData(new RelayServerData(allocation, 
                                                         useWebSocket? "wss": "dtls"));
        transport.UseWebSockets = useWebSocket;

        // True means StartClient accepted the start, not that the connection is already
        // established.
        return NetworkManager.Singleton.StartClient();
    }
}
