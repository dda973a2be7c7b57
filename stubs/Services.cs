// Stand-in for Unity Gaming Services (Core, Authentication, Lobby, Relay): the signed-in player,
// lobbies and relay allocations are kept in memory in this process, and every task completes at once.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unity.Services.Authentication;
using Unity.Services.Lobbies.Models;
using Unity.Services.Relay.Models;

namespace Unity.Services.Core
{
    public static class UnityServices
    {
        public static Task InitializeAsync() => Task.CompletedTask;
    }
}

namespace Unity.Services.Authentication
{
    public class AuthenticationService
    {
        public static AuthenticationService Instance = new AuthenticationService();
        public string PlayerId;

        public async Task SignInAnonymouslyAsync() => PlayerId = Guid.NewGuid().ToString();
    }
}

namespace Unity.Services.Lobbies
{
    public class LobbyServiceException : Exception
    {
        public LobbyServiceException(string message) : base(message)
        {
        }
    }

    public class LobbyService
    {
        public static LobbyService Instance = new LobbyService();
        List<Lobby> lobbies = new List<Lobby>();

        public async Task<Lobby> CreateLobbyAsync(string lobbyName, int maxPlayers, CreateLobbyOptions options)
        {
            Lobby lobby = new Lobby
            {
                Id = Guid.NewGuid().ToString(),
                Name = lobbyName,
                MaxPlayers = maxPlayers,
                IsPrivate = options.IsPrivate,
                Data = options.Data,
                Created = DateTime.UtcNow
            };
            lobby.Players.Add(new Player { Id = AuthenticationService.Instance.PlayerId });
            lobbies.Add(lobby);
            return lobby;
        }

        // AvailableSlots GT is the one filter, and Created the one order, that there are.
        public async Task<QueryResponse> QueryLobbiesAsync(QueryLobbiesOptions options)
        {
            IEnumerable<Lobby> found = lobbies.Where(lobby =>
                !lobby.IsPrivate && options.Filters.All(filter => lobby.AvailableSlots > int.Parse(filter.Value)));
            foreach (QueryOrder order in options.Order)
            {
                // Each order replaces the one before it instead of breaking its ties, so only the
                // last order in the list counts, unlike the Lobby service.
                found = order.Asc ? found.OrderBy(lobby => lobby.Created) : found.OrderByDescending(lobby => lobby.Created);
            }
            return new QueryResponse { Results = found.Take(options.Count).ToList() };
        }

        public async Task<Lobby> JoinLobbyByIdAsync(string lobbyId)
        {
            Lobby lobby = Find(lobbyId);
            if (lobby.AvailableSlots == 0)
            {
                throw new LobbyServiceException("Lobby " + lobbyId + " is full");
            }
            lobby.Players.Add(new Player { Id = AuthenticationService.Instance.PlayerId });
            return lobby;
        }

        public async Task<Lobby> UpdateLobbyAsync(string lobbyId, UpdateLobbyOptions options)
        {
            Lobby lobby = Find(lobbyId);
            lobby.Name = options.Name ?? lobby.Name;
            return lobby;
        }

        public async Task DeleteLobbyAsync(string lobbyId) => lobbies.Remove(Find(lobbyId));

        /// <summary>
        /// Only the time is kept: a lobby here stays listed with or without heartbeats, unlike the
        /// Lobby service, which makes a lobby inactive when its host stops sending them.
        /// </summary>
        public async Task SendHeartbeatPingAsync(string lobbyId) => Find(lobbyId).LastHeartbeat = DateTime.UtcNow;

        Lobby Find(string lobbyId) =>
            lobbies.Find(lobby => lobby.Id == lobbyId) ?? throw new LobbyServiceException("No lobby " + lobbyId);
    }
}

namespace Unity.Services.Lobbies.Models
{
    public class Lobby
    {
        public string Id, Name;
        public int MaxPlayers;
        public bool IsPrivate;
        public List<Player> Players = new List<Player>();
        public Dictionary<string, DataObject> Data;
        public DateTime Created, LastHeartbeat;
        public int AvailableSlots => MaxPlayers - Players.Count;
    }

    public class Player
    {
        public string Id;
    }

    public class DataObject
    {
        public enum VisibilityOptions { Public }
        public enum IndexOptions { S1 }

        public VisibilityOptions Visibility;
        public string Value;
        public IndexOptions? Index;

        public DataObject(VisibilityOptions visibility, string value = null, IndexOptions? index = null)
        {
            Visibility = visibility;
            Value = value;
            Index = index;
        }
    }

    public class QueryFilter
    {
        public enum FieldOptions { AvailableSlots }
        public enum OpOptions { GT }

        public string Value;

        public QueryFilter(FieldOptions field, string value, OpOptions op)
        {
            Value = value;
        }
    }

    public class QueryOrder
    {
        public enum FieldOptions { Created }

        public bool Asc;

        public QueryOrder(bool asc, FieldOptions field)
        {
            Asc = asc;
        }
    }

    public class QueryLobbiesOptions
    {
        public int Count;
        public List<QueryFilter> Filters = new List<QueryFilter>();
        public List<QueryOrder> Order = new List<QueryOrder>();
    }

    public class QueryResponse
    {
        public List<Lobby> Results;
    }

    public class CreateLobbyOptions
    {
        public bool IsPrivate;
        public Dictionary<string, DataObject> Data;
    }

    public class UpdateLobbyOptions
    {
        public string Name;
    }
}

namespace Unity.Services.Relay
{
    public class RelayServiceException : Exception
    {
        public RelayServiceException(string message) : base(message)
        {
        }
    }

    public class RelayService
    {
        public static RelayService Instance = new RelayService();
        Dictionary<string, Guid> allocationsByJoinCode = new Dictionary<string, Guid>();

        /// <summary>
        /// The connection count is ignored, so no join is refused for a full allocation, unlike
        /// Relay, which caps an allocation at maxConnections.
        /// </summary>
        public async Task<Allocation> CreateAllocationAsync(int maxConnections) => new Allocation { AllocationId = Guid.NewGuid() };

        public async Task<string> GetJoinCodeAsync(Guid allocationId)
        {
            string joinCode = Guid.NewGuid().ToString("N").Substring(0, 6).ToUpper();
            allocationsByJoinCode[joinCode] = allocationId;
            return joinCode;
        }

        public async Task<JoinAllocation> JoinAllocationAsync(string joinCode) =>
            joinCode != null && allocationsByJoinCode.TryGetValue(joinCode, out Guid allocationId)
                ? new JoinAllocation { AllocationId = allocationId }
                : throw new RelayServiceException("No allocation for join code " + joinCode);
    }
}

namespace Unity.Services.Relay.Models
{
    public class Allocation
    {
        public Guid AllocationId;
    }

    public class JoinAllocation : Allocation
    {
    }
}
