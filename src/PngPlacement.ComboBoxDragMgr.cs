/*
 * Keeps per-maid attach point tables aligned with the current maid list, shows a preset popup
 * list, moves objects by mouse drag through a hidden proxy cube, and tracks the multi-selection
 * used for group alignment. MaidMgr matches maids by guid, so attach objects survive reordering,
 * and it destroys the objects of maids that are gone. ComboBox draws its rows in a GUI window and
 * closes when a row is picked or the mouse leaves the popup. Each DragMgr pairs a target with its
 * own proxy cube and publishes a static drag flag. AlignMgr.Update reads that flag to start and
 * stop moving the selected group together with the dragged one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;
using UnityInjector;
using UnityInjector.Attributes;
using System.Runtime;

namespace CM3D2.PngPlacement.Plugin
{
    public partial class PngPlacement : PluginBase
    {
        private partial class MaidMgr
        {
            /// <summary>
            /// Rebuilds the four parallel tables so that index i matches listMaid[i], carrying each
            /// old entry over by guid. Example: old guids [A,B] and current maids [B,C] give new
            /// tables [B's arrays, empty arrays for C] and bUse [false,true], so A's attach objects
            /// are destroyed.
            /// </summary>
            public void OnUpdateMaid()
            {
                int iSize = GetCount();
                List<string> listGuid = new List<string>();
                List<GameObject[]> listGo = new List<GameObject[]>();
                List<Transform[]> listTrs = new List<Transform[]>();
                List<Quaternion> listRot = new List<Quaternion>();
                for (int i = 0; i < iSize; ++i)
                {
                    listGuid.Add(GetGuid(listMaid[i]));
                    // Maids with no earlier entry get ATTACHPOINT_NUM null slots and a default
                    // Quaternion, which has all components zero rather than being the identity.
                    listGo.Add(new GameObject[PngPlacement.ATTACHPOINT_NUM]);
                    listTrs.Add(new Transform[PngPlacement.ATTACHPOINT_NUM]);
                    listRot.Add(new Quaternion());
                }
                // bUse is indexed by old table position and marks the old entries that some
                // current maid still claims.
                bool[] bUse = new bool[listGoAttachParent.Count];
                for (int i = 0; i < iSize; ++i)
                {
                    // IndexOf returns the first match, so two maids with the same guid would both
                    // take the same old arrays.
                    int index = listMaidGuid.IndexOf(listGuid[i]);
                    if (index >= 0)
                    {
                        listGo[i] = listGoAttachParent[index];
                        listTrs[i] = listTrsAttachParent[index];
                        listRot[i] = listHeadRotation[index];
                        bUse[index] = true;
                    }
                }

                // pm and em get the flags while the old tables and their objects still exist, so
                // bUse indices refer to the old order.
                PngPlacement.pm.OnUpdateMaid(bUse);
                PngPlacement.em.OnUpdateMaid(bUse);

                // Only unclaimed old entries lose their attach objects, and null slots are
                // skipped.
                for (int i = 0; i < bUse.Length; ++i)
                {
                    if (!bUse[i])
                    {
                        for (int e = 0; e < listGoAttachParent[i].Length; ++e)
                        {
                            if (listGoAttachParent[i][e] != null)
                                Destroy(listGoAttachParent[i][e]);
                        }
                    }
                }

                // The locals still hold the surviving arrays after these Clear calls, because the
                // lists hold references to them; the tables are then replaced with copies of the
                // locals.
                listMaidGuid.Clear();
                listGoAttachParent.Clear();
                listTrsAttachParent.Clear();
                listHeadRotation.Clear();

                listMaidGuid = new List<string>(listGuid);
                listGoAttachParent = new List<GameObject[]>(listGo);
                listTrsAttachParent = new List<Transform[]>(listTrs);
                listHeadRotation = new List<Quaternion>(listRot);
            }

            /// <summary>
            /// On a scene load, destroys every attach object and empties all tables, listMaid
            /// included, so the next OnUpdateMaid carries nothing over.
            /// </summary>
            public void OnLevelWasLoaded()
            {
                for (int i = 0; i < listGoAttachParent.Count; ++i)
                {
                    for (int e = 0; e < listGoAttachParent[i].Length; ++e)
                    {
                        if (listGoAttachParent[i][e] != null)
                            Destroy(listGoAttachParent[i][e]);
                    }
                }

                listGoAttachParent.Clear();
                listTrsAttachParent.Clear();
                listHeadRotation.Clear();
                listMaidGuid.Clear();
                listMaid.Clear();
            } 

            /// <summary>
            /// A maid counts as valid only when it exists, its head transform is set and it is
            /// visible.
            /// </summary>
            public static bool IsValid(Maid m) { return m != null && m.body0.trsHead != null && m.Visible; }
            /// <summary>
            /// A null maid yields an empty guid instead of an exception.
            /// </summary>
            public static string GetGuid(Maid m) { if (m == null) return string.Empty; return m.Param.status.guid; }
        }

        //ComboBox内容を動的に作ると重いので予め用意しておいて表示／非表示
        private class ComboBox
        {
            /// <summary>
            /// Popup area in screen coordinates. GuiFunc tests the mouse against it to close the
            /// list when the pointer leaves it.
            /// </summary>
            public Rect rect { get; set; }
            private Rect rectItem { get; set; }
            public bool show { get; private set; }
            private string[] sItems { get; set; }
            private GUIStyle gsSelectionGrid { get; set; }
            private GUIStyleState gssBlack { get; set; }
            private GUIStyleState gssWhite { get; set; }
            /// <summary>
            /// Called with the zero-based row index the user picked.
            /// </summary>
            public Action<int> func { get; private set; }
            private Texture2D texBlack { get; set; }

            /// <summary>
            /// The 1x1 opaque black texture is built once and reused as the row background by every
            /// later Set call.
            /// </summary>
            public ComboBox()
            {
                texBlack = new Texture2D(1, 1);
                texBlack.SetPixel(0, 0, new Color(0f, 0f, 0, 1f));
                texBlack.Apply();
            }

            /// <summary>
            /// Opens the popup with new items, font size i and callback f. rectItem keeps only the
            /// size because the grid is drawn in window-local coordinates, where the origin is the
            /// window's corner.
            /// </summary>
            public void Set(Rect r, string[] s, int i, Action<int> f)
            {
                rect = r;
                sItems = s;
                gsSelectionGrid = new GUIStyle();
                gsSelectionGrid.fontSize = i;
                gssBlack = new GUIStyleState();
                gssBlack.textColor = Color.white;
                gssBlack.background = texBlack;
                gssWhite = new GUIStyleState();
                gssWhite.textColor = Color.black;
                gssWhite.background = Texture2D.whiteTexture;
                // Rows are white on black and invert to black on white under the mouse.
                gsSelectionGrid.normal = gssBlack;
                gsSelectionGrid.hover = gssWhite;
                rectItem = new Rect(0, 0, rect.width, rect.height);
                func = f;
                show = true;
            }
            /// <summary>
            /// Window callback. Passing -1 as the selected index means no row is shown as selected,
            /// so any clicked row returns its index. The grid has one column, so items stack
            /// vertically.
            /// </summary>
            public void GuiFunc(int winId)
            {
                int index = GUI.SelectionGrid(rectItem, -1, sItems, 1, gsSelectionGrid);
                if (index >= 0)
                {
                    func(index);
                    show = false;
                }
                // Input.mousePosition has its origin at the bottom-left, while GUI rects use the
                // top-left, so y is flipped. For example, with a screen height of 1080 a mouse y
                // of 100 becomes 980.
                if (show && bResetMouseInput)
                {
                    Vector2 v2Mouse = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
                    if (!rect.Contains(v2Mouse)) show = false;
                }
            }

            //画面拡大のためのサイズ修正 ※OnGUI内だけで使用すること
            private int GetPix(int i)
            {
                // Scales by 60% of the width change from 1280. At 1920 wide the ratio is 1 + 0.5 *
                // 0.6 = 1.3, so GetPix(10) returns 13; at 1280 it returns i unchanged.
                float fWidthRatio = 1f + (Screen.width / 1280f - 1f) * 0.6f;
                return (int)(fWidthRatio * i);
            }
        }

        /// <summary>
        /// Call order: the constructor creates the proxy, StartDrag shows it and enables dragging,
        /// Drag(bool) on a mouse press decides whether a grab starts, Drag(int) runs each frame to
        /// move the objects or end the drag, and StopDrag hides the proxy again.
        /// </summary>
        private class DragMgr
        {
            /// <summary>
            /// Static, so it is shared by every instance: it holds the result of the latest Drag
            /// call of any manager, and AlignMgr.Update polls it.
            /// </summary>
            public static bool drag { get; private set; }
            public bool canDrag { get; private set; }
            public bool inDrag { get; private set; }
            private GameObject goChase { get; set; }
            public GameObject goDrag { get; private set; }
            private Vector3 v3Screen { get; set; }
            private Vector3 v3Offset { get; set; }
            private Action<int> OnDragEnd { get; set; }

            public static bool bDrag { get; set; }

            public DragMgr(GameObject go) { Init(go, null); }
            public DragMgr(GameObject go, Action<int> a) { Init(go, a); }
            private void Init(GameObject go, Action<int> a)
            {
                SetObject(go);
                OnDragEnd = a;
            }
            /// <summary>
            /// The finalizer destroys the proxy cube as well.
            /// </summary>
            ~DragMgr() { DeleteObject(); }

            //ドラッグ操作実体
            public bool Drag(bool bForceCollision)
            {
                // Press-time check. It stores the proxy's screen depth and the offset from the
                // mouse's world point, which Drag(int) reuses. With bForceCollision the grab
                // always starts.
                if (goChase == null || goDrag == null) return false;
                if (!canDrag) return false;
                inDrag = ChkObjectAndMouseOffsset(bForceCollision);
                drag = inDrag;
                return inDrag;
            }
            /// <summary>
            /// While a grab is active and the left button is held, both objects go to the mouse's
            /// world point at the stored depth plus the stored offset, so the grabbed point stays
            /// under the cursor. Otherwise OnDragEnd receives iArg, but only if a drag was in
            /// progress, and then both flags are cleared.
            /// </summary>
            public bool Drag(int iArg)
            {
                if (goChase == null || goDrag == null) return false;
                if (!canDrag) return false;
                if (inDrag && Input.GetMouseButton(0))
                {
                    Vector3 v3MousePos = new Vector3(Input.mousePosition.x, Input.mousePosition.y, v3Screen.z);
                    Vector3 v3Pos = Camera.main.ScreenToWorldPoint(v3MousePos) + v3Offset;
                    goDrag.transform.position = v3Pos;
                    goChase.transform.position = v3Pos;
                }
                else
                {
                    if (inDrag && OnDragEnd != null) OnDragEnd(iArg);
                    inDrag = false;
                    drag = false;
                }
                return inDrag;
            }

            //mouseはオブジェクトの中心かどうか
            private bool ChkObjectAndMouseOffsset(bool b)
            {
                // The z of the screen point is the camera depth. Reusing it keeps the converted
                // mouse position on the proxy's depth plane.
                v3Screen = Camera.main.WorldToScreenPoint(goDrag.transform.position);
                v3Offset = goDrag.transform.position - Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, v3Screen.z));

                if (b) return true;

                // The mouse must lie within half the proxy's x scale on both x and y, measured in
                // world units. After StartDrag the scale is 0.04, so fRange is 0.02; an offset of
                // (0.015, 0.03) fails on y.
                float fRange = goDrag.transform.lossyScale.x / 2;
                if (Mathf.Abs(v3Offset.x) > fRange || Mathf.Abs(v3Offset.y) > fRange) return false;
                return true;
            }

            //ドラッグ制御
            public void SetObject(GameObject go)
            {
                // A null object leaves the manager unchanged, and every later method then returns
                // early.
                if (go == null) return;
                goChase = go;
                // The proxy starts with zero scale and alpha 0, so it neither shows nor affects
                // hit tests until StartDrag.
                goDrag = GameObject.CreatePrimitive(PrimitiveType.Cube);
                goDrag.transform.position = goChase.transform.position;
                goDrag.transform.localScale = Vector3.zero; //パーティクルの大きさが違うと判定に影響するので隠しておく
                goDrag.GetComponent<Renderer>().material.color = new Color32(255, 192, 192, 00); //ブレンディングの関係上不透明度を0にしておく
            }
            public void StartDrag()
            {
                // Snaps the proxy onto the target, gives it its grab size and a visible alpha, and
                // allows Drag to act.
                if (goChase == null || goDrag == null) return;
                canDrag = true;
                goDrag.transform.position = goChase.transform.position;
                goDrag.transform.localScale = new Vector3(0.04f, 0.04f, 0.04f);
                goDrag.GetComponent<Renderer>().material.color = new Color32(255, 192, 192, 192);
            }
            public void StopDrag()
            {
                if (goChase == null || goDrag == null) return;
                canDrag = false;
                goDrag.transform.localScale = Vector3.zero;
                goDrag.GetComponent<Renderer>().material.color = new Color32(255, 192, 192, 0);
            }
            /// <summary>
            /// Unlike the other methods this has no null checks, so SetObject must already have
            /// succeeded.
            /// </summary>
            public void ChaseDragObj()
            {
                goDrag.transform.position = goChase.transform.position; //ドラッグ時以外はターゲットに常に追従(微妙に固定されるので）
            }
            public void DeleteObject()
            {
                if (goDrag != null) Destroy(goDrag);
            }
        }

        private partial class AlignMgr
        {
            /// <summary>
            /// Selected indices passed to em (listNumberE) and pm (listNumberP). bGuiModeParticle
            /// decides which list the panel works on.
            /// </summary>
            public List<int> listNumberP { get; set; }
            public List<int> listNumberE { get; set; }
            private XYZ xyzLastSortP { get; set; }
            private XYZ xyzLastSortE { get; set; }
            private bool bAscendingP { get; set; }
            private bool bAscendingE { get; set; }
            private Stack<Recent> UndoP { get; set; }
            private Stack<Recent> UndoE { get; set; }
            private Stack<Recent> RedoP { get; set; }
            private Stack<Recent> RedoE { get; set; }
            private Recent recentTmpP { get; set; }
            private Recent recentTmpE { get; set; }
            public bool show { get; private set; }
            /// <summary>
            /// Latch that makes the ChaseMultipleObjectSet calls run once when a drag starts and
            /// once when it ends, instead of every frame.
            /// </summary>
            private bool bDrag;
            public Rect rect { get; set; }
            public float fGuiHeight { get; private set; }
            private Vector2 v2ScrollView { get; set; }
            private bool bGuiModeParticle { get; set; }
            private bool bRClickSelect { get; set; }
            private float fMoveAmount { get; set; }
            private XYZ xyzReference { get; set; }
            private XYZ xyzSelectFilter { get; set; }
            private bool bRotate { get; set; }

            private GameObject goGizmo { get; set; }
            private GizmoRender gizmo { get; set; }
            // The parent each rotate target had before it joined the handle, such as a maid's attach point.
            private Dictionary<Transform, Transform> dicRotateParent = new Dictionary<Transform, Transform>();

            public AlignMgr(ComboBox _combo)
            {
                listNumberP = new List<int>();
                listNumberE = new List<int>();
                UndoP = new Stack<Recent>();
                UndoE = new Stack<Recent>();
                RedoP = new Stack<Recent>();
                RedoE = new Stack<Recent>();
                fMoveAmount = 0.002f;
                // Panel size is tied to the font size: GUI_WIDTH font sizes wide and 10 high. The
                // default step size fMoveAmount is 0.002, and right-click selection starts
                // enabled.
                rect = new Rect(0, 0, GUIMgr.fontSize * GUI_WIDTH, GUIMgr.fontSize * 10);
                bRClickSelect = true;
            }

            /// <summary>
            /// A negative iRClick means no right-click this frame. On the first frame DragMgr.drag
            /// is seen while the panel is shown, the active mode's list goes to its manager's
            /// ChaseMultipleObjectSet and the other manager gets null. While latched,
            /// ChaseMultipleObject runs each frame, even if the panel is hidden. Once the flag
            /// drops, both managers get null.
            /// </summary>
            public void Update(int iRClick, bool bParticle)
            {
                if (iRClick >= 0)
                {
                    if (show && bRClickSelect) Select(bParticle, iRClick);
                }
                if (show && DragMgr.drag)
                {
                    if (!bDrag)
                    {
                        bDrag = true;
                        if (bGuiModeParticle)
                        {
                            pm.ChaseMultipleObjectSet(null);
                            em.ChaseMultipleObjectSet(listNumberE);
                        }
                        else
                        {
                            pm.ChaseMultipleObjectSet(listNumberP);
                            em.ChaseMultipleObjectSet(null);
                        }
                    }
                }
                if (bDrag)
                {
                    if (bGuiModeParticle) em.ChaseMultipleObject(listNumberE);
                    else pm.ChaseMultipleObject(listNumberP);
                    if (!DragMgr.drag)
                    {
                        bDrag = false;
                        pm.ChaseMultipleObjectSet(null);
                        em.ChaseMultipleObjectSet(null);
                    }
                }
            }

            /// <summary>
            /// Turns the highlight of the active mode's selection on or off without changing either
            /// list.
            /// </summary>
            public void SwichShowHide(bool bShow)
            {
                if (bGuiModeParticle)
                {
                    for (int i = 0; i < listNumberE.Count; ++i)
                    {
                        em.SetShaderAlign(listNumberE[i], bShow);
                    }
                }
                else
                {
                    for (int i = 0; i < listNumberP.Count; ++i)
                    {
                        pm.SetShaderAlign(listNumberP[i], bShow);
                    }
                }
                UpdateRotate(bShow, bGuiModeParticle);
            }

            /// <summary>
            /// Highlights the chosen mode's list and un-highlights the other; both lists are kept.
            /// </summary>
            public void SwitchSelect(bool bParticle)
            {
                for (int i = 0; i < listNumberE.Count; ++i)
                {
                    em.SetShaderAlign(listNumberE[i], bParticle);
                }
                for (int i = 0; i < listNumberP.Count; ++i)
                {
                    pm.SetShaderAlign(listNumberP[i], !bParticle);
                }
                UpdateRotate(true, bParticle);
            }

            /// <summary>
            /// Toggles the clicked index, but only when bParticle matches the panel mode. A
            /// mismatched click changes no list but still refreshes rotation and clears recent
            /// history. Removal ignores the filter. Adding follows it: with XYZ.y only indices
            /// where GetAttachValid is true are admitted, with XYZ.z only those where it is false.
            /// A rejected add returns before UpdateRotate and ClearRecent.
            /// </summary>
            public void Select(bool bParticle, int iIndexClick)
            {
                if (iIndexClick >= 0)
                {
                    int index;
                    if (bParticle && bGuiModeParticle)
                    {
                        index = listNumberE.IndexOf(iIndexClick);
                        if (index >= 0)
                        {
                            listNumberE.RemoveAt(index);
                            em.SetShaderAlign(iIndexClick, false);
                        }
                        else
                        {
                            if (xyzSelectFilter == XYZ.y && !em.GetAttachValid(iIndexClick)) return;
                            if (xyzSelectFilter == XYZ.z && em.GetAttachValid(iIndexClick)) return;
                            listNumberE.Add(iIndexClick);
                            em.SetShaderAlign(iIndexClick, true);
                        }
                    }
                    else if (!bParticle && !bGuiModeParticle)
                    {
                        index = listNumberP.IndexOf(iIndexClick);
                        if (index >= 0)
                        {
                            listNumberP.RemoveAt(index);
                            pm.SetShaderAlign(iIndexClick, false);
                        }
                        else
                        {
                            if (xyzSelectFilter == XYZ.y && !pm.GetAttachValid(iIndexClick)) return;
                            if (xyzSelectFilter == XYZ.z && pm.GetAttachValid(iIndexClick)) return;
                            listNumberP.Add(iIndexClick);

                            pm.SetShaderAlign(iIndexClick, true);
                        }
                    }
                    UpdateRotate(true, bParticle);
                    ClearRecent(bParticle);
                }
            }

            /// <summary>
            /// Works as a toggle: a non-empty selection is cleared, and an empty one gets every
            /// index that passes the filter. Example: three items with filter XYZ.y and
            /// GetAttachValid true for 0 and 2 gives [0,2]. The target list is chosen by bParticle,
            /// not by the panel mode.
            /// </summary>
            private void SelectAll(bool bParticle)
            {
                if (bParticle)
                {
                    if (listNumberE.Count > 0)
                    {
                        for (int i = 0; i < listNumberE.Count; ++i)
                        {
                            em.SetShaderAlign(listNumberE[i], false);
                        }
                        listNumberE.Clear();
                    }
                    else
                    {
                        for (int i = 0; i < em.Count; ++i)
                        {
                            if (xyzSelectFilter == XYZ.y && !em.GetAttachValid(i)) continue;
                            if (xyzSelectFilter == XYZ.z && em.GetAttachValid(i)) continue;
                            listNumberE.Add(i);
                            em.SetShaderAlign(i, true);
                        }
                    }
                }
                else
                {
                    if (listNumberP.Count > 0)
                    {
                        for (int i = 0; i < listNumberP.Count; ++i)
                        {
                            pm.SetShaderAlign(listNumberP[i], false);
                        }
                        listNumberP.Clear();
                    }
                    else
                    {
                        for (int i = 0; i < pm.Count; ++i)
                        {
                            if (xyzSelectFilter == XYZ.y && !pm.GetAttachValid(i)) continue;
                            if (xyzSelectFilter == XYZ.z && pm.GetAttachValid(i)) continue;
                            listNumberP.Add(i);
                            pm.SetShaderAlign(i, true);
                        }
                    }
                }
                UpdateRotate(true, bParticle);
                ClearRecent(bParticle);
            }
        }
    }
}
