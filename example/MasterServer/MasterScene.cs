// The master server's scene, built in code as Unity would load it: MasterServer with its table
// and player prefabs, the info texts, the restart and stop buttons and the port field.
using UnityEngine;
using UnityEngine.UI;

public static class MasterScene
{
    static T Make<T>(string name, Transform parent) where T : Component
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent, false);
        return go.AddComponent<T>();
    }

    static GameObject Prefab<T>(string name) where T : Component
    {
        GameObject go = PlayerLoop.MakePrefab(new GameObject(name));
        go.AddComponent<T>();
        return go;
    }

    public static MasterServer Build(int port)
    {
        MasterServer master = Make<MasterServer>("MasterServer", null);
        master.networkPort = port;
        master.minimumClientVersion = 1.0f;
        master.remotePlayerPrefab = Prefab<RemotePlayer>("RemotePlayer");
        master.tablePrefab = Prefab<ServerTable>("Table");
        master.openTablePrefab = Prefab<OpenTable>("OpenTable");

        Transform canvas = new GameObject("Canvas").transform;
        master.info = Make<Text>("Info", canvas);
        master.info2 = Make<Text>("Info2", canvas);
        master.inputPort = Make<InputField>("Port", canvas);
        master.inputPort.text = port.ToString();
        master.btnRestart = Make<Button>("BtnRestart", canvas);
        Make<Text>("Text", master.btnRestart.transform).text = "Restart";
        master.btnStop = Make<Button>("BtnStop", canvas);
        Make<Text>("Text", master.btnStop.transform).text = "Stop";
        return master;
    }
}
