// A test for each job of the game's scripts, in the example's scene, run by the stand-in engine's frame.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using Unity.Services.Lobbies;
using Unity.Services.Lobbies.Models;
using Unity.Services.Relay;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// The stand-ins keep static state, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// xUnit makes a new instance, and so a new Scene, for each test, and calls Dispose after it.
/// </summary>
public class GameTests : IDisposable
{
    readonly Scene scene = new Scene();

    public void Dispose()
    {
        // Player is null when no client connected, and a test may already have destroyed
        // LobbyHelper's object; the bool check skips both, so no OnDestroy runs twice.
        foreach (GameObject made in new[] { scene.NetworkManager.gameObject, scene.CameraController.gameObject, scene.LobbyHelper.gameObject, scene.Player })
        {
            if (made)
            {
                Object.Destroy(made);
            }
        }
    }

    /// <summary>
    /// Replaces, not adds to, the held keys, so each call is one whole frame's input; Frame() alone
    /// is a frame with nothing pressed.
    /// </summary>
    static void Frame(float mouseX = 0, float mouseY = 0, float scroll = 0, params KeyCode[] keys)
    {
        Input.mousePositionDelta = new Vector2(mouseX, mouseY);
        Input.mouseScrollDelta = new Vector2(0, scroll);
        Input.heldKeys = new HashSet<KeyCode>(keys);
        MonoBehaviour.RunFrame();
    }

    /// <summary>
    /// Compares the two-decimal text, so 0.444 and 0.44 match, while -0.001 prints as -0.00 and
    /// fails against 0.
    /// </summary>
    static void Near(Vector3 expected, Vector3 actual)
    {
        Assert.Equal(expected.ToString(), actual.ToString());
    }

    Lobby Own() => LobbyService.Instance.QueryLobbiesAsync(new QueryLobbiesOptions { Count = 50 }).Result.Results
        .Find(lobby => lobby.Name == scene.LobbyHelper.NameText.text);

    string Selected()
    {
        scene.LobbyHelper.RefreshLobbies();
        return scene.LobbyHelper.LobbyDropDown.options[scene.LobbyHelper.LobbyDropDown.value];
    }

    [Fact]
    public void CameraFollowsThePlayerWithMouseLookAndZoom()
    {
        CameraController camera = scene.CameraController;
        Frame();
        Frame(300, -1000); // yaw 90, pitch clamped to 90, first person at the head
        Assert.Equal(90, camera.GetYaw());
        Assert.Equal(90, camera.GetPitch());
        Near(new Vector3(0, 4, 0), camera.transform.position);
        Near(new Vector3(0, -1, 0), camera.transform.forward);
        Frame(-300, 300, -10); // back to yaw 0 and pitch 0, zoomed out to 0.4 with the shoulder offset
        Near(new Vector3(0.44f, 4, -0.4f), camera.transform.position);
        Frame(0, 0, -1000); // past ThirdDistance to MaxDistance: the fixed far view
        Assert.Equal(50, camera.CurrentDistance);
        Near(new Vector3(-25, 39.36f, -25), camera.transform.position);
    }

    [Fact]
    public void OwnerFliesThePlayerRelativeToTheCamera()
    {
        // Time.deltaTime is static and stays 0.5 for the tests that run after this one.
        Time.deltaTime = 0.5f;
        Frame();
        Frame(0, 0, 0, KeyCode.W, KeyCode.D, KeyCode.Space); // from (0, 3, 0)
        // Each held direction moved 0.5 in one 0.5 s frame: x by D, y by Space, z by W.
        Near(new Vector3(0.5f, 3.5f, 0.5f), scene.Player.transform.position);
        Frame(300, 0, 0, KeyCode.W, KeyCode.LeftShift); // the camera turns to face x first
        // After the 90 degree yaw, W moves along x, from 0.5 to 1, while LeftShift takes y back
        // down from 3.5 to 3.
        Near(new Vector3(1, 3, 0.5f), scene.Player.transform.position);
    }

    [Fact]
    public void HostIsAuthoritativeForItsPlayerAndAPeersCopyIsKinematic()
    {
        Frame();
        // Its NetworkObject flags stay false, so it is owned neither locally nor by the server.
        GameObject copy = new GameObject(); // a client's player, as the host spawns it
        copy.AddComponent<NetworkObject>();
        copy.AddComponent<Rigidbody>();
        copy.AddComponent<PlayerNetworkTransform>();
        Frame();
        // Destroyed before the asserts so it cannot reach later tests; its components stay
        // readable.
        Object.Destroy(copy);
        Assert.True(scene.Player.GetComponent<PlayerNetworkTransform>().IsServerAuthoritative());
        Assert.False(scene.Player.GetComponent<Rigidbody>().isKinematic);
        Assert.False(copy.GetComponent<PlayerNetworkTransform>().IsServerAuthoritative());
        Assert.True(copy.GetComponent<Rigidbody>().isKinematic);
    }

