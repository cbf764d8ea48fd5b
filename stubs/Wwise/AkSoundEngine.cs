// Stand-in for the Wwise sound engine (global namespace). Sound is a device: the stand-in keeps the
// events posted, so they can be read, and takes RTPC values without playing anything. Banks load from
// the base paths added.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public enum AKRESULT { AK_Success = 1, AK_Fail = 2, AK_PathNotFound = 3, AK_FileNotFound = 66 }

public static class AkSoundEngine {
    static uint nextPlayingID;
    internal static readonly List<string> basePaths = new List<string>();

    /// <summary>Events posted, in order, with the object each was posted on and its playing id.</summary>
    public static readonly List<(string eventName, GameObject gameObject, uint playingID)> postedEvents = new List<(string, GameObject, uint)>();

    public static uint PostEvent(string eventName, GameObject gameObject) {
        uint id = ++nextPlayingID;
        postedEvents.Add((eventName, gameObject, id));
        return id;
    }

    public static AKRESULT AddBasePath(string path) {
        if(!Directory.Exists(path)) return AKRESULT.AK_PathNotFound;
        basePaths.Add(path);
        return AKRESULT.AK_Success;
    }

    public static AKRESULT SetRTPCValueByPlayingID(string rtpcName, float value, uint playingID) => AKRESULT.AK_Success;
}

public static class AkCallbackManager {
    public delegate void BankCallback(uint in_bankID, IntPtr in_InMemoryBankPtr, AKRESULT in_eLoadResult, object in_Cookie);
}

public static class AkBankManager {
    static uint nextBankID;
    public static readonly List<string> loadedBanks = new List<string>();

    public static void LoadBankAsync(string name, AkCallbackManager.BankCallback callback) {
        var file = AkSoundEngine.basePaths.Select(p => Path.Combine(p, name)).FirstOrDefault(File.Exists);
        if(file != null) loadedBanks.Add(file);
        callback(file != null ? ++nextBankID : 0, IntPtr.Zero, file != null ? AKRESULT.AK_Success : AKRESULT.AK_FileNotFound, null);
    }
}
