/*
 * Moves the owned player with keyboard input relative to the camera's horizontal facing. Start
 * sets every instance to (0,3,0), and only the local player makes itself the main camera's follow
 * target. Update returns early for non-owners, so only the owner changes its transform.
 */
using Unity.Netcode;
using UnityEngine;

public class PlayerControls : MonoBehaviour
{
    public float MovementSpeed = 1;
    private Camera mainCamera;
    Vector3 Movement;
    Vector3 Forward;
    Vector3 Right;

    void Start()
    {
        mainCamera = Camera.main;
        transform.position = new Vector3(0, 3, 0);
        if (GetComponent<NetworkObject>().IsLocalPlayer)
        {
            mainCamera.GetComponent<CameraController>().FollowObject = gameObject;
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (!GetComponent<NetworkObject>().IsOwner) return;

        // Dropping the vertical part keeps pitch from changing walking direction; looking straight
        // up or down leaves a zero vector, and movement along it stops.
        Forward = Vector3.ProjectOnPlane(mainCamera.transform.forward, Vector3.up);
        Forward.Normalize();
        // In Unity's left-handed axes Cross(forward, up) points left, so it is negated to get
        // right.
        Right = -Vector3.Cross(Forward, Vector3.up);
        transform.LookAt(transform.position+ Forward, Vector3.up);
        Movement.Set(0, 0, 0);
        if (Input.GetKey(KeyCode.D))
        {
            Movement += MovementSpeed * Right;
        }
        if (Input.GetKey(KeyCode.A))
        {
            Movement -= MovementSpeed * Right;
        }
        if (Input.GetKey(KeyCode.W))
        {
            Movement += MovementSpeed * Forward;
        }
        if (Input.GetKey(KeyCode.S))
        {
            Movement -= MovementSpeed * Forward;
        }
        if (Input.GetKey(KeyCode.Space))
        {
            Movement += MovementSpeed * Vector3.up;
        }
        if (Input.GetKey(KeyCode.LeftShift))
        {
            Movement -= MovementSpeed * Vector3.up;
        }
        // Keys add up, so W+D moves at about 1.41 times MovementSpeed, in units per second.
        transform.position += Movement * Time.deltaTime;
    }
}
