/*
 * Keeps a list of image objects placed in the scene, saves and reloads them as named sets in an
 * XML store, and moves and turns them every frame. SaveSet turns each entry into a dictionary of
 * strings under a GUID key. LoadSet clears the scene and rebuilds each entry through
 * Create(LoadData), which reads the same keys back. LoadAllSets refreshes the listGuid and
 * listName lists that OnLoadSet indexes into. Update and LateUpdate share iDragObject and
 * iCurrentObject. Objects fixed to the camera are dragged in LateUpdate, and all other objects are
 * dragged in Update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.Security.Cryptography;
using System.Reflection;
using UnityEngine;
using UnityInjector;
using UnityInjector.Attributes;

namespace CM3D2.PngPlacement.Plugin
{
    public partial class PngPlacement : PluginBase
    {
        #region PlacementMgr
        private partial class PlacementMgr
        {
            /// <summary>
            /// Writes every placed object as one item set under sGuid and returns false, writing
            /// nothing, when no objects exist. After saving it calls LoadAllSets so the set lists
            /// include the new or renamed entry.
            /// </summary>
            public bool SaveSet()
            {
                if (listObjectData.Count == 0) return false;
                // An unnamed set is named after the current number of saved sets, so with 3 sets
                // stored the new name is "3".
                if (sName == string.Empty)
                {
                    sName = listName.Count.ToString();
                }
                // A GUID is made only once per set, in the "N" format of 32 hex digits with no
                // hyphens. Later saves of the same set reuse sGuid as the key.
                if (sGuid == string.Empty)
                {
                    sGuid = Guid.NewGuid().ToString("N");
                }
                // Each dictionary key written here is read back under the same name in LoadSet, so
                // renaming a key here means renaming it there too.
                List<Dictionary<string, string>> listObj = new List<Dictionary<string, string>>();
                // PNGデータ
                for (int i = 0; i < listObjectData.Count; ++i)
                {
                    listObj.Add(new Dictionary<string, string>());

                    listObj[i].Add("enable", listObjectData[i].enable.ToString());
                    listObj[i].Add("name", listObjectData[i].parentObject.name);
                    // Unattached objects store their world position and attached objects store
                    // their local position. Create(LoadData) matches this by setting localPosition
                    // again after SetAttachPoint.
                    if (listObjectData[i].attach == AttachPoint.none)
                    {
                        listObj[i].Add("pos", listObjectData[i].parentObject.transform.position.x.ToString() +
                            "," + listObjectData[i].parentObject.transform.position.y.ToString() +
                            "," + listObjectData[i].parentObject.transform.position.z.ToString());
                    }
                    else
                    {
                        listObj[i].Add("pos", listObjectData[i].parentObject.transform.localPosition.x.ToString() +
                            "," + listObjectData[i].parentObject.transform.localPosition.y.ToString() +
                            "," + listObjectData[i].parentObject.transform.localPosition.z.ToString());
                    }
                    // The rotation field is saved, not the transform's angles, because Update
                    // rebuilds the angles each frame from this offset plus a facing rule.
                    listObj[i].Add("rotation", listObjectData[i].rotation.x.ToString() +
                        "," + listObjectData[i].rotation.y.ToString() +
                        "," + listObjectData[i].rotation.z.ToString());

                    listObj[i].Add("inversion", listObjectData[i].inversion.ToString());
                    listObj[i].Add("stoprotation", listObjectData[i].stopRotation.ToString());
                    listObj[i].Add("stoprotationv", listObjectData[i].stopRotationVector.x.ToString() +
                        "," + listObjectData[i].stopRotationVector.y.ToString() +
                        "," + listObjectData[i].stopRotationVector.z.ToString());
                    listObj[i].Add("scale", listObjectData[i].scale.ToString());
                    listObj[i].Add("scalemag", listObjectData[i].scaleMag.ToString());
                    // The shader is saved by the name ShaderMgr.GetName returns. LoadSet also
                    // accepts a number for this key and maps it by index.
                    listObj[i].Add("shader", ShaderMgr.GetName(listObjectData[i].shaderDisplay));
                    listObj[i].Add("rq", listObjectData[i].renderQueue.ToString());
                    // fixed camera
                    listObj[i].Add("fixcamera", listObjectData[i].fixedCamera.ToString());
                    listObj[i].Add("fixpos", listObjectData[i].fixedPos.x.ToString() +
                        "," + listObjectData[i].fixedPos.y.ToString() +
                        "," + listObjectData[i].fixedPos.z.ToString());
                    // attach
                    listObj[i].Add("attach", ((int)listObjectData[i].attach).ToString());
                    listObj[i].Add("attachrotation", listObjectData[i].attachRotation.ToString());

                    listObj[i].Add("maid", listObjectData[i].maid.ToString());
                    listObj[i].Add("brightness", listObjectData[i].brightness.ToString());
                    listObj[i].Add("primitive", listObjectData[i].primitive.ToString());
                    listObj[i].Add("primitivereferencex", listObjectData[i].primitiveReferenceX.ToString());
                    listObj[i].Add("scalez", listObjectData[i].scaleZ.ToString());
                    listObj[i].Add("squareuv", listObjectData[i].squareUV.ToString());
                    listObj[i].Add("color", listObjectData[i].color.r.ToString() +
                        "," + listObjectData[i].color.g.ToString() +
                        "," + listObjectData[i].color.b.ToString() +
                        "," + listObjectData[i].color.a.ToString());
                    // APNG
                    listObj[i].Add("apngspeed", listObjectData[i].apngAnm.speed.ToString());
                    listObj[i].Add("apngisfixedspeed", listObjectData[i].apngAnm.isFixedSpeed.ToString());
                }
                xml.SetItemSet("root//itemsets", sGuid, sName, listObj);
                xml.Save();
                LoadAllSets();
                return true;
            }
            /// <summary>
            /// Renames the set that sGuid points to in the store, then reloads the name list. The
            /// in-memory sName is changed only after the store has been saved.
            /// </summary>
            public void ChangeName(string _sName)
            {
                xml.SetVal("root//itemsets", sGuid, "name", _sName);
                xml.Save();
                LoadAllSets();
                sName = _sName;
            }
            /// <summary>
            /// Rebuilds listGuid and listName from the store as two lists that stay index-aligned.
            /// Entry i of listName is the display name of the set whose key is listGuid[i], which
            /// is what OnLoadSet relies on.
            /// </summary>
            public void LoadAllSets()
            {
                List<KeyValuePair<string, string>> itemsets = xml.GetAllItemSets("root//itemsets");
                listGuid.Clear();
                listName.Clear();
                for (int i = 0; i < itemsets.Count; ++i)
                {
                    listGuid.Add(itemsets[i].Key);
                    listName.Add(itemsets[i].Value);
                }
            }
            public void LoadSet(string _sGuid)
            {
                // The scene is cleared first, so loading replaces the current objects instead of
                // adding to them. Dragging and click selection are turned off.
                DeleteAll();
                enableDrag = false;
                enableClick = false;
                string sName;
                // GetItemSet returns the set's display name through an out parameter. A local with
                // the same name as the field holds it, so the field must be written through this.
                List<Dictionary<string, string>> itemset = xml.GetItemSet("root//itemsets", _sGuid, out sName);
                this.sName = sName;
                for (int i = 0; i < itemset.Count; ++i)
                {
                    // Each key is optional. A missing key, or a value that fails to parse, leaves
                    // the LoadData default in place, so older or partial sets still load.
                    var data = new LoadData();
                    string val;
                    bool bVal;
                    if (itemset[i].TryGetValue("enable", out val))
                    {
                        if (bool.TryParse(val, out bVal)) data.enable = bVal;
                    }
                    if (itemset[i].TryGetValue("name", out val)) data.name = val;
                    else data.name = listObjectData.Count.ToString();
                    if (itemset[i].TryGetValue("pos", out val))
                    {
                        data.pos = Helper.ConvertStringToVector3(val);
                    }
                    if (itemset[i].TryGetValue("rotation", out val))
                    {
                        data.rotation = Helper.ConvertStringToVector3(val);
                    }
                    if (itemset[i].TryGetValue("inversion", out val))
                    {
                        if (bool.TryParse(val, out bVal)) data.inversion = bVal;
                    }
                    if (itemset[i].TryGetValue("stoprotation", out val))
                    {
                        if (bool.TryParse(val, out bVal)) data.stoprotation = bVal;
                    }
                    if (itemset[i].TryGetValue("stoprotationv", out val))
                    {
                        data.stoprotationv = Helper.ConvertStringToVector3(val);
                    }
                    float fVal;
                    if (itemset[i].TryGetValue("scale", out val))
                    {
                        if (float.TryParse(val, out fVal)) data.scale = fVal;
                    }
                    int iVal;
                    if (itemset[i].TryGetValue("scalemag", out val))
                    {
                        if (int.TryParse(val, out iVal)) data.scalemag = iVal;
                    }
                    if (itemset[i].TryGetValue("rq", out val))
                    {
                        if (int.TryParse(val, out iVal)) data.rq = iVal;
                    }
                    if (itemset[i].TryGetValue("fixcamera", out val))
                    {
                        if (bool.TryParse(val, out bVal)) data.fixcamera = bVal;
                    }
                    if (itemset[i].TryGetValue("fixpos", out val))
                    {
                        data.fixpos = Helper.ConvertStringToVector3(val);
                    }
                    if (itemset[i].TryGetValue("attach", out val))
                    {
                        if (int.TryParse(val, out iVal))
                        {
                            if (Enum.IsDefined(typeof(AttachPoint), iVal)) data.attach = (AttachPoint)iVal;
                        }
                    }
                    if (itemset[i].TryGetValue("attachrotation", out val))
                    {
                        if (bool.TryParse(val, out bVal)) data.attachrotation = bVal;
                    }
                    byte bVal2;
                    if (itemset[i].TryGetValue("brightness", out val))
                    {
                        if (byte.TryParse(val, out bVal2)) data.brightness = bVal2;
                    }
                    // primitive is parsed before shader because the numeric shader mapping below
                    // depends on it.
                    if (itemset[i].TryGetValue("primitive", out val))
                    {
                        if (int.TryParse(val, out iVal)) data.primitive = iVal;
                    }
                    if (itemset[i].TryGetValue("shader", out val))
                    {
                        // A numeric shader value is mapped by index into ShaderMgr.names. With
                        // primitive 0 the index is used as is. For other primitives, 3 maps to
                        // index 6 and any other n maps to n + 4, so "1" becomes index 5. A value
                        // that does not parse is taken as a shader name as it stands.
                        if (int.TryParse(val, out iVal))
                        {
                            if (data.primitive == 0)
                            {
                                data.shader = ShaderMgr.names[iVal];
                            }
                            else
                            {
                                if (iVal == 3) data.shader = ShaderMgr.names[6];
                                else data.shader = ShaderMgr.names[iVal + 4];
                            }
                        }
                        else
                        {
                            data.shader = val;
                        }
                    }
                    if (itemset[i].TryGetValue("scalez", out val))
                    {
                        if (float.TryParse(val, out fVal)) data.scalez = fVal;
                    }
                    if (itemset[i].TryGetValue("primitivereferencex", out val))
                    {
                        if (bool.TryParse(val, out bVal)) data.primitivereferencex = bVal;
                    }
                    if (itemset[i].TryGetValue("maid", out val))
                    {
                        if (int.TryParse(val, out iVal)) data.maid = iVal;
                    }
                    if (itemset[i].TryGetValue("color", out val))
                    {
                        data.color = Helper.ConvertStringToColor32(val);
                    }
                    if (itemset[i].TryGetValue("squareuv", out val))
                    {
                        if (bool.TryParse(val, out bVal)) data.squareuv = bVal;
                    }
                    if (itemset[i].TryGetValue("apngspeed", out val))
                    {
                        if (float.TryParse(val, out fVal)) data.apngspeed = fVal;
                    }
                    if (itemset[i].TryGetValue("apngisfixedspeed", out val))
                    {
                        if (bool.TryParse(val, out bVal)) data.apngisfixedspeed = bVal;
                    }
                    // If Create returns false (no valid maid or no texture), the entry is skipped
                    // and the loop goes on.
                    Create(data);
                }
                // The first loaded object becomes current, or -1 when nothing was created, before
                // ChangeCurrentObject runs.
                if (listObjectData.Count == 0) iCurrentObject = -1;
                else iCurrentObject = 0;
                ChangeCurrentObject();
            }
            /// <summary>
            /// Looks up the set's key by its position in the lists LoadAllSets built. An index
            /// outside the list does nothing, and a valid one also makes that set the target of
            /// later SaveSet and DeleteSet calls.
            /// </summary>
            public void OnLoadSet(int iNum)
            {
                if (iNum < 0 || iNum >= listGuid.Count) return;
                sGuid = listGuid[iNum];
                LoadSet(sGuid);
            }
            /// <summary>
            /// Removes the current set from the store and reloads the lists. Objects already in the
            /// scene stay. Clearing sGuid and sName makes the next SaveSet create a new set with a
            /// fresh key and default name.
            /// </summary>
            public void DeleteSet()
            {
                if (sGuid == string.Empty) return;
                xml.DeleteItemSet("root//itemsets", sGuid);
                xml.Save();
                LoadAllSets();
                sGuid = string.Empty;
                sName = string.Empty;
            }
            /// <summary>
            /// iClick is the index of the clicked object for this frame, or negative when nothing
            /// was clicked. The drag target is kept until the left mouse button is released.
            /// </summary>
            public void Update(int iClick)
            {
                // ドラッグ制御
                if (iClick >= 0)
                {
                    iDragObject = iClick;
                    // The clicked object becomes current only while enableClick is set, which
                    // LoadSet turns off.
                    if (enableClick) ChangeCurrentObject(iClick);
                }
                if (Input.GetMouseButtonUp(0))
                {
                    iDragObject = -1;
                }

                //回転
                for (int i = listObjectData.Count - 1; i >= 0; --i)
                {
                    if (!listObjectData[i].enable) continue;
                    // Objects not fixed to the camera are dragged here. Objects fixed to the
                    // camera are handled in LateUpdate, which runs after Update, so their
                    // screen-based position uses the camera after it has moved this frame.
                    if (!listObjectData[i].fixedCamera)
                    {
                        if (i == iDragObject && !listObjectData[i].dragMgr.inDrag)
                            listObjectData[i].dragMgr.Drag(iDragObject == i && listObjectData[i].primitive != 0);
                        else if (listObjectData[i].dragMgr.inDrag)
                            listObjectData[i].dragMgr.Drag(i);
                        else
                            listObjectData[i].dragMgr.ChaseDragObj();
                    }
                    Vector3 v;
                    // Turning rules in order of priority. An attached object either turns toward
                    // the camera or keeps local angles of stopRotationVector + rotation relative
                    // to its parent. A camera-fixed object faces against the camera's forward. A
                    // stopped object uses world angles of stopRotationVector + rotation. Any other
                    // object turns toward the camera. Each rule then applies the rotation offset.
                    if (listObjectData[i].attach != AttachPoint.none)
                    {
                        if (listObjectData[i].attachRotation)
                        {
                            // Setting the look target's height to the object's own height keeps
                            // the object upright, turning it only about the vertical axis.
                            v = trsCamera.position;
                            v.y = listObjectData[i].parentObject.transform.position.y;
                            listObjectData[i].parentObject.transform.LookAt(v);
                            listObjectData[i].parentObject.transform.Rotate(listObjectData[i].rotation);
                        }
                        else
                        {
                            listObjectData[i].parentObject.transform.localEulerAngles = listObjectData[i].stopRotationVector +
                                listObjectData[i].rotation;
                        }
                    }
                    else if (listObjectData[i].fixedCamera)
                    {
                        listObjectData[i].parentObject.transform.forward = -trsCamera.forward;
                        listObjectData[i].parentObject.transform.Rotate(listObjectData[i].rotation);
                    }
                    else if (listObjectData[i].stopRotation)
                    {
                        listObjectData[i].parentObject.transform.eulerAngles = listObjectData[i].stopRotationVector +
                            listObjectData[i].rotation;
                    }
                    else
                    {
                        v = trsCamera.position;
                        v.y = listObjectData[i].parentObject.transform.position.y;
                        listObjectData[i].parentObject.transform.LookAt(v);
                        listObjectData[i].parentObject.transform.Rotate(listObjectData[i].rotation);
                    }
                    // APNG
                    if (listObjectData[i].apng != null)
                    {
                        PngAnime(i);
                    }
                }
                //選択中のワク
                if (goCurrentWaku != null)
                {
                    // The frame is placed again only after bChangeCurrent is set, and then once
                    // per change, not every frame.
                    if (bChangeCurrent)
                    {
                        goCurrentWaku.transform.parent = listObjectData[iCurrentObject].parentObject.transform;
                        // The frame is sized to the current image's scale plus 0.02 on each axis,
                        // so it shows just outside the image's edges.
                        goCurrentWaku.transform.localScale = listObjectData[iCurrentObject].pngObject.transform.localScale + new Vector3(0.02f, 0.02f, 0.02f);
                        goCurrentWaku.transform.localPosition = Vector3.zero;
                        // The 180-degree yaw matches the turn that both Create overloads give
                        // primitive 0 images, so the frame faces the same way as the image.
                        if (listObjectData[iCurrentObject].primitive == 0)
                            goCurrentWaku.transform.localEulerAngles = new Vector3(0, 180, 0);
                        else
                            goCurrentWaku.transform.localEulerAngles = Vector3.zero;
                        bChangeCurrent = false;
                    }
                }
            }
            /// <summary>
            /// Drags objects fixed to the camera, the counterpart of the Update loop, which skips
            /// them.
            /// </summary>
            public void LateUpdate()
            {
                // ドラッグ制御
                for (int i = listObjectData.Count - 1; i >= 0; --i)
                {
                    if (!listObjectData[i].enable) continue;
                    if (listObjectData[i].fixedCamera)
                    {
                        if (i == iDragObject && !listObjectData[i].dragMgr.inDrag)
                            listObjectData[i].dragMgr.Drag(iDragObject == i && listObjectData[i].primitive != 0);
                        else if (listObjectData[i].dragMgr.inDrag)
                            listObjectData[i].dragMgr.Drag(i);
                        else
                        {
                            // When not being dragged, the object is held at fixedPos, which
                            // ScreenToWorldPoint reads as a screen position, so it stays at the
                            // same place on screen as the camera moves.
                            listObjectData[i].parentObject.transform.position = Camera.main.ScreenToWorldPoint(listObjectData[i].fixedPos);
                            listObjectData[i].dragMgr.ChaseDragObj();
                        }
                    }
                }
            }
            /// <summary>
            /// bCheck[i] false means maid index i is no longer present, and every object whose maid
            /// field equals i is deleted. Objects with maid -1 never match because i starts at 0.
            /// </summary>
            public void OnUpdateMaid(bool[] bCheck)
            {
                for (int i = 0; i < bCheck.Length; ++i)
                {
                    if (!bCheck[i])
                    {
                        // Walks j downward, so if Delete removes the entry, the indices not yet
                        // visited stay valid.
                        for (int j = listObjectData.Count - 1; j >= 0; --j)
                        {
                            if (listObjectData[j].maid == i) Delete(j);
                        }
                    }
                }
            }
            /// <summary>
            /// Matches against the child image object (pngObject), not the parent, so it suits the
            /// object returned by a click hit. Returns -1 for null or no match.
            /// </summary>
            public int IndexOf(GameObject go)
            {
                if (go != null)
                {
                    for (int i = 0; i < listObjectData.Count; ++i)
                    {
                        if (listObjectData[i].pngObject == go) return i;
                    }
                }
                return -1;
            }
            /// <summary>
            /// Returns Vector3.zero when the list is empty or the index is past the end, instead of
            /// throwing.
            /// </summary>
            public Vector3 GetPosition(int iTarget)
            {
                if (listObjectData.Count == 0 || iTarget >= listObjectData.Count) return Vector3.zero;
                return listObjectData[iTarget].parentObject.transform.position;
            }
            /// <summary>
            /// Records the offset of each selected object from the current object, in list order
            /// and skipping the current one. Nothing is recorded unless at least 2 objects are
            /// selected and one of them is current.
            /// </summary>
            public void ChaseMultipleObjectSet(List<int> listSelected)
            {
                if (listObjectData.Count == 0) return;
                listChaseMultipleObjectDistance.Clear();
                // The offset list is cleared before this guard, so a failed setup leaves it empty
                // and ChaseMultipleObject then does nothing.
                if (listSelected == null || !listSelected.Contains(iCurrentObject) || listSelected.Count < 2) return;
                Vector3 v = listObjectData[iCurrentObject].parentObject.transform.position;
                for (int i = 0; i < listSelected.Count; ++i)
                {
                    if (listSelected[i] == iCurrentObject) continue;
                    listChaseMultipleObjectDistance.Add(listObjectData[listSelected[i]].parentObject.transform.position - v);
                }
            }
            /// <summary>
            /// Moves every selected object to the current object's position plus its stored offset,
            /// so the group moves together. listSelected must have the same contents and order as
            /// in ChaseMultipleObjectSet, because j takes the offsets in that order. For example,
            /// offsets (1,0,0) and (0,2,0) with the current object at (5,0,5) put the two others at
            /// (6,0,5) and (5,2,5).
            /// </summary>
            public void ChaseMultipleObject(List<int> listSelected)
            {
                if (listObjectData.Count == 0 || listChaseMultipleObjectDistance.Count < 1) return;
                Vector3 v = listObjectData[iCurrentObject].parentObject.transform.position;
                for (int i = 0, j = 0; i < listSelected.Count; ++i)
                {
                    if (listSelected[i] == iCurrentObject) continue;
                    listObjectData[listSelected[i]].parentObject.transform.position = v + listChaseMultipleObjectDistance[j++];
                }
            }

            /// <summary>
            /// Builds the selection frame again as a plane with the frame texture and parents it to
            /// the current object. Setting bChangeCurrent lets the next Update size and place it.
            /// </summary>
            public void CreateCurrentObjectWaku()
            {
                if (listObjectData.Count == 0) return;
                if (goCurrentWaku != null) UnityEngine.Object.Destroy(goCurrentWaku);
                goCurrentWaku = GameObject.CreatePrimitive(PrimitiveType.Plane);
                goCurrentWaku.GetComponent<Renderer>().material = new Material(ShaderMgr.GetShaderByName("unlite"));
                // Render queue 5010 is above the 3200 that new images get, so the frame is drawn
                // after them.
                goCurrentWaku.GetComponent<Renderer>().material.renderQueue = 5010;
                goCurrentWaku.GetComponent<Renderer>().material.mainTexture = ImageMgr.texWaku;
                goCurrentWaku.transform.Rotate(new Vector3(0, 180, 0));
                goCurrentWaku.transform.parent = listObjectData[iCurrentObject].parentObject.transform;
                bChangeCurrent = true;
            }

            // Transform配下の全てのTransformを返す（再帰）
            public List<Transform> GetChildTransform(Transform trs)
            {
                var children = new List<Transform>();
                foreach (Transform child in trs)
                {
                    children.Add(child);
                    children.AddRange(GetChildTransform(child));
                }
                return children;
            }

            /// <summary>
            /// Places a new object from the selected texture and the current settings, about 0.3
            /// above the maid's head. If no valid maid exists it asks for a maid update and creates
            /// nothing.
            /// </summary>
            public void Create()
            {
                Maid maid = mm.GetMaid();
                if (!MaidMgr.IsValid(maid))
                {
                    mm.RequestUpdate();
                    return;
                }

                Vector3 pos = maid.body0.trsHead.position + new Vector3(0f, 0.3f, 0f);
                // The empty parent carries position, turning and overall scale, and the child
                // primitive carries the texture. Update and the drag helper work on the parent.
                GameObject objOnMaid = new GameObject();
                objOnMaid.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
                objOnMaid.name = im.GetTextureFilename();
                // A shader that cannot be found by its display name falls back to the first name
                // in ShaderMgr.names.
                GameObject objTex = GameObject.CreatePrimitive((PrimitiveType)ConvertPrimitive(iPrimitive, true));
                Shader shader = ShaderMgr.GetShaderByDisplay(pm.sShaderDispName);
                if (shader == null) shader = ShaderMgr.GetShaderByName(ShaderMgr.names[0]);
                Material mat = new Material(shader);
                objTex.GetComponent<Renderer>().material = mat;
                mat.renderQueue = 3200;

                // APNG用リソース
                PNG.APNG apng = im.GetAPNG();
                PNG.APNGAnmData apngAnm = new PNG.APNGAnmData(apng);

                // テクスチャ
                Texture2D tex = im.GetTexture();
                // An APNG shows its first frame until PngAnime advances it. Clamp stops the
                // texture's edges from repeating at the borders.
                if (apng == null) mat.mainTexture = tex;
                else mat.mainTexture = apng.texs[0];
                mat.mainTexture.wrapMode = TextureWrapMode.Clamp;
                int width = mat.mainTexture.width;
                int height = mat.mainTexture.height;
                // トランスフォーム
                float fScalx = width * 0.001f;
                float fScaly = height * 0.001f;
                // For primitive 1 with square UVs, x and z are divided by 6 and the mesh gets the
                // v2SquareUV coordinates. For primitive 2 with square UVs, a copy of
                // meshMyCylinder replaces the mesh, and the scale is not reduced.
                if (iPrimitive == 1 && bSquareUV)
                {
                    objTex.transform.localScale = new Vector3(fScalx / 6f, fScaly, fScalx / 6f);
                    MeshFilter mf = objTex.GetComponent<MeshFilter>();
                    if (mf != null) mf.mesh.uv = v2SquareUV;
                }
                else
                {
                    if (iPrimitive == 2 && bSquareUV)
                    {
                        MeshFilter mf = objTex.GetComponent<MeshFilter>();
                        if (mf != null) mf.mesh = UnityEngine.Object.Instantiate(meshMyCylinder);
                    }
                    objTex.transform.localScale = new Vector3(fScalx, fScaly, fScalx);
                }
                // Primitive 0 is turned 180 degrees, and the selection frame in Update uses the
                // same turn.
                if (iPrimitive == 0) objTex.transform.Rotate(new Vector3(0, 180, 0));
                objTex.name = PLUGIN_NAME + "_Drag";
                objTex.layer = 31;
                objTex.transform.parent = objOnMaid.transform;
                // 丸ごとの原点
                objOnMaid.transform.position = pos;
                // テクスチャの色
                Color32 c = Color.white;
                mat.SetColor("_Color", c);
                // The emission is set to half the colour only for a non-zero primitive when both
                // lighting flags are on. White gives an emission of (127,127,127).
                if (iPrimitive != 0 && bAffectedLight && bAdditionalShader)
                {
                    Color32 ec = new Color32((byte)(c.r / 2), (byte)(c.g / 2), (byte)(c.b / 2), c.a);
                    mat.SetColor("_Emission", ec);
                }
                // データ格納
                var pod = new PngObjectData
                {
                    parentObject = objOnMaid,
                    pngMaterial = mat,
                    dragMgr = new DragMgr(objOnMaid, (i) => { OnDragEnd(i); }),
                    pngObject = objTex,
                    enable = true,
                    rotation = Vector3.zero,
                    stopRotationVector = Vector3.zero,
                    stopRotation = false,
                    inversion = false,
                    scale = 1f,
                    scaleMag = 1,
                    renderQueue = 3200,
                    fixedCamera = false,
                    fixedPos = Vector3.zero,
                    attach = AttachPoint.none,
                    attachRotation = false,
                    brightness = 255,
                    color = Color.white,
                    primitive = iPrimitive,
                    scaleZ = 1f,
                    primitiveReferenceX = true,
                    squareUV = bSquareUV,
                    maid = -1,
                    // リロード用
                    texThumb_ = tex,
                    shaderDisplay = pm.sShaderDispName,
                    // APNG
                    apng = apng,
                    apngAnm = apngAnm,
                };
                listObjectData.Add(pod);
                // The new object becomes current at once, and ChangeCurrentObject is called to
                // match.
                iCurrentObject = listObjectData.Count - 1;
                ChangeCurrentObject();
            }
            /// <summary>
            /// Rebuilds one saved object from LoadData. It returns false without creating anything
            /// when no valid maid exists or no texture is found under data.name. LoadSet is its
            /// only caller shown.
            /// </summary>
            private bool Create(LoadData data)
            {
                Maid maid = mm.GetMaid();
                if (!MaidMgr.IsValid(maid))
                {
                    mm.RequestUpdate();
                    return false;
                }

                // APNG用リソース
                PNG.APNG apng = im.GetAPNG(data.name);
                PNG.APNGAnmData apngAnm = new PNG.APNGAnmData(apng);
                apngAnm.speed = data.apngspeed;
                apngAnm.isFixedSpeed = data.apngisfixedspeed;

                Texture2D tex = im.GetTexture(data.name);
                if (tex == null) return false;
                GameObject objOnMaid = new GameObject();
                objOnMaid.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
                objOnMaid.name = data.name;
                GameObject objTex = GameObject.CreatePrimitive((PrimitiveType)ConvertPrimitive(data.primitive, true));

                // When the saved shader name is not found, the primitive keeps its default
                // material, which is then used as is.
                Shader shader = ShaderMgr.GetShaderByName(data.shader);
                if (shader != null) objTex.GetComponent<Renderer>().material = new Material(shader);
                Material mat = objTex.GetComponent<Renderer>().material;
                mat.renderQueue = data.rq;
                // テクスチャ
                if (apng == null) mat.mainTexture = tex;
                else mat.mainTexture = apng.texs[0];
                if (mat.mainTexture != null) mat.mainTexture.wrapMode = TextureWrapMode.Clamp;
                int width = mat.mainTexture.width;
                int height = mat.mainTexture.height;
                // トランスフォーム
                float fScalex = width * 0.001f;
                float fScaley = height * 0.001f;
                if (data.primitive == 1 && data.squareuv)
                {
                    fScalex /= 6f;
                    MeshFilter mf = objTex.GetComponent<MeshFilter>();
                    if (mf != null) mf.mesh.uv = v2SquareUV;
                }
                else
                {
                    if (data.primitive == 2 && data.squareuv)
                    {
                        MeshFilter mf = objTex.GetComponent<MeshFilter>();
                        if (mf != null) mf.mesh = UnityEngine.Object.Instantiate(meshMyCylinder);
                    }
                }
                // z depth follows the x or y scale times scalez. With width 600, height 300,
                // primitive 1 with square UVs, x as reference and scalez 1, the scale is (0.1,
                // 0.3, 0.1).
                float fScalez;
                if (data.primitivereferencex) fScalez = fScalex * data.scalez;
                else fScalez = fScaley * data.scalez;
                objTex.transform.localScale = new Vector3(fScalex, fScaley, fScalez);
                if (data.primitive == 0) objTex.transform.Rotate(new Vector3(0, 180, 0));
                objTex.name = PLUGIN_NAME + "_Drag";
                objTex.layer = 31;
                objTex.transform.parent = objOnMaid.transform;
                // The saved position is applied as a world position here. For attached objects it
                // is replaced further down.
                objOnMaid.transform.position = data.pos;
                objOnMaid.SetActive(data.enable);
                objOnMaid.transform.Rotate(data.rotation);
                // Overall size is scale × scalemag × 0.1, and inversion flips x. Scale 1.5 with
                // scalemag 2 gives 0.3, and with inversion the scale is (-0.3, 0.3, 0.3).
                float fScale = data.scale * data.scalemag * 0.1f;
                fScalex = fScale * (data.inversion ? -1 : 1);
                objOnMaid.transform.localScale = new Vector3(fScalex, fScale, fScale);
                Color32 c = data.color;
                // Each colour channel is scaled by brightness / 255 in integer arithmetic. Red 200
                // at brightness 128 gives 25600 / 255 = 100. Alpha is unchanged.
                c = new Color32((byte)(c.r * data.brightness / 255), (byte)(c.g * data.brightness / 255), (byte)(c.b * data.brightness / 255), c.a);
                mat.SetColor("_Color", c);
                // On load, emission depends only on the shader name, not on the lighting flags
                // Create() checks.
                if (data.shader == "lite3d2")
                {
                    Color32 ec = new Color32((byte)(c.r / 2), (byte)(c.g / 2), (byte)(c.b / 2), c.a);
                    mat.SetColor("_Emission", ec);
                }
                var pod = new PngObjectData
                {
                    parentObject = objOnMaid,
                    pngMaterial = mat,
                    dragMgr = new DragMgr(objOnMaid, (i) => { OnDragEnd(i); }),
                    pngObject = objTex,
                    enable = data.enable,
                    rotation = data.rotation,
                    stopRotationVector = data.stoprotationv,
                    stopRotation = data.stoprotation,
                    inversion = data.inversion,
                    scale = data.scale,
                    scaleMag = data.scalemag,
                    renderQueue = data.rq,
                    fixedCamera = data.fixcamera,
                    fixedPos = data.fixpos,
                    attach = data.attach,
                    attachRotation = data.attachrotation,
                    brightness = data.brightness,
                    color = data.color,
                    primitive = data.primitive,
                    scaleZ = data.scalez,
                    primitiveReferenceX = data.primitivereferencex,
                    squareUV = data.squareuv,
                    maid = data.maid,
                    // リロード用
                    texThumb_ = tex,
                    shaderDisplay = ShaderMgr.GetDisplay(data.shader),
                    // APNG
                    apng = apng,
                    apngAnm = apngAnm,
                };
                // The entry must be in the list before SetAttachPoint, which is given its index,
                // Count - 1.
                listObjectData.Add(pod);
                if (data.attach != AttachPoint.none)
                {
                    // World position and angles are reset before attaching. After that, the saved
                    // local position is applied relative to the new parent, matching what SaveSet
                    // stored for attached objects.
                    objOnMaid.transform.position = Vector3.zero;
                    objOnMaid.transform.eulerAngles = Vector3.zero;
                    SetAttachPoint(data.attach, listObjectData.Count - 1, data.maid);
                    objOnMaid.transform.localPosition = data.pos;
                    // stopRotationVector is set again after SetAttachPoint, so the saved value is
                    // the one the entry keeps.
                    listObjectData[listObjectData.Count - 1].stopRotationVector = data.stoprotationv;
                }
                return true;
            }

            /// <summary>
            /// Duplicates the current object by passing iCurrentObject to the overload that takes
            /// an index.
            /// </summary>
            public void Duplicate()
            {
                Duplicate(iCurrentObject);
            }

        }
        #endregion
    }
}
