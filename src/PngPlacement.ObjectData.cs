/*
 * Holds the per-object state for placed images and particle effects, plus the per-frame update for
 * the effect manager. BasicObject carries the fields common to a placed object and gives each
 * instance a fresh id. PngObjectData extends it with rendering, scaling and attachment settings.
 * LoadData is a flat record of the same kind of settings with non-zero defaults. EffectMgr keeps a
 * list of ParticleObjectData and, on each Update call, turns a click index into a drag target,
 * steps every enabled object's drag state, reapplies its rotation and moves its gravity arrow,
 * then moves the selection frame onto the current object when that has changed.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Drawing;
using UnityEngine;
using UnityInjector;
using UnityInjector.Attributes;

namespace CM3D2.PngPlacement.Plugin
{
    public partial class PngPlacement : PluginBase
    {
        /// <summary>
        /// Common state for a placed object. Every field starts at its type default except the id,
        /// which the constructor fills in, so a new instance has no parent, no drag manager and
        /// enable set to false.
        /// </summary>
        private class BasicObject
        {
            private GameObject goParent;
            private DragMgr cDragMgr;
            private bool bEnable;
            private int iMaid;
            private Texture2D texThumb;
            private string _guid;
            public GameObject parentObject
            {
                get { return goParent; }
                set { goParent = value; }
            }
            public DragMgr dragMgr
            {
                get { return cDragMgr; }
                set { cDragMgr = value; }
            }
            public bool enable
            {
                get { return bEnable; }
                set { bEnable = value; }
            }
            public int maid
            {
                get { return iMaid; }
                set { iMaid = value; }
            }
            public Texture2D texThumb_
            {
                get { return texThumb; }
                set { texThumb = value; }
            }
            public string guid
            {
                get { return _guid; }
                set { _guid = value; }
            }
            public BasicObject()
            {
                // The "N" format gives 32 hex digits with no hyphens or braces, so each new object
                // gets a distinct compact id string. The public setter still lets other code
                // replace it later.
                guid = Guid.NewGuid().ToString("N");
            }
        }

        private partial class PlacementMgr
        {
            /// <summary>
            /// Image object settings layered on BasicObject. Only shaderDisplay and the id are set
            /// in the constructor, so scale, scaleMag, scaleZ, brightness and renderQueue all start
            /// at zero here, unlike the defaults in LoadData.
            /// </summary>
            private class PngObjectData : BasicObject
            {
                private GameObject cPngObject;
                private UnityEngine.Material cPngMaterial;
                private PNG.APNG cAPNG;
                private PNG.APNGAnmData cAPNGAnm;
                private Vector3 v3Rotation;
                private bool bInversion;
                private bool bStopRotation;
                private Vector3 v3StopRotationVector;
                private float fScale;
                private int iScaleMag;
                private string sShaderDisplay;
                private int iRenderQueue;
                private bool bFixedCamera;
                private Vector3 v3FixedPos;
                private AttachPoint iAttachment;
                private bool bAttachRotation;
                private byte btBrightness;
                private Color32 c32color;
                private int iPrimitive;
                private float fScaleZ;
                private bool bPrimitiveReferenceX;
                private bool bSquareUV;
                public GameObject pngObject
                {
                    get { return cPngObject; }
                    set { cPngObject = value; }
                }
                public UnityEngine.Material pngMaterial
                {
                    get { return cPngMaterial; }
                    set { cPngMaterial = value; }
                }
                public PNG.APNG apng
                {
                    get { return cAPNG; }
                    set { cAPNG = value; }
                }
                public PNG.APNGAnmData apngAnm
                {
                    get { return cAPNGAnm; }
                    set { cAPNGAnm = value; }
                }
                public Vector3 rotation
                {
                    get { return v3Rotation; }
                    set { v3Rotation = value; }
                }
                public bool inversion
                {
                    get { return bInversion; }
                    set { bInversion = value; }
                }
                public bool stopRotation
                {
                    get { return bStopRotation; }
                    set { bStopRotation = value; }
                }
                public Vector3 stopRotationVector
                {
                    get { return v3StopRotationVector; }
                    set { v3StopRotationVector = value; }
                }
                public float scale
                {
                    get { return fScale; }
                    set { fScale = value; }
                }
                public int scaleMag
                {
                    get { return iScaleMag; }
                    set { iScaleMag = value; }
                }
                public string shaderDisplay
                {
                    get { return sShaderDisplay; }
                    set { sShaderDisplay = value; }
                }
                public int renderQueue
                {
                    get { return iRenderQueue; }
                    set { iRenderQueue = value; }
                }
                public bool fixedCamera
                {
                    get { return bFixedCamera; }
                    set { bFixedCamera = value; }
                }
                public Vector3 fixedPos
                {
                    get { return v3FixedPos; }
                    set { v3FixedPos = value; }
                }
                public AttachPoint attach
                {
                    get { return iAttachment; }
                    set { iAttachment = value; }
                }
                public bool attachRotation
                {
                    get { return bAttachRotation; }
                    set { bAttachRotation = value; }
                }
                public byte brightness
                {
                    get { return btBrightness; }
                    set { btBrightness = value; }
                }
                public Color32 color
                {
                    get { return c32color; }
                    set { c32color = value; }
                }
                public int primitive
                {
                    get { return iPrimitive; }
                    set { iPrimitive = value; }
                }
                public float scaleZ
                {
                    get { return fScaleZ; }
                    set { fScaleZ = value; }
                }
                public bool primitiveReferenceX
                {
                    get { return bPrimitiveReferenceX; }
                    set { bPrimitiveReferenceX = value; }
                }
                public bool squareUV
                {
                    get { return bSquareUV; }
                    set { bSquareUV = value; }
                }
                public PngObjectData()
                {
                    // Starts empty rather than null, so code that reads or compares the shader
                    // text gets a usable string before one is chosen.
                    shaderDisplay = string.Empty;
                    // The BasicObject constructor has already run by this point, so this
                    // overwrites that id with another fresh one. Each object still ends up with a
                    // single unique id.
                    guid = Guid.NewGuid().ToString("N");
                }
            }

            /// <summary>
            /// A plain settings record whose constructor sets the non-zero defaults. Anything it
            /// does not set keeps the type default: position, rotations and the fixed position are
            /// zero vectors, flags other than enable and primitivereferencex are false, maid and
            /// primitive are 0, and attach holds the enum's zero value.
            /// </summary>
            private class LoadData
            {
                private bool bEnable;
                private string sName;
                private Vector3 v3pos;
                private Vector3 v3rotation;
                private bool bInversion;
                private bool bStoprotation;
                private Vector3 v3StoprotationV;
                private float fScale;
                private int iScaleMag;
                private string sShader;
                private int iRenderQueue;
                private bool bFixedCamera;
                private Vector3 v3Fixpos;
                private AttachPoint iAttachment;
                private bool bAttachRotation;
                private byte btBrightness;
                private int iPrimitive;
                private float fScaleZ;
                private bool bPrimitiveReferenceX;
                private bool bSquareUV;
                private int iMaid;
                private Color32 c32color;
                private float fAPNGspeed;
                private bool bAPNGisFixedspeed;
                public bool enable
                {
                    get { return bEnable; }
                    set { bEnable = value; }
                }
                public string name
                {
                    get { return sName; }
                    set { sName = value; }
                }
                public Vector3 pos
                {
                    get { return v3pos; }
                    set { v3pos = value; }
                }
                public Vector3 rotation
                {
                    get { return v3rotation; }
                    set { v3rotation = value; }
                }
                public bool inversion
                {
                    get { return bInversion; }
                    set { bInversion = value; }
                }
                public bool stoprotation
                {
                    get { return bStoprotation; }
                    set { bStoprotation = value; }
                }
                public Vector3 stoprotationv
                {
                    get { return v3StoprotationV; }
                    set { v3StoprotationV = value; }
                }
                public float scale
                {
                    get { return fScale; }
                    set { fScale = value; }
                }
                public int scalemag
                {
                    get { return iScaleMag; }
                    set { iScaleMag = value; }
                }
                public string shader
                {
                    get { return sShader; }
                    set { sShader = value; }
                }
                public int rq
                {
                    get { return iRenderQueue; }
                    set { iRenderQueue = value; }
                }
                public bool fixcamera
                {
                    get { return bFixedCamera; }
                    set { bFixedCamera = value; }
                }
                public Vector3 fixpos
                {
                    get { return v3Fixpos; }
                    set { v3Fixpos = value; }
                }
                public AttachPoint attach
                {
                    get { return iAttachment; }
                    set { iAttachment = value; }
                }
                public bool attachrotation
                {
                    get { return bAttachRotation; }
                    set { bAttachRotation = value; }
                }
                public byte brightness
                {
                    get { return btBrightness; }
                    set { btBrightness = value; }
                }
                public int primitive
                {
                    get { return iPrimitive; }
                    set { iPrimitive = value; }
                }
                public float scalez
                {
                    get { return fScaleZ; }
                    set { fScaleZ = value; }
                }
                public bool primitivereferencex
                {
                    get { return bPrimitiveReferenceX; }
                    set { bPrimitiveReferenceX = value; }
                }
                public bool squareuv
                {
                    get { return bSquareUV; }
                    set { bSquareUV = value; }
                }
                public int maid
                {
                    get { return iMaid; }
                    set { iMaid = value; }
                }
                public Color32 color
                {
                    get { return c32color; }
                    set { c32color = value; }
                }
                public float apngspeed
                {
                    get { return fAPNGspeed; }
                    set { fAPNGspeed = value; }
                }
                public bool apngisfixedspeed
                {
                    get { return bAPNGisFixedspeed; }
                    set { bAPNGisFixedspeed = value; }
                }
                public LoadData()
                {
                    enable = true;
                    name = string.Empty;
                    // Scale, its multiplier and the Z scale all start at 1, so a record that never
                    // sets them describes an unscaled object.
                    scale = 1.0f;
                    scalemag = 1;
                    rq = 3200;
                    // 255 is the top of the byte range, so brightness starts at its maximum.
                    brightness = 255;
                    scalez = 1.0f;
                    primitivereferencex = true;
                    // The Color white value is converted implicitly to Color32, giving 255 on all
                    // four channels.
                    color = UnityEngine.Color.white;
                    shader = string.Empty;
                    // A speed of 1 leaves animation timing as it is. apngisfixedspeed is not set
                    // and stays false.
                    apngspeed = 1.0f;
                }
            }
        }
        private partial class EffectMgr
        {
            /// <summary>
            /// Backing fields for the manager's identity and lists. In the code here, sGuid and
            /// sName are written only by the constructor, because their setters are private.
            /// </summary>
            private string _sGuid;
            private string _sName;
            private string _sNameTmp;
            private List<string> _listGuid;
            private List<string> _listName;
            private List<ParticleObjectData> _listObjectData;
            /// <summary>
            /// Returns the id of the object at iTarget, or an empty string when the list is empty
            /// or the index is at or past the end. For example, with 3 objects, index 2 gives the
            /// third object's id and index 3 gives an empty string.
            /// </summary>
            public string GetGuid(int iTarget)
            {
                if (listObjectData.Count == 0 || iTarget >= listObjectData.Count) return string.Empty;
                return listObjectData[iTarget].guid;
            }
            public string sGuid
            {
                get { return _sGuid; }
                private set { _sGuid = value; }
            }
            public string sName
            {
                get { return _sName; }
                private set { _sName = value; }
            }
            public string sNameTmp
            {
                get { return _sNameTmp; }
                set { _sNameTmp = value; }
            }
            private List<string> listGuid
            {
                get { return _listGuid; }
                set { _listGuid = value; }
            }
            public List<string> listName
            {
                get { return _listName; }
                private set { _listName = value; }
            }
            private List<ParticleObjectData> listObjectData
            {
                get { return _listObjectData; }
                set { _listObjectData = value; }
            }
            public int Count
            {
                get
                {
                    return listObjectData.Count;
                }
            }
            /// <summary>
            /// Frame object that Update reparents onto the current object. While it is null, the
            /// frame step in Update does nothing.
            /// </summary>
            private GameObject _goCurrentWaku;
            /// <summary>
            /// Set to request that the frame be moved. Update clears it after one move, so a change
            /// is applied once.
            /// </summary>
            private bool _bChangeCurrent;
            /// <summary>
            /// Index into listObjectData of the current object. The constructor sets it to -1,
            /// meaning no object is current.
            /// </summary>
            private int _iCurrentObject;
            private bool _enableDrag;
            private bool _enableClick;
            private bool _isMoveByPanel;
            private bool _isShowArrowDirection;
            private bool _isShowArrowGravity;
            private bool _isExtensionWindow;
            private int _iColorSelect;
            private Texture2D _texColorGradient;
            /// <summary>
            /// Index of the object being dragged, or -1 for none. Update sets it from a click and
            /// clears it on left-button release.
            /// </summary>
            private int _iDragObject;
            private GameObject goCurrentWaku
            {
                get { return _goCurrentWaku; }
                set { _goCurrentWaku = value; }
            }
            private bool bChangeCurrent
            {
                get { return _bChangeCurrent; }
                set { _bChangeCurrent = value; }
            }
            public int iCurrentObject
            {
                get { return _iCurrentObject; }
                private set { _iCurrentObject = value; }
            }
            public bool enableDrag
            {
                get { return _enableDrag; }
                private set { _enableDrag = value; }
            }
            public bool enableClick
            {
                get { return _enableClick; }
                private set { _enableClick = value; }
            }
            public bool isMoveByPanel
            {
                get { return _isMoveByPanel; }
                set { _isMoveByPanel = value; }
            }
            public bool isShowArrowDirection
            {
                get { return _isShowArrowDirection; }
                set { _isShowArrowDirection = value; }
            }
            public bool isShowArrowGravity
            {
                get { return _isShowArrowGravity; }
                set { _isShowArrowGravity = value; }
            }
            public bool isExtensionWindow
            {
                get { return _isExtensionWindow; }
                set { _isExtensionWindow = value; }
            }
            public int iColorSelect
            {
                get { return _iColorSelect; }
                set { _iColorSelect = value; }
            }
            public Texture2D texColorGradient
            {
                get { return _texColorGradient; }
                set { _texColorGradient = value; }
            }
            private int iDragObject
            {
                get { return _iDragObject; }
                set { _iDragObject = value; }
            }

            List<Vector3> listChaseMultipleObjectDistance = new List<Vector3>();

            /// <summary>
            /// The lists are created empty here, so Count, GetGuid and Update work before any
            /// object is added. The current and drag indices start at -1 so that no list index
            /// matches them.
            /// </summary>
            public EffectMgr()
            {
                sGuid = string.Empty;
                sName = string.Empty;
                listGuid = new List<string>();
                listName = new List<string>();
                listObjectData = new List<ParticleObjectData>();
                isShowArrowDirection = true;
                isShowArrowGravity = true;
                iCurrentObject = -1;
                iDragObject = -1;
                // Creates a strip 100 pixels wide and 1 pixel tall to hold the colour gradient.
                texColorGradient = new Texture2D(100, 1);
            }
            /// <summary>
            /// iClick is the index of the object clicked this frame, or a negative value when there
            /// was none. The click is applied before the release check, so if the press and release
            /// come in the same frame, iDragObject is back to -1 before the loop and no drag
            /// starts.
            /// </summary>
            public void Update(int iClick)
            {
                if (iClick >= 0)
                {
                    iDragObject = iClick;
                    // The clicked object becomes current only when clicking is enabled. The drag
                    // target is set either way.
                    if (enableClick)
                        ChangeCurrentObject(iClick);
                }
                // GetMouseButtonUp(0) is true only in the frame the left button is released, which
                // ends the drag target.
                if (Input.GetMouseButtonUp(0))
                {
                    iDragObject = -1;
                }

                // Walks the list from the last object to the first.
                for (int i = listObjectData.Count - 1; i >= 0; --i)
                {
                    // Disabled objects skip the drag and rotation steps, but their gravity arrow
                    // is still kept on the parent position.
                    if (!listObjectData[i].enable)
                    {
                        listObjectData[i].arrowGravityObject_.transform.position = listObjectData[i].parentObject.transform.position;
                        continue;
                    }

                    // The three branches are: the drag target, if not yet dragging, starts a drag;
                    // any object already dragging is handed its own index; every other object runs
                    // ChaseDragObj. For example, with iDragObject 2, object 2 takes Drag(true) in
                    // the first frame and Drag(2) in later frames. After release it stays on
                    // Drag(i) for as long as its inDrag reports true.
                    if (i == iDragObject && !listObjectData[i].dragMgr.inDrag)
                    {
                        listObjectData[i].dragMgr.Drag(true);
                    }
                    else if (listObjectData[i].dragMgr.inDrag)
                    {
                        listObjectData[i].dragMgr.Drag(i);
                    }
                    else
                    {
                        listObjectData[i].dragMgr.ChaseDragObj();
                    }

                    // An unattached object gets its rotation as world Euler angles. An attached
                    // one gets local angles relative to its parent, offset by stopRotationVector.
                    // The sum is taken per component: a stop vector of (0,90,0) plus a rotation of
                    // (10,0,0) gives local angles of (10,90,0).
                    if (listObjectData[i].attach == PngPlacement.AttachPoint.none)
                    {
                        listObjectData[i].parentObject.transform.eulerAngles = listObjectData[i].rotation;
                    }
                    else
                    {
                        listObjectData[i].parentObject.transform.localEulerAngles = listObjectData[i].stopRotationVector + listObjectData[i].rotation;
                    }
                    // Runs after the drag and rotation steps, so the gravity arrow follows the
                    // parent's position for this frame.
                    listObjectData[i].arrowGravityObject_.transform.position = listObjectData[i].parentObject.transform.position;
                }

                if (goCurrentWaku != null)
                {
                    // iCurrentObject is used as a list index here, so it must be a valid index
                    // whenever bChangeCurrent is true.
                    if (bChangeCurrent)
                    {
                        goCurrentWaku.transform.parent = listObjectData[iCurrentObject].parentObject.transform;
                        // The frame is made slightly larger than the object's visual: a local
                        // scale of (1,1,1) becomes (1.02,1.02,1.02), so the frame encloses the
                        // object instead of overlapping it.
                        goCurrentWaku.transform.localScale = listObjectData[iCurrentObject].visualizeObject.transform.localScale + new Vector3(0.02f, 0.02f, 0.02f);
                        // Zeroing the local position and angles after reparenting centres the
                        // frame on the new parent and aligns it with the parent's axes.
                        goCurrentWaku.transform.localPosition = Vector3.zero;
                        goCurrentWaku.transform.localEulerAngles = Vector3.zero;
                        bChangeCurrent = false;
                    }

                }
            }
        }
    }
}
