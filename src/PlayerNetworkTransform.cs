/*
 * Server-authoritative only when the object is owned by the server or has no NetworkObject;
 * otherwise the owner drives it. Non-owners keep the Rigidbody kinematic so physics runs only on
 * the owner.
 */
using Unity.Netcode;
using Unity.Netcode.Components;
using UnityEngine;

public class PlayerNetworkTransform : NetworkTransform
{
    private NetworkObject networkObject;

    protected override bool OnIsServerAuthoritative()
    {
        if (networkObject == null)
        {
            networkObject = GetComponent<NetworkObject>();
        }
        return networkObject == null || networkObject.IsOwnedByServer;
    }

    protected override void Update()
    {
        base.Update();

        if (networkObject == null) return;

        Rigidbody rb = GetComponent<Rigidbody>();
        rb.isKinematic = !networkObject.IsOwner;
    }
}
