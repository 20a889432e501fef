/*
 * Moves the selected placed objects and keeps an undo and redo history of their positions. The
 * bParticle flag chooses between two independent sets of selection lists and history stacks. Each
 * operation first turns a list of selection indices into parallel lists of transforms, objects and
 * guids. Align and Distribute move those transforms, then push the positions they had before onto
 * the undo stack. Undo and Redo move position snapshots between the stacks and match them back to
 * objects by guid, so a change in selection order does not matter. The rotate gizmo parents the
 * selection to one temporary object, remembers each original parent, and records a snapshot when
 * it is hidden.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityInjector;

namespace CM3D2.PngPlacement.Plugin
{
    //コンパイルに必要なdll
    //UnityInjector.dll, mscorlib.dll, UnityEngine.dll, System.Core.dll, System.dll, Assembly-CSharp.dll, System.Xml.dll, System.Drawing.dll
    public partial class PngPlacement : PluginBase
    {
        partial class AlignMgr
        {
            /// <summary>
            /// 並び替え前のインデックスを指定して削除してください
            /// </summary>
            /// <param name="iTarget">GetArrayIndexの戻り値</param>
            /// <param name="bParticle"></param>
            public void Delete(int iTarget, bool bParticle)
            {
                // Removes every occurrence of iTarget from the chosen selection list and lowers
                // each index above it by one, so the list stays in step with an array that has
                // lost one slot. Example: list {2,5,7} with iTarget 5 becomes {2,6}.
                int iNumber;
                if (bParticle)
                {
                    iNumber = listNumberE.IndexOf(iTarget);
                    // Walking from the end lets RemoveAt drop an item without skipping the one
                    // that slides into its place.
                    for (int i = listNumberE.Count - 1; i >= 0; i--)
                    {
                        //削除コードに該当する値が含まれていたら削除
                        if (listNumberE[i] == iTarget)
                        {
                            listNumberE.RemoveAt(i);
                        }
                        //要素番号を調整
                        else if (listNumberE[i] > iTarget)
                        {
                            listNumberE[i]--;
                        }
                    }
                }
                else
                {
                    iNumber = listNumberP.IndexOf(iTarget);
                    // Same removal and renumbering as above, on the other selection list.
                    for (int i = listNumberP.Count - 1; i >= 0; i--)
                    {
                        //削除コードに該当する値が含まれていたら削除
                        if (listNumberP[i] == iTarget)
                        {
                            listNumberP.RemoveAt(i);
                        }
                        //要素番号を調整
                        else if (listNumberP[i] > iTarget)
                        {
                            listNumberP[i]--;
                        }
                    }
                }
            }

            bool GetSelectedGameObject(bool bParticle, ref List<GameObject> listGo, ref List<Transform> listTrs, ref List<string> listGuid)
            {
                // The ref arguments are replaced with new lists here, so whatever the caller
                // passed in is discarded. The three lists come back in step: entry i of each
                // describes the same object.
                listTrs = new List<Transform>();
                listGo = new List<GameObject>();
                listGuid = new List<string>();

                GameObject go;
                if (bParticle)
                {
                    foreach(var iTarget in listNumberE)
                    {
                        // Indices whose lookup yields null are skipped, so the result can be
                        // shorter than the selection list, and its positions need not match the
                        // selection list's positions.
                        go = em.GetGameObject(iTarget);
                        if(go != null)
                        {
                            listTrs.Add(go.transform);
                            listGo.Add(go);
                            listGuid.Add(em.GetGuid(iTarget));
                        }
                    }
                }
                else
                {
                    foreach (var iTarget in listNumberP)
                    {
                        go = pm.GetGameObject(iTarget);
                        if (go != null)
                        {
                            listTrs.Add(go.transform);
                            listGo.Add(go);
                            listGuid.Add(pm.GetGuid(iTarget));
                        }
                    }
                }
                // True only for two or more objects. Align, Distribute and the rotate gizmo bail
                // out on a single object, while AddRecent, Undo and Redo ignore the result and
                // still use the lists.
                return listTrs.Count > 1;
            }
            //今選択しているPlacementの最低座標と最大座標を返します。
            Vector3[] GetPositionLowAndHigh(List<Transform> listTrs)
            {
                // Index 0 gets the component-wise minimum and index 1 the component-wise maximum,
                // so the two are the corners of an axis-aligned box around all positions. A null
                // or empty list yields two zero vectors.
                Vector3[] v3 = new Vector3[2];
                if (listTrs == null || listTrs.Count == 0) return v3;
                v3[0] = v3[1] = listTrs[0].position;

                // With one transform, both corners are its own position.
                if (listTrs.Count < 2) return v3;
                for (int i = 1; i < listTrs.Count; i++)
                {
                    // Example: positions (1,5,0) and (3,2,4) give low (1,2,0) and high (3,5,4).
                    // Each axis is taken on its own, so a corner need not be any object's
                    // position.
                    v3[0].x = Mathf.Min(v3[0].x, listTrs[i].position.x);
                    v3[0].y = Mathf.Min(v3[0].y, listTrs[i].position.y);
                    v3[0].z = Mathf.Min(v3[0].z, listTrs[i].position.z);
                    v3[1].x = Mathf.Max(v3[1].x, listTrs[i].position.x);
                    v3[1].y = Mathf.Max(v3[1].y, listTrs[i].position.y);
                    v3[1].z = Mathf.Max(v3[1].z, listTrs[i].position.z);
                }
                return v3;
            }

            void Align(bool bParticle, XYZ xyz)
            {
                // These empty lists only satisfy the ref parameters; GetSelectedGameObject
                // replaces them.
                List<Transform> listTrs = new List<Transform>();
                List<GameObject> listGo = new List<GameObject>();
                List<string> listGuid = new List<string>();
                // With fewer than two objects there is nothing to line up, so nothing moves and no
                // history entry is made.
                if (!GetSelectedGameObject(bParticle, ref listGo, ref listTrs, ref listGuid)) return;

                Vector3[] v3 = GetPositionLowAndHigh(listTrs);

                // Each position is stored before its move, in the same order as listGuid, so the
                // later AddRecent pairs each guid with the position its object had before
                // aligning.
                Vector3[] v3Bk = new Vector3[listTrs.Count];
                // xyzReference picks the target on the chosen axis: x snaps every object to the
                // box's low side, z to its high side, and any other value to the middle of the
                // box.
                switch (xyzReference)
                {
                    case XYZ.x:
                        switch (xyz)
                        {
                            case XYZ.x:
                                for (int i = 0; i < listTrs.Count; i++)
                                {
                                    v3Bk[i] = listTrs[i].position;
                                    listTrs[i].position = new Vector3(v3[0].x, listTrs[i].position.y, listTrs[i].position.z);
                                }
                                break;
                            case XYZ.y:
                                for (int i = 0; i < listTrs.Count; i++)
                                {
                                    v3Bk[i] = listTrs[i].position;
                                    listTrs[i].position = new Vector3(listTrs[i].position.x, v3[0].y, listTrs[i].position.z);
                                }
                                break;
                            default:
                                for (int i = 0; i < listTrs.Count; i++)
                                {
                                    v3Bk[i] = listTrs[i].position;
                                    listTrs[i].position = new Vector3(listTrs[i].position.x, listTrs[i].position.y, v3[0].z);
                                }
                                break;
                        }
                        break;
                    case XYZ.z:
                        switch (xyz)
                        {
                            case XYZ.x:
                                for (int i = 0; i < listTrs.Count; i++)
                                {
                                    v3Bk[i] = listTrs[i].position;
                                    listTrs[i].position = new Vector3(v3[1].x, listTrs[i].position.y, listTrs[i].position.z);
                                }
                                break;
                            case XYZ.y:
                                for (int i = 0; i < listTrs.Count; i++)
                                {
                                    v3Bk[i] = listTrs[i].position;
                                    listTrs[i].position = new Vector3(listTrs[i].position.x, v3[1].y, listTrs[i].position.z);
                                }
                                break;
                            default:
                                for (int i = 0; i < listTrs.Count; i++)
                                {
                                    v3Bk[i] = listTrs[i].position;
                                    listTrs[i].position = new Vector3(listTrs[i].position.x, listTrs[i].position.y, v3[1].z);
                                }
                                break;
                        }
                        break;
                    default:
                        switch (xyz)
                        {
                            case XYZ.x:
                                // Example: x values 1, 4 and 3 give a range of 1 to 4 and a centre
                                // of 2.5, so all three end up at x 2.5.
                                float fCenter = (v3[1].x + v3[0].x) / 2;
                                for (int i = 0; i < listTrs.Count; i++)
                                {
                                    v3Bk[i] = listTrs[i].position;
                                    listTrs[i].position = new Vector3(fCenter, listTrs[i].position.y, listTrs[i].position.z);
                                }
                                break;
                            case XYZ.y:
                                fCenter = (v3[1].y + v3[0].y) / 2;
                                for (int i = 0; i < listTrs.Count; i++)
                                {
                                    v3Bk[i] = listTrs[i].position;
                                    listTrs[i].position = new Vector3(listTrs[i].position.x, fCenter, listTrs[i].position.z);
                                }
                                break;
                            default:
                                fCenter = (v3[1].z + v3[0].z) / 2;
                                for (int i = 0; i < listTrs.Count; i++)
                                {
                                    v3Bk[i] = listTrs[i].position;
                                    listTrs[i].position = new Vector3(listTrs[i].position.x, listTrs[i].position.y, fCenter);
                                }
                                break;
                        }
                        break;
                }
                // Pushes the pre-align positions as an undo entry and empties the matching redo
                // stack.
                AddRecent(bParticle, true, v3Bk, listGuid);
            }
            
            /// <summary>
            /// Spreads the selection evenly along one axis. The lowest and highest objects stay
            /// put, and the others are placed at equal steps between them, in the order of their
            /// current coordinate.
            /// </summary>
            void Distribute(bool bParticle, XYZ xyz)
            {
                List<Transform> listTrs = new List<Transform>();
                List<GameObject> listGo = new List<GameObject>();
                List<string> listGuid = new List<string>();
                if (!GetSelectedGameObject(bParticle, ref listGo, ref listTrs, ref listGuid)) return;

                Vector3[] v3Limit = GetPositionLowAndHigh(listTrs);

                // The sort below reorders listTrs only, not listGuid, so the backup has to be
                // taken first for entry i to still belong to guid i.
                Vector3[] v3Bk = new Vector3[listTrs.Count];

                //並び替え前の順番で全ての座標を記録
                for (int i = 0; i < listTrs.Count; i++)
                {
                    v3Bk[i] = listTrs[i].position;
                }

                float fLerp;
                switch (xyz)
                {
                    case XYZ.x:
                        // Ascending by x. From here on, listTrs and listGuid no longer line up
                        // index for index.
                        listTrs.Sort((a, b) => { return (a.position.x < b.position.x) ? -1 : 1; });
                        // Index 0 and the last index are the extremes of the box and are left
                        // alone; with exactly two objects the loop body never runs. Example: four
                        // objects with x from 0 to 9 put index 1 a third of the way along, at x 3,
                        // and index 2 at x 6.
                        for (int i = 1; i < listTrs.Count - 1; i++)
                        {
                            fLerp = (float)i / (listTrs.Count - 1);
                            listTrs[i].position = new Vector3(Mathf.Lerp(v3Limit[0].x, v3Limit[1].x, fLerp), listTrs[i].position.y, listTrs[i].position.z);
                        }
                        break;
                    case XYZ.y:
                        listTrs.Sort((a, b) => { return (a.position.y < b.position.y) ? -1 : 1; });
                        for (int i = 1; i < listTrs.Count - 1; i++)
                        {
                            fLerp = (float)i / (listTrs.Count - 1); listTrs[i].position = new Vector3(listTrs[i].position.x, Mathf.Lerp(v3Limit[0].y, v3Limit[1].y, fLerp), listTrs[i].position.z);
                        }
                        break;
                    default:
                        listTrs.Sort((a, b) => { return (a.position.z < b.position.z) ? -1 : 1; });
                        for (int i = 1; i < listTrs.Count - 1; i++)
                        {
                            fLerp = (float)i / (listTrs.Count - 1);
                            listTrs[i].position = new Vector3(listTrs[i].position.x, listTrs[i].position.y, Mathf.Lerp(v3Limit[0].z, v3Limit[1].z, fLerp));
                        }
                        break;
                }

                // Uses v3Bk, taken before the sort, so the recorded guid and position pairs are
                // the ones from before the move.
                AddRecent(bParticle, true, v3Bk, listGuid);
            }

            /// <summary>
            /// Snapshots the current positions of every selected object and pushes them as a new
            /// undo entry, emptying redo. Unlike Align, it also works with a single object. It
            /// returns false when nothing is selected or when the push rules below report so.
            /// </summary>
            bool AddRecent(bool bParticle)
            {
                List<Transform> listTrs = new List<Transform>();
                List<GameObject> listGo = new List<GameObject>();
                List<string> listGuid = new List<string>();
                GetSelectedGameObject(bParticle, ref listGo, ref listTrs, ref listGuid);
                if (listTrs.Count == 0) return false;
                Vector3[] v3 = new Vector3[listTrs.Count];
                for (int i = 0; i < listTrs.Count; i++)
                {
                    v3[i] = listTrs[i].position;
                }
                Recent recentAdd = new Recent(listGuid.ToArray(), v3);
                return AddRecent(bParticle, true, true, recentAdd);
            }

            /// <summary>
            /// この関数を使ってください
            /// </summary>
            /// <param name="bParticle"></param>
            /// <param name="bUndo">UndoにPushするならtrue、Redoなら False</param>
            /// <param name="v3Add"></param>
            /// <param name="listGuid"></param>
            /// <returns></returns>
            bool AddRecent(bool bParticle, bool bUndo, Vector3[] v3Add, List<string> listGuid)
            {
                // Fixes bClearRedo to true, so with bUndo true the redo stack is emptied as well.
                return AddRecent(bParticle, bUndo, true, v3Add, listGuid);
            }

            /// <summary>
            /// internal call
            /// </summary>
            /// <param name="bParticle"></param>
            /// <param name="bUndo"></param>
            /// <param name="v3Add"></param>
            /// <param name="listGuid"></param>
            /// <returns></returns>
            bool AddRecent(bool bParticle, bool bUndo, bool bClearRedo, Vector3[] v3Add, List<string> listGuid)
            {
                // The guids are copied into an array next to v3Add, and both are indexed the same
                // way inside the entry.
                Recent recentAdd = new Recent(listGuid.ToArray(), v3Add);
                return AddRecent(bParticle, bUndo, bClearRedo, recentAdd);
            }
            /// <summary>
            /// internal call
            /// </summary>
            /// <param name="bParticle"></param>
            /// <param name="bUndo"></param>
            /// <param name="recentAdd"></param>
            /// <returns></returns>
            bool AddRecent(bool bParticle, bool bUndo, bool bClearRedo ,Recent recentAdd)
            {
                // GetStack may empty the redo stack before anything is pushed, even when the entry
                // itself ends up not being added.
                Stack<Recent> _stack = GetStack(bParticle, bUndo, bClearRedo);
                
                // An empty stack always takes the entry.
                if (_stack.Count == 0)
                {
                    _stack.Push(recentAdd);
                    return true;
                }
                Recent recentTop = _stack.Peek();

                //個数が変わっていたら以前の状態を全て破棄して追加
                if(recentTop.guid.Length != recentAdd.guid.Length)
                {
                    _stack.Clear();
                    _stack.Push(recentAdd);
                    // Nothing older is left beneath it for Undo or Redo to step back to.
                    return false;
                }

                // Guids are matched by value rather than by position, because the selection order
                // can differ between snapshots. Guids of the top entry that are missing from the
                // new one are skipped.
                for (int i = 0; i < recentTop.guid.Length; i++)
                {
                    int iFind = Array.IndexOf(recentAdd.guid, recentTop.guid[i]);
                    if (iFind < 0) continue;

                    //値が異なる場合、それはちゃんと変更しているので記録する
                    //変更してない場合、Undo直後はこれなので無視
                    if (recentTop.pos[i] != recentAdd.pos[iFind])
                    {
                        // The first differing position is enough to push. Unity's Vector3
                        // inequality is approximate, so a move smaller than its tolerance counts
                        // as no change.
                        _stack.Push(recentAdd);
                        return true;
                    }
                }
                //できないんだけど、あえてここで処理してないだけ
                // The top already holds this state; true only if an older entry lies beneath it.
                return _stack.Count > 1;
            }
            
            /// <summary>
            /// Returns the undo or redo stack for the chosen set. Asking for an undo stack with
            /// bClearRedo set empties the matching redo stack as a side effect, while asking for a
            /// redo stack never clears anything.
            /// </summary>
            Stack<Recent> GetStack(bool bParticle, bool bUndo, bool bClearRedo)
            {
                Stack<Recent> _stack;
                if (bUndo)
                {
                    if (bParticle)
                    {
                        _stack = UndoE;
                        if (bClearRedo) RedoE.Clear();
                    }
                    else
                    {
                        _stack = UndoP;
                        if (bClearRedo) RedoP.Clear();
                    }
                }
                else
                {
                    _stack = (bParticle) ? RedoE : RedoP;
                }
                return _stack;
            }
            
            /// <summary>
            /// Empties both stacks of one set, leaving nothing to undo or redo there.
            /// </summary>
            void ClearRecent(bool bParticle)
            {
                if (bParticle)
                {
                    UndoE.Clear();
                    RedoE.Clear();
                }
                else
                {
                    UndoP.Clear();
                    RedoP.Clear();
                }
            }
            /// <summary>
            /// Steps one entry back. The current positions are first offered to the undo stack so
            /// they can be moved onto redo, then the next undo entry is popped and written to the
            /// matching objects.
            /// </summary>
            void Undo(bool bParticle)
            {
                List<Transform> listTrs = new List<Transform>();
                List<GameObject> listGo = new List<GameObject>();
                List<string> listGuid = new List<string>();
                GetSelectedGameObject(bParticle, ref listGo, ref listTrs, ref listGuid);
                if (bParticle)
                {
                    // Checked before recording, so an empty history changes nothing.
                    if (UndoE.Count == 0) return;
                    Vector3[] v3 = new Vector3[listTrs.Count];
                    for (int i = 0; i < v3.Length; i++)
                    {
                        v3[i] = listTrs[i].position;
                    }
                    //現状を記録
                    if (AddRecent(bParticle, true, false, v3, listGuid))
                    {
                        //Redoのほうを消さないといけないのでわかりにくいけどStackから記録座標を取り出してRedoにPushする。
                        RedoE.Push(UndoE.Pop());
                    }
                    // If the current state was pushed, or already sat on top with an older entry
                    // below, that top went to redo and this pop takes the older state. If the guid
                    // count changed, the stack now holds only the current state and this pop
                    // restores it unchanged. Either way the stack is not empty here.
                    Recent recent = UndoE.Pop();
                    for (int i = 0; i < recent.guid.Length; i++)
                    {
                        // Positions are applied by guid lookup in the current selection, so
                        // objects in the entry that are no longer selected are skipped, and order
                        // differences do not matter.
                        int iFind = listGuid.IndexOf(recent.guid[i]);
                        if (iFind < 0) continue;
                        listTrs[iFind].position = recent.pos[i];
                    }
                }
                else
                {
                    // Same sequence as above, on UndoP and RedoP.
                    if (UndoP.Count == 0) return;
                    Vector3[] v3 = new Vector3[listTrs.Count];
                    for (int i = 0; i < v3.Length; i++)
                    {
                        v3[i] = listTrs[i].position;
                    }
                    //現状を記録
                    if (AddRecent(bParticle, true, false, v3, listGuid))
                    {
                        //Redoのほうを消さないといけないのでわかりにくいけどStackから記録座標を取り出してRedoにPushする。
                        RedoP.Push(UndoP.Pop());
                    }
                    Recent recent = UndoP.Pop();
                    for (int i = 0; i < recent.guid.Length; i++)
                    {
                        int iFind = listGuid.IndexOf(recent.guid[i]);
                        if (iFind < 0) continue;
                        listTrs[iFind].position = recent.pos[i];
                    }
                }
            }

            /// <summary>
            /// Mirror of Undo. The current positions are pushed onto redo without clearing anything
            /// and moved across to undo when accepted. Then the next redo entry is popped and
            /// applied by guid.
            /// </summary>
            void Redo(bool bParticle)
            {
                List<Transform> listTrs = new List<Transform>();
                List<GameObject> listGo = new List<GameObject>();
                List<string> listGuid = new List<string>();
                GetSelectedGameObject(bParticle, ref listGo, ref listTrs, ref listGuid);
                if (bParticle)
                {
                    if (RedoE.Count == 0) return;
                    Vector3[] v3 = new Vector3[listTrs.Count];
                    for (int i = 0; i < v3.Length; i++)
                    {
                        v3[i] = listTrs[i].position;
                    }
                    //現状を記録
                    if (AddRecent(bParticle, false, false, v3, listGuid))
                    {
                        UndoE.Push(RedoE.Pop());
                    }
                    // At least one entry is left here. With a changed guid count, the redo stack
                    // was reset to the state just recorded, so this pop changes nothing.
                    Recent recent = RedoE.Pop();
                    for (int i = 0; i < recent.guid.Length; i++)
                    {
                        int iFind = listGuid.IndexOf(recent.guid[i]);
                        if (iFind < 0) continue;
                        listTrs[iFind].position = recent.pos[i];
                    }
                }
                else
                {
                    // Same sequence as above, on RedoP and UndoP.
                    if (RedoP.Count == 0) return;
                    Vector3[] v3 = new Vector3[listTrs.Count];
                    for (int i = 0; i < v3.Length; i++)
                    {
                        v3[i] = listTrs[i].position;
                    }
                    //現状を記録
                    if (AddRecent(bParticle, false, false, v3, listGuid))
                    {
                        UndoP.Push(RedoP.Pop());
                    }
                    Recent recent = RedoP.Pop();
                    for (int i = 0; i < recent.guid.Length; i++)
                    {
                        int iFind = listGuid.IndexOf(recent.guid[i]);
                        if (iFind < 0) continue;
                        listTrs[iFind].position = recent.pos[i];
                    }
                }
            }
        /// <summary>
        /// 表示するobjを切り替えます。
        /// </summary>
        /// <param name="bShow"></param>
        void ShowRotateObject(bool bShow, bool bParticle)
            {
                // bShow true always builds a fresh gizmo, even if one exists. false tears down an
                // existing one and files the snapshot taken when rotation began as an undo entry.
                if (bShow)
                {
                    //前に存在していたら消す
                    // Its targets are let go first, so they are not destroyed with it.
                    ClearRotateTarget();
                    // DestroyImmediate removes the old objects right away rather than at the end
                    // of the frame, before their replacements are created and assigned to the same
                    // fields.
                    if (gizmo != null) DestroyImmediate(gizmo);
                    if (goGizmo != null) DestroyImmediate(goGizmo);

                    goGizmo = new GameObject();
                    gizmo = goGizmo.AddComponent<GizmoRender>();
                    // Only the rotation handle is enabled; the scaling and axis handles stay off.
                    gizmo.eRotate = true;
                    gizmo.eScal = false;
                    gizmo.eAxis = false;
                    gizmo.Visible = true;

                    // Places the new gizmo and parents the selection to it. With fewer than two
                    // selected objects, that call hides the gizmo again.
                    UpdateRotate(true, bParticle);
                }
                else
                {
                    if (goGizmo != null)
                    {
                        //特に意味なくて、描写を消すだけなのでObjectを破棄してしまいましょう。何もする必要なし。
                        ClearRotateTarget();
                        // Plain Destroy is deferred, so the fields are nulled at once and later
                        // checks treat the gizmo as gone within this frame.
                        Destroy(gizmo);
                        Destroy(goGizmo);
                        gizmo = null;
                        goGizmo = null;

                        // The snapshot from UpdateRotate holds the positions from before the
                        // rotation. It is built from positions only, so an undo restores where the
                        // objects were, not how they were turned. AddRecent skips it if it matches
                        // the top undo entry.
                        if(bParticle && recentTmpE != null)
                        {
                            AddRecent(bParticle, true, true, recentTmpE);
                            recentTmpE = null;
                        }
                        if(!bParticle && recentTmpP != null)
                        {
                            AddRecent(bParticle, true, true, recentTmpP);
                            recentTmpP = null;
                        }
                    }
                }
            }

            /// <summary>
            /// 内容を更新します。
            /// </summary>
            /// <param name="bShow"></param>
            void UpdateRotate(bool bShow, bool bParticle)
            {
                // Re-targets the existing gizmo to the current selection. Targets are released,
                // then either the gizmo is hidden, or it is moved to the centre of the selection's
                // box and the selection is parented to it.
                if (goGizmo == null) return;

                //回転ボタンを押された時に
                //すでに押している場合やはり解除に
                ClearRotateTarget();

                List<Transform> listTrs = new List<Transform>();
                List<GameObject> listGo = new List<GameObject>();
                List<string> listGuid = new List<string>();
                // A hide request or fewer than two selected objects ends rotate mode.
                // ShowRotateObject(false) clears the targets again and may push the pending
                // snapshot.
                if (!bShow || !GetSelectedGameObject(bParticle, ref listGo, ref listTrs, ref listGuid))
                {
                    bRotate = false;
                    ShowRotateObject(false, bParticle);
                }
                else
                {
                    Vector3[] v3 = GetPositionLowAndHigh(listTrs);
                    // The pivot is the middle of the low-high box, not the average position.
                    // Example: x values 0, 1 and 8 give a pivot x of 4, where the average would be
                    // 3.
                    gizmo.transform.position = new Vector3((v3[1].x + v3[0].x) / 2, (v3[1].y + v3[0].y) / 2, (v3[1].z + v3[0].z) / 2);
                    // Done after placing the gizmo. SetParent keeps world positions by default, so
                    // moving the gizmo first leaves the objects where they are.
                    AddRotateTarget(listGo.ToArray());

                    // These positions, taken before any rotation, are saved for the undo entry
                    // made when the gizmo is hidden. A newer call overwrites an earlier snapshot
                    // that was not yet filed.
                    Vector3[] v3Bk = new Vector3[listTrs.Count];
                    for(int i = 0; i < v3Bk.Length; i++)
                    {
                        v3Bk[i] = listTrs[i].position;
                    }

                    if (bParticle) recentTmpE = new Recent(listGuid.ToArray(), v3Bk);
                    else recentTmpP = new Recent(listGuid.ToArray(), v3Bk);
                }
            }

            /// <summary>
            /// 回転させるObjに対象を追加します。追加できるのは1つです。
            /// </summary>
            /// <param name="goAdd"></param>
            void AddRotateTarget(GameObject goAdd)
            {
                // Unlike the array overload, this records no previous parent in dicRotateParent,
                // so ClearRotateTarget only detaches this object and leaves it at the scene root.
                if (goAdd == null || gizmo == null || goGizmo == null) return;
                goAdd.transform.SetParent(goGizmo.transform);
            }
            void AddRotateTarget(GameObject[] goAdds)
            {
                // Each object's current parent, possibly null, is stored under its transform
                // before reparenting, so ClearRotateTarget can put it back. A later entry for the
                // same transform overwrites the earlier one.
                if (goAdds == null || goAdds.Length == 0 || gizmo == null || goGizmo == null) return;
                foreach (var goAdd in goAdds)
                {
                    dicRotateParent[goAdd.transform] = goAdd.transform.parent;
                    goAdd.transform.SetParent(goGizmo.transform);
                }
            }
            /// <summary>
            /// いらない気がするけど使うかもしれないので
            /// </summary>
            /// <param name="goRemove"></param>
            void RemoveRotateTarget(GameObject goRemove)
            {
                // SetParent with only a parent keeps the world position, so the object stays where
                // it is but moves to the scene root. No stored parent is consulted or removed.
                if (goRemove == null) return;
                goRemove.transform.SetParent(null);
            }

            /// <summary>
            /// 回転対象をクリアします。
            /// </summary>
            void ClearRotateTarget()
            {
                // Without a gizmo nothing happens, and dicRotateParent is left as it is.
                if (goGizmo == null) return;
                //すでに回転モードになっているGameObjectは配置が変わってしまう可能性があるため何もしない。
                goGizmo.transform.DetachChildren();
                // Each target goes back under its old parent, so an attached one follows its maid again.
                foreach (var kv in dicRotateParent)
                {
                    // Passing true keeps world position and rotation, so what the gizmo did
                    // remains. A stored null parent returns the object to the root, and transforms
                    // destroyed meanwhile compare equal to null and are skipped.
                    if (kv.Key != null) kv.Key.SetParent(kv.Value, true);
                }
                // Emptied so a later call does not reparent objects that are no longer targets.
                dicRotateParent.Clear();
            }

            /// <summary>
            /// Shortcut that passes 0 as fontSize.
            /// </summary>
            public void Show(bool bShow)
            {
                Show(bShow, 0);
            }
            public void Show(bool bShow, int fontSize)
            {
                SwichShowHide(bShow);
                // When shown and GUIMgr.fontSize is positive, the window keeps its corner and
                // becomes GUIMgr.fontSize times GUI_WIDTH wide and fGuiHeight tall; otherwise the
                // old size stays.
                if (bShow && GUIMgr.fontSize > 0) rect = new Rect(rect.x, rect.y, GUIMgr.fontSize * GUI_WIDTH, fGuiHeight);
                show = bShow;
            }
        }
    }
}
