// Stand-in for the game (Assembly-CSharp.dll): the main object with its camera, the maids the
// game has loaded with their bones, and the rotate gizmo. Only what the plug-in reads, written
// from its callers; not the game's code.
using System.Collections.Generic;
using UnityEngine;

public class GameMain : MonoBehaviour
{
    public static GameMain Instance { get; private set; }
    public CameraMain MainCamera { get; set; }
    /// <summary>The maids the game has loaded, in the order it loaded them.</summary>
    public List<Maid> LoadedMaids { get; private set; }

    public void Awake()
    {
        Instance = this;
        LoadedMaids = new List<Maid>();
    }

    /// <summary>Bone names and their places on the body, in metres from the feet.</summary>
    static readonly string[] BONES = { "skeleton", "kosi", "accnip_R", "accnip_L", "accheso_R", "accheso_L", "accshippo_R", "accshippo_L",
        "accashi_R", "accashi_L", "slot_megane", "hairrear", "camera_eye", "face", "k_head", "Bip01 Head", "momo_R", "momo_L", "skirt", "_IK_anchor" };
    static readonly Vector3[] PLACES = { new Vector3(0, 0, 0), new Vector3(0, .9f, 0), new Vector3(-.08f, 1.25f, .1f), new Vector3(.08f, 1.25f, .1f),
        new Vector3(-.01f, 1f, .09f), new Vector3(.01f, 1f, .09f), new Vector3(-.01f, .85f, -.12f), new Vector3(.01f, .85f, -.12f),
        new Vector3(-.1f, .05f, .05f), new Vector3(.1f, .05f, .05f), new Vector3(0, 1.5f, .1f), new Vector3(0, 1.5f, -.1f),
        new Vector3(0, 1.52f, .08f), new Vector3(0, 1.5f, .06f), new Vector3(0, 1.56f, 0), new Vector3(0, 1.5f, 0),
        new Vector3(-.1f, .7f, .05f), new Vector3(.1f, .7f, .05f), new Vector3(0, .8f, 0), new Vector3(0, 0, 0) };

    /// <summary>Loads a maid standing at pos: a root object, its body and the bones under the body.</summary>
    public Maid LoadMaid(string displayName, string guid, Vector3 pos)
    {
        GameObject root = new GameObject("Maid " + displayName);
        root.transform.position = pos;
        Maid maid = root.AddComponent<Maid>();
        GameObject body = new GameObject("body");
        body.transform.SetParent(root.transform, false);
        maid.body0 = body.AddComponent<TBody>();
        for (int i = 0; i < BONES.Length; i++)
        {
            GameObject bone = new GameObject(BONES[i]);
            bone.transform.SetParent(body.transform, false);
            bone.transform.localPosition = PLACES[i];
            if (BONES[i] == "Bip01 Head") maid.body0.trsHead = bone.transform;
        }
        maid.Param.status.guid = guid;
        maid.Param.status.name = displayName;
        maid.Visible = true;
        Object.DontDestroyOnLoad(root);
        LoadedMaids.Add(maid);
        return maid;
    }

    /// <summary>The maid leaves: the game drops her and destroys her objects.</summary>
    public void UnloadMaid(Maid maid)
    {
        LoadedMaids.Remove(maid);
        Object.Destroy(maid.gameObject);
    }
}

public class CameraMain : MonoBehaviour { }

public class Maid : MonoBehaviour
{
    public TBody body0;
    public MaidParam Param { get; private set; }
    public bool Visible { get; set; }
    public Maid() { Param = new MaidParam(); }
}

public class TBody : MonoBehaviour
{
    public Transform trsHead;
}

public class MaidParam
{
    public param.Status status { get; private set; }
    public MaidParam() { status = new param.Status(); }
}

namespace param
{
    public class Status
    {
        public string guid;
        /// <summary>The name the game shows for the maid.</summary>
        public string name;
    }
}

/// <summary>The game's handle for turning objects: what hangs under it turns with it.</summary>
public class GizmoRender : MonoBehaviour
{
    public bool eRotate;
    public bool eScal;
    public bool eAxis;
    public bool Visible { get; set; }

    /// <summary>The player drags the rotate ring: turns by eulers when rotation is offered and shown.</summary>
    public void Turn(Vector3 eulers)
    {
        if (Visible && eRotate) transform.Rotate(eulers);
    }
}
