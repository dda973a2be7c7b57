// The engine's part: the game's scene, Netcode's spawn of the player, and a step for each line of
// standard input (see README.md).
using System;
using System.Threading;
using TMPro;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using UnityEngine;
using Object = UnityEngine.Object;

// Drives the game's scripts from standard input: it builds the scene, runs one frame with no input
// so each behaviour's Start runs, then takes one command per line until input ends. Lobby commands
// call LobbyHelper directly and print from its dropdown, wait sleeps in real time, and any other
// line is one frame's mouse, scroll and key input, followed by a printout of the camera and the
// player. Scene owns the objects and, through NetworkManager's connection event, replaces the
// player each time a client connects. At end of input the lobby object is destroyed so its
// OnDestroy runs.
Scene scene = new Scene();
LobbyHelper lobbyHelper = scene.LobbyHelper;
TMP_Dropdown dropdown = lobbyHelper.LobbyDropDown;
// Every frame then counts as a fixed 0.1 s, however long a line takes to arrive, since nothing
// else sets the time.
Time.deltaTime = 0.1f;
MonoBehaviour.RunFrame();
string line;
while ((line = Console.ReadLine()) != null)
{
    string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    // The name keeps everything after the five-character prefix, inner spaces included, so name a
    // b gives a b.
    if (line.StartsWith("name "))
    {
        lobbyHelper.NameText.text = line.Substring(5);
        lobbyHelper.SetLobbyName(line.Substring(5));
    }
    else if (line == "refresh")
    {
        lobbyHelper.RefreshLobbies();
        for (int i = 0; i < dropdown.options.Count; i++)
        {
            Console.WriteLine(i + " " + dropdown.options[i] + (i == dropdown.value ? " (selected)" : ""));
        }
    }
    else if (words.Length == 2 && words[0] == "select")
    {
        dropdown.value = int.Parse(words[1]);
        Console.WriteLine("selected " + dropdown.options[dropdown.value]);
    }
    else if (line == "join")
    {
        lobbyHelper.JoinLobby();
    }
    else if (words.Length == 2 && words[0] == "wait")
    {
        // Real time passes here, not frames, which lets timer-resumed coroutines advance; wait 1.5
        // sleeps 1.5 s.
        Thread.Sleep(TimeSpan.FromSeconds(float.Parse(words[1])));
    }
    else
    {
        // Input starts from zero on each line, so an empty line is a frame with nothing pressed,
        // and keys from the line before are released.
        Input.mousePositionDelta = Input.mouseScrollDelta = new Vector2(0, 0);
        Input.heldKeys.Clear();
        for (int i = 0; i < words.Length; i++)
        {
            if (words[i] == "mouse")
            {
                // mouse takes the next two numbers as x and y, so mouse 300 0 W turns and holds W
                // in one frame.
                Input.mousePositionDelta = new Vector2(float.Parse(words[++i]), float.Parse(words[++i]));
            }
            else if (words[i] == "scroll")
            {
                Input.mouseScrollDelta = new Vector2(0, float.Parse(words[++i]));
            }
            else
            {
                Input.heldKeys.Add(Enum.Parse<KeyCode>(words[i]));
            }
        }
        MonoBehaviour.RunFrame();
        CameraController camera = scene.CameraController;
        Console.WriteLine($"camera {camera.transform.position} yaw {camera.GetYaw():F2} pitch {camera.GetPitch():F2} "
            + $"distance {camera.CurrentDistance:F2}, player {scene.Player.transform.position}");
    }
}
// The game closes.
Object.Destroy(lobbyHelper.gameObject);

// The game's scene, and Netcode's spawn of the player prefab for the local client.
public class Scene
{
    public NetworkManager NetworkManager = new GameObject().AddComponent<NetworkManager>();
    public CameraController CameraController = new GameObject().AddComponent<CameraController>();
    public LobbyHelper LobbyHelper = new GameObject().AddComponent<LobbyHelper>();
    public GameObject Player;

    public Scene()
    {
        NetworkManager.gameObject.AddComponent<UnityTransport>();
        CameraController.gameObject.AddComponent<Camera>();
        LobbyHelper.NameText = LobbyHelper.gameObject.AddComponent<TMP_InputField>();
        LobbyHelper.LobbyDropDown = LobbyHelper.gameObject.AddComponent<TMP_Dropdown>();
        NetworkManager.OnClientConnectedCallback += SpawnPlayer;
    }

    void SpawnPlayer(ulong clientId)
    {
        if (Player)
        {
            Object.Destroy(Player);
        }
        Player = new GameObject();
        NetworkObject networkObject = Player.AddComponent<NetworkObject>();
        networkObject.IsOwner = networkObject.IsLocalPlayer = true;
        networkObject.IsOwnedByServer = clientId == NetworkManager.ServerClientId;
        Player.AddComponent<Rigidbody>();
        Player.AddComponent<PlayerNetworkTransform>();
        Player.AddComponent<PlayerControls>();
    }
}
