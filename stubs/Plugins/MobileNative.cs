// Stand-in for the MobileNative plug-in: native mobile calls; the scripts only open the device's
// share sheet. The stand-in logs and records each shared message.
using System.Collections.Generic;
using UnityEngine;

public static class MobileNative
{
    // Every message shared, oldest first (readable by tests).
    public static readonly List<string> SharedMessages = new List<string>();

    // Opens the share sheet with message.
    public static void ShareMessage(string message)
    {
        SharedMessages.Add(message);
        Debug.Log("Share: " + message);
    }
}