    [Fact]
    public async Task HostsThroughRelayAndAdvertisesTheJoinCodeInALobby()
    {
        Frame();
        Lobby lobby = Own();
        string joinCode = lobby.Data["JoinCode"].Value;
        UnityTransport transport = scene.NetworkManager.GetComponent<UnityTransport>();
        Assert.Equal("Player_" + joinCode, lobby.Name);
        Assert.True(scene.NetworkManager.IsServer);
        // Mapping the lobby's join code back through Relay gives the allocation the transport was
        // set up with.
        Assert.Equal(transport.RelayServerData.AllocationId, (await RelayService.Instance.JoinAllocationAsync(joinCode)).AllocationId);
        Assert.Equal("wss", transport.RelayServerData.ConnectionType);
        Assert.NotEqual(default, lobby.LastHeartbeat);
    }

    [Fact]
    public async Task RenamesTheLobbyCleanedAfterTypingStops()
    {
        Frame();
        scene.LobbyHelper.SetLobbyName("first");
        await Task.Delay(500);
        scene.LobbyHelper.SetLobbyName("a b-c");
        await Task.Delay(700); // "first" was due, but a newer name came
        Assert.NotEqual("first", Selected());
        await Task.Delay(1500); // wide waits, as the machine can stall a timer for most of a second
        // Spaces and the hyphen are dropped: a b-c gives abc.
        Assert.Equal("abc", Selected());
        scene.LobbyHelper.SetLobbyName("!!");
        await Task.Delay(2000);
        Assert.Equal("NoName", Selected());
    }

    [Fact]
    public async Task RefreshListsOpenLobbiesNewestFirstAndSelectsOwn()
    {
        Frame();
        // Made after the scene's own lobby, so newest-first lists it at index 0 and the own lobby,
        // still selected, at 1.
        Lobby other = await LobbyService.Instance.CreateLobbyAsync("Other", 2, new CreateLobbyOptions());
        scene.LobbyHelper.RefreshLobbies();
        await LobbyService.Instance.DeleteLobbyAsync(other.Id);
        Assert.Equal(new[] { "Other", scene.LobbyHelper.NameText.text }, scene.LobbyHelper.LobbyDropDown.options);
        Assert.Equal(1, scene.LobbyHelper.LobbyDropDown.value);
    }

    [Fact]
    public void JoinsTheSelectedLobbyAsAClient()
    {
        Frame();
        scene.LobbyHelper.JoinLobby(); // nothing selected: the list was never refreshed
        Assert.True(scene.NetworkManager.IsServer);
        scene.LobbyHelper.RefreshLobbies();
        Lobby own = Own();
        scene.LobbyHelper.JoinLobby();
        Assert.False(scene.NetworkManager.IsServer);
        Assert.True(scene.NetworkManager.IsClient);
        // The host plus the entry this join adds to its own lobby.
        Assert.Equal(2, own.Players.Count);
    }

    [Fact]
    public void DestroyingTheLobbyUiDeletesItsLobby()
    {
        Frame();
        Assert.NotNull(Own());
        Object.Destroy(scene.LobbyHelper.gameObject);
        Assert.Null(Own());
    }

    [Fact]
    public async Task PlayerCapStopsHostingAndJoining()
    {
        string joinCode = await RelayService.Instance.GetJoinCodeAsync((await RelayService.Instance.CreateAllocationAsync(8)).AllocationId);
        Lobby full = await LobbyService.Instance.CreateLobbyAsync("Full", 41, new CreateLobbyOptions
        {
            Data = new Dictionary<string, DataObject> { { "JoinCode", new DataObject(DataObject.VisibilityOptions.Public, joinCode) } }
        });
        // The creator plus 39 joins make 40 players of 41, so one slot stays open and the refusal
        // comes from the game, not the service.
        for (int i = 1; i < 40; i++)
        {
            await LobbyService.Instance.JoinLobbyByIdAsync(full.Id);
        }
        scene.LobbyHelper.RefreshLobbies(); // 40 players listed before the game starts
        Frame();
        // The refresh ran before the first frame made the scene's lobby, so that lobby is not in
        // the list the join picks from.
        scene.LobbyHelper.JoinLobby();
        // Deleted before the assert, so a failure still leaves no lobby for later tests.
        await LobbyService.Instance.DeleteLobbyAsync(full.Id);
        Assert.False(scene.NetworkManager.IsClient); // neither hosted nor joined
    }
}
