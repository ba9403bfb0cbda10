/*
 * Unity component that, on Start, creates a provider, points it at a dev server and connects with
 * callbacks that only log the outcome. It then sends one ABTestGroups message.
 */
using UnityEngine;
using GalneZa.Pebble.Client;
using GalneZa.Pebble.GameServerNotifications.Messages;

public class NetworkProviderTest : MonoBehaviour
{
    internal NetworkProvider networkProvider;

    private static void network_ConnectionSuccess()
    {
        Debug.Log("Network connection success");
    }

    private static void network_ConnectionFailure()
    {
        Debug.Log("Network connection failure");
    }

    // Use this for initialization
    void Start()
    {
        ABTestGroups abTestGroups = new ABTestGroups();
        Debug.Log(abTestGroups.MessageNumber);

        networkProvider = new NetworkProvider();
        // The port is passed explicitly, so the string overload's default port is not used.
        networkProvider.SetAddress("gameserver-dev.example", 10100); // Test/Dev 
        NetworkProvider.ConnectionSuccess success = network_ConnectionSuccess;
        NetworkProvider.ConnectionFailure failure = network_ConnectionFailure;
        networkProvider.ConnectToServer(success, failure);
        // Sent right after the connection is started, without waiting for the success callback.
        networkProvider.SendMessage(abTestGroups);
    }

    // Update is called once per frame
    void Update()
    {

    }
}
