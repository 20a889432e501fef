/*
 * Draws the alignment window for a selection of placed PNG objects or particle effects, and adds
 * comparison helpers and an undo record to the align manager, plus part of the placement manager's
 * state and constructor. GuiFunc runs on every IMGUI pass. The bGuiModeParticle flag decides
 * whether the buttons act on listNumberE with em or on listNumberP with pm. Selections are index
 * lists, so after any sort they are read again from the manager's GetSelectList. PlacementMgr
 * keeps the placed object data and the set's guid and name; SaveSetNew resets the guid before
 * saving unless it is only renaming.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityInjector;
using System;
using System.Xml; //UnityのSystem.xmlバージョンが古い(3.5?)のでXDocumentが使えない
using System.Xml.Serialization;

namespace CM3D2.PngPlacement.Plugin
{
    public partial class PngPlacement : PluginBase
    {
        #region Class

        //整列対象を保存しておくためのクラス
        private partial class AlignMgr
        {
            private static readonly float GUI_WIDTH = 26.5f;
            /// <summary>
            /// Labels are looked up by casting xyzSelectFilter to int, and the combo callback casts
            /// the chosen index back to XYZ, so the order of this array must match the order of the
            /// XYZ values.
            /// </summary>
            private static readonly string[] SELECTFILTER = { "全て", "アタッチ", "アタッチ以外" };

            /// <summary>
            /// Draws two columns. The left one holds mode, move, align, distribute, rotate and
            /// undo; the right one holds the filter, sort buttons, object list and list ordering.
            /// It stores the final height in fGuiHeight and ends with GUI.DragWindow, so dragging
            /// on any area that no control uses moves the window.
            /// </summary>
            public void GuiFunc(int iWindId)
            {
                //カスタム設定
                GUIStyle gsArea = new GUIStyle();
                // Style for the group boxes: bold white title anchored top-right over the
                // texWhiteAlpha background, so each group's caption sits in its corner.
                gsArea.fontSize = GUIMgr.fontSize;
                gsArea.fontStyle = FontStyle.Bold;
                gsArea.normal.textColor = Color.white;
                gsArea.alignment = TextAnchor.UpperRight;
                gsArea.normal.background = texWhiteAlpha;

                //事前に固有の位置を作成
                Rect rectHani = new Rect(
                    GUIMgr.fontSize / 2,
                    GUIMgr.fontSize * 2,
                    GUIMgr.fontSize * 9,
                    rectGui.height - GUIMgr.fontSize * 3
                );

                //単純な位置と大きさの決定(初期化)
                Rect rect = new Rect();

                //戻る×ボタン
                rect.Set(0, 0, Helper.GetPix(8) * 2, Helper.GetPix(8) * 2);
                // Square close button at the window origin, sized 2 × GetPix(8); Show(false) hides
                // the window, but the rest of this pass still draws.
                if (GUI.Button(rect, "×", GUIMgr.gsButton))
                {
                    Show(false);
                }

                //キャラ/エフェクトボタン
                rect.Set(rectHani.x, rectHani.y, rectHani.width / 2, GUIMgr.itemHeight);
                //色々事前調査
                Color orgColor = GUI.color;
                // Both colours are saved so the green highlight of the active mode button can be
                // undone before the next control is drawn.
                Color orgBgColor = GUI.backgroundColor;
                // Highlight the PNG button green while PNG mode is active.
                if (!bGuiModeParticle)
                {
                    //選択色分かりづらい
                    GUI.color = Color.green;
                    GUI.backgroundColor = Color.green;
                }
                // Switching to PNG passes the new flag to SwitchSelect and sets guimode, so the
                // selection state follows the mode.
                if (GUI.Button(rect, "PNG", GUIMgr.gsButton))
                {
                    bGuiModeParticle = false;
                    SwitchSelect(bGuiModeParticle);
                    guimode = GuiMode.png;
                }
                //！選択色分かりづらい
                GUI.color = orgColor;
                // Restore the colours so the PS button only turns green when it is the active
                // mode.
                GUI.backgroundColor = orgBgColor;

                if (bGuiModeParticle)
                {
                    //選択色分かりづらい
                    GUI.color = Color.green;
                    GUI.backgroundColor = Color.green;
                }
                // PS sits right of PNG; each button takes half the column width.
                rect.x += rect.width;
                if (GUI.Button(rect, "PS", GUIMgr.gsButton))
                {
                    bGuiModeParticle = true;
                    SwitchSelect(bGuiModeParticle);
                    guimode = GuiMode.effect;
                }
                //ここでデフォルト
                GUI.color = orgColor;
                GUI.backgroundColor = orgBgColor;

                //右クリック選択
                rect.x = rectHani.x;
                rect.width = rectHani.width;
                // Next row below the mode buttons, after one margin.
                rect.y += rect.height + GUIMgr.margin;
                // bRClickSelect keeps its value across frames; the toggle only reports the user's
                // change.
                bRClickSelect = GUI.Toggle(rect, bRClickSelect, "右クリック選択", GUIMgr.gsToggle);


                //パーツごとの描画関係 移動
                rect = new Rect(
                    rectHani.x,
                    rect.y + rect.height + GUIMgr.margin,
                    rectHani.width,
                    GUIMgr.itemHeight * 2 * 3 + GUIMgr.margin * 2
                );

                //回転中は移動できない
                if (bRotate) GUI.enabled = false;

                //パーツごとの描画
                GUI.BeginGroup(rect, "移動 ", gsArea);


                // GUI.enabled was cleared above while rotating, so every move control in this
                // group is disabled; it stays that way until the align buttons recompute it.
                Rect rect2 = new Rect(
                    0,
                    GUIMgr.fontSize,
                    rect.width,
                    GUIMgr.itemHeight
                );
                // The slider runs from 0 to 0.01 and the label multiplies by 100; a slider value
                // of 0.01 shows as 1.00 and 0.0025 shows as 0.25.
                GUI.Label(rect2, "移動量: " + (fMoveAmount * 100).ToString("F2"), GUIMgr.gsLabel);
                rect2.y += rect2.height;
                // fMoveAmount persists between frames and is read each time a move fires.
                fMoveAmount = GUI.HorizontalSlider(rect2, fMoveAmount, 0, 0.01f);
                //移動
                Action<MoveDirection, bool> acMove;
                // The move action is built once per pass for the active mode; its bool picks the
                // sign, where true moves by +fMoveAmount and false by -fMoveAmount.
                if (bGuiModeParticle)
                {
                    acMove = (x, y) =>
                    {
                        // Each selected index moves by the same step. For example, with
                        // fMoveAmount 0.005, "奥" calls Move(FR, -0.005, i) for every i in
                        // listNumberE.
                        listNumberE.ForEach(i => em.Move(x, y ? fMoveAmount : -fMoveAmount, i));
                    };
                }
                else
                {
                    acMove = (x, y) =>
                    {
                        listNumberP.ForEach(i => pm.Move(x, y ? fMoveAmount : -fMoveAmount, i));
                    };
                }
                // The six buttons form a 3×2 grid (奥/上, 左/右, 前/下), and x advances by twice the
                // button width, leaving a gap between columns.
                rect2.x = GUIMgr.fontSize * 2.5f;
                rect2.width = GUIMgr.fontSize * 2;
                rect2.y += rect2.height + GUIMgr.margin;
                // RepeatButton returns true on every frame while held, so holding it keeps moving
                // the selection step by step.
                if (GUI.RepeatButton(rect2, "奥", GUIMgr.gsButton))
                {
                    acMove(MoveDirection.FR, false);
                }
                // Same row, second column, moves up on the UD axis.
                rect2.x += rect2.width * 2;
                if (GUI.RepeatButton(rect2, "上", GUIMgr.gsButton))
                {
                    acMove(MoveDirection.UD, true);
                }
                // Second row begins at the left edge.
                rect2.x = GUIMgr.fontSize * 0.5f;
                rect2.y += rect2.height;
                if (GUI.RepeatButton(rect2, "左", GUIMgr.gsButton))
                {
                    acMove(MoveDirection.LR, true);
                }
                // 右 uses LR with false, the opposite sign of 左.
                rect2.x += rect2.width * 2;
                if (GUI.RepeatButton(rect2, "右", GUIMgr.gsButton))
                {
                    acMove(MoveDirection.LR, false);
                }
                // Third row goes back to the indented x of the first row.
                rect2.x = GUIMgr.fontSize * 2.5f;
                rect2.y += rect2.height;
                if (GUI.RepeatButton(rect2, "前", GUIMgr.gsButton))
                {
                    acMove(MoveDirection.FR, true);
                }
                rect2.x += rect2.width * 2;
                // 下 uses UD with false, the opposite sign of 上.
                if (GUI.RepeatButton(rect2, "下", GUIMgr.gsButton))
                {
                    acMove(MoveDirection.UD, false);
                }
                // Closes the move group; rect2 keeps its last values and is reset below.
                GUI.EndGroup();
                //！パーツごとの描画 移動

                //パーツごとの描画関係 整列
                rect.y += rect.height + GUIMgr.margin;
                // The align group is the same height as the move group and sits one margin under
                // it.
                rect.height = GUIMgr.itemHeight * 2 * 3 + GUIMgr.margin * 2;


                GUI.BeginGroup(rect, "整列 ", gsArea);

                rect2.x = GUIMgr.fontSize * 0.5f;
                rect2.y = GUIMgr.fontSize;
                rect2.width = rect.width;
                rect2.height = GUIMgr.itemHeight;
                // Caption for the reference-mode toggles.
                GUI.Label(rect2, "基準", GUIMgr.gsLabel);

                //ローカル・中央・ワールド
                rect2.width = GUIMgr.fontSize * 3;
                rect2.y += rect2.height;
                // The L/M/H toggles behave like radio buttons. Clicking an unselected one makes
                // its toggle differ from bCheck and sets xyzReference. Clicking the selected one
                // also differs, but sets the same value, so it stays selected.
                bool bCheck = xyzReference == XYZ.x;
                if (GUI.Toggle(rect2, bCheck, "L", GUIMgr.gsToggle) != bCheck)
                {
                    xyzReference = XYZ.x;
                }

                bCheck = xyzReference == XYZ.y;
                rect2.x += rect2.width;
                // M is stored as XYZ.y.
                if (GUI.Toggle(rect2, bCheck, "M", GUIMgr.gsToggle) != bCheck)
                {
                    xyzReference = XYZ.y;
                }

                bCheck = xyzReference == XYZ.z;
                rect2.x += rect2.width;
                // H is stored as XYZ.z.
                if (GUI.Toggle(rect2, bCheck, "H", GUIMgr.gsToggle) != bCheck)
                {
                    xyzReference = XYZ.z;
                }
                //！ローカル・中央・ワールド


                //X/Y/Z位置整列
                rect2.x = GUIMgr.fontSize * 0.5f;
                rect2.width = GUIMgr.fontSize * 2.5f;
                rect2.y += rect2.height;
                // Aligning needs at least two selected items and no rotation in progress. This
                // assignment also re-enables the GUI after the move group was disabled.
                GUI.enabled = !bRotate && (bGuiModeParticle ? listNumberE.Count >= 2 : listNumberP.Count >= 2);

                if (GUI.Button(rect2, "X", GUIMgr.gsButton))
                {
                    // Align uses the mode flag and the chosen axis.
                    Align(bGuiModeParticle, XYZ.x);
                }
                rect2.x += rect2.width;
                if (GUI.Button(rect2, "Y", GUIMgr.gsButton))
                {
                    Align(bGuiModeParticle, XYZ.y);
                }
                rect2.x += rect2.width;
                if (GUI.Button(rect2, "Z", GUIMgr.gsButton))
                {
                    Align(bGuiModeParticle, XYZ.z);
                }
                //！X/Y/Z位置整列

                //X/Y/Z位置分布
                rect2.x = GUIMgr.fontSize * 0.5f;
                rect2.width = rect.width;;
                rect2.y += rect2.height + GUIMgr.margin;
                // Distributing needs at least three selected items, so with two items the
                // distribute row is greyed out even though align is enabled.
                GUI.enabled = !bRotate && (bGuiModeParticle ? listNumberE.Count >= 3 : listNumberP.Count >= 3);
                // The label is drawn under the same enabled state, so it greys out with the
                // buttons.
                GUI.Label(rect2, "分布", GUIMgr.gsLabel);
                

                // x still holds the indented left edge set for the label, so the X/Y/Z row starts
                // there.
                rect2.width = GUIMgr.fontSize * 2.5f;
                rect2.y += rect2.height;
                if (GUI.Button(rect2, "X", GUIMgr.gsButton))
                {
                    Distribute(bGuiModeParticle, XYZ.x);
                }
                rect2.x += rect2.width;
                if (GUI.Button(rect2, "Y", GUIMgr.gsButton))
                {
                    Distribute(bGuiModeParticle, XYZ.y);
                }
                rect2.x += rect2.width;
                if (GUI.Button(rect2, "Z", GUIMgr.gsButton))
                {
                    Distribute(bGuiModeParticle, XYZ.z);
                }
                //！X/Y/Z位置分布
                GUI.EndGroup();
                // Restore enabled before the rotate toggle, which sets its own state.
                GUI.enabled = true;
                //！パーツごとの描画 整列


                rect.y += rect.height + GUIMgr.margin;
                rect.height = GUIMgr.itemHeight;

                // With fewer than two selected items, rotation is forced off and the toggle is
                // drawn disabled.
                if (bGuiModeParticle ? listNumberE.Count < 2 : listNumberP.Count < 2)
                {
                    bRotate = false;
                    GUI.enabled = false;
                }
                // When the toggle differs from bRotate, the flag is flipped and ShowRotateObject
                // gets the new state for the active mode.
                if (GUI.Toggle(rect, bRotate, "回転", GUIMgr.gsToggle) != bRotate)
                {
                    bRotate = !bRotate;
                    ShowRotateObject(bRotate, bGuiModeParticle);
                }
                GUI.enabled = true;

                //アンドゥ・リドゥ 
                if ((bGuiModeParticle ? UndoE.Count : UndoP.Count) == 0) GUI.enabled = false;
                // The Undo button is disabled when the active mode's undo stack is empty.
                rect.y += rect.height + GUIMgr.margin;
                rect.width = rectHani.width / 2;
                if (GUI.Button(rect, "Undo", GUIMgr.gsButton))
                {
                    Undo(bGuiModeParticle);
                }

                // Redo's enabled state is set on its own stack, whatever Undo's state was.
                if ((bGuiModeParticle ? RedoE.Count : RedoP.Count) == 0)
                    GUI.enabled = false;
                else
                    GUI.enabled = true;

                rect.x += rect.width;
                if (GUI.Button(rect, "ReDo", GUIMgr.gsButton))
                {
                    Redo(bGuiModeParticle);
                }
                // Re-enable for the rest of the window.
                GUI.enabled = true;

                rect.x = rectHani.x;
                rect.y += rect.height + GUIMgr.margin;
                rect.width = rectHani.width;
                // Shows the undo and redo counts of the active mode's stacks.
                if(bGuiModeParticle)
                    GUI.Label(rect, "UndoE: " + UndoE.Count.ToString() + "/RedoE: " + RedoE.Count.ToString(), GUIMgr.gsLabel);
                else
                    GUI.Label(rect, "UndoP: " + UndoP.Count.ToString() + "/RedoP: " + RedoP.Count.ToString(), GUIMgr.gsLabel);
                //！アンドゥ・リドゥ 


                //#################
                //ここから右側
                //#################
                rectHani.Set(rectHani.width + GUIMgr.fontSize, rectHani.y, GUIMgr.fontSize * 16, rectHani.height);

                // Right column: rectHani has just been shifted past the left column and widened to
                // 16 font sizes.
                rect.Set(rectHani.x, rectHani.y, GUIMgr.fontSize * 7, GUIMgr.itemHeight);
                GUI.Label(rect, "選択フィルター", GUIMgr.gsLabel);

                rect.x += rect.width;
                rect.width = GUIMgr.fontSize * 9;
                // The button shows the current filter. Clicking it opens the combo list in
                // window-offset coordinates: this.rect's position plus the local rect, one item
                // height below the button, tall enough for every option.
                if (GUI.Button(rect, SELECTFILTER[(int)xyzSelectFilter], GUIMgr.gsButton))
                {
                    combo.Set(
                        new Rect(this.rect.x + rect.x, this.rect.y + rect.y + GUIMgr.itemHeight, rect.width, GUIMgr.itemHeight * (SELECTFILTER.Length)),
                        SELECTFILTER,
                        GUIMgr.fontSize,
                        (x) =>
                        {
                            // The chosen index is cast to XYZ, so index 2 becomes the third XYZ
                            // value.
                            xyzSelectFilter = (XYZ)x;
                        }
                    );
                }

                //X/Y/Z ソート
                rect.x = rectHani.x;
                rect.width = rectHani.width / 3;
                rect.y += rect.height;
                // Sort returns the new ascending flag, which is stored for the next click. The
                // axis is remembered in xyzLastSortE/P and passed to the next Sort call as the
                // previous axis.
                if (GUI.Button(rect, "X", GUIMgr.gsButton))
                {
                    if (bGuiModeParticle)
                    {
                        bAscendingE = em.Sort(listNumberE, bAscendingE, XYZ.x, xyzLastSortE);
                        // Sorting can change object indices, so the selection list is read again
                        // from the manager.
                        listNumberE = em.GetSelectList();
                        xyzLastSortE = XYZ.x;
                    }
                    else
                    {
                        bAscendingP = pm.Sort(listNumberP, bAscendingP, XYZ.x, xyzLastSortP);
                        listNumberP = pm.GetSelectList();
                        xyzLastSortP = XYZ.x;
                    }
                }

                rect.x += rect.width;
                // Same as X, for the Y axis.
                if (GUI.Button(rect, "Y", GUIMgr.gsButton))
                {
                    if (bGuiModeParticle)
                    {
                        bAscendingE = em.Sort(listNumberE, bAscendingE, XYZ.y, xyzLastSortE);
                        listNumberE = em.GetSelectList();
                        xyzLastSortE = XYZ.y;
                    }
                    else
                    {
                        bAscendingP = pm.Sort(listNumberP, bAscendingP, XYZ.y, xyzLastSortP);
                        listNumberP = pm.GetSelectList();
                        xyzLastSortP = XYZ.y;
                    }
                }

                rect.x += rect.width;
                // Same as X, for the Z axis.
                if (GUI.Button(rect, "Z", GUIMgr.gsButton))
                {
                    if (bGuiModeParticle)
                    {
                        bAscendingE = em.Sort(listNumberE, bAscendingE, XYZ.z, xyzLastSortE);
                        listNumberE = em.GetSelectList();
                        xyzLastSortE = XYZ.z;
                    }
                    else
                    {
                        bAscendingP = pm.Sort(listNumberP, bAscendingP, XYZ.z, xyzLastSortP);
                        listNumberP = pm.GetSelectList();
                        xyzLastSortP = XYZ.z;
                    }
                }

                //スクロールビュー
                rect.Set(rectHani.x, rect.y + rect.height, rectHani.width, GUIMgr.fontSize * 26);
                // The row count comes from the active manager.
                int iCount = bGuiModeParticle ? em.Count : pm.Count;
                Rect rectScrollView = new Rect(
                    0.0f,
                    0.0f,
                    rect.width - GUIMgr.fontSize * 1.5f,
                    0f
                );
                Rect rectToggleContent = new Rect(
                   0.0f,
                   0.0f,
                   rectScrollView.width,
                   GUIMgr.itemHeight * 2 + GUIMgr.margin
                );
                // Content height is the row count times the row height; for example, 10 objects
                // with itemHeight 20 and margin 5 give 10 × 45 = 450.
                rectScrollView.height = iCount * rectToggleContent.height;

                // The scroll offset is kept in v2ScrollView between frames.
                v2ScrollView = GUI.BeginScrollView(rect, v2ScrollView, rectScrollView, false, false);
                for (int i = 0; i < iCount; i++)
                {
                    // Square thumbnail two item heights tall, indented by 1.5 font sizes.
                    Rect rectTexture = new Rect(
                        GUIMgr.fontSize * 1.5f,
                        0.0f,
                        GUIMgr.itemHeight * 2,
                        GUIMgr.itemHeight * 2
                    );

                    //連なっているのでグループで
                    GUI.BeginGroup(rectToggleContent);
                    // The thumbnail and its labels are grouped so their rects are relative to the
                    // row.
                    GUI.DrawTexture(rectTexture, bGuiModeParticle ? em.GetThumb(i) : pm.GetThumb(i));
                    Vector3 v3Pos = bGuiModeParticle ? em.GetPosition(i) : pm.GetPosition(i);
                    string sAttachName = bGuiModeParticle ? em.GetAttachName(i) : pm.GetAttachName(i);

                    // Text to the right of the thumbnail fills the rest of the row in two lines:
                    // the position with three decimals, then the attach name.
                    rectTexture.x += rectTexture.width;
                    rectTexture.width = rectToggleContent.width - rectTexture.x;
                    rectTexture.height = GUIMgr.itemHeight;
                    GUI.Label(rectTexture, v3Pos.x.ToString("F3") + "/" + v3Pos.y.ToString("F3") + "/" + v3Pos.z.ToString("F3"), GUIMgr.gsLabel);
                    rectTexture.y += rectTexture.height;
                    GUI.Label(rectTexture, sAttachName, GUIMgr.gsLabel);
                    GUI.EndGroup();

                    //各項目
                    bool bValue = bGuiModeParticle ? listNumberE.Contains(i) : listNumberP.Contains(i);
                    // The whole row is a toggle with an empty label over the group. A change calls
                    // Select and then makes that index the current object.
                    if (GUI.Toggle(rectToggleContent, bValue, string.Empty, GUIMgr.gsToggle) != bValue)
                    {
                        Select(bGuiModeParticle, i);

                        if (bGuiModeParticle)
                            em.ChangeCurrentObject(i);
                        else
                            pm.ChangeCurrentObject(i);
                    }
                    // bValue is the state before this frame's click, so a newly toggled row
                    // changes tint on the next pass.
                    if (bValue)
                        GUI.DrawTexture(rectToggleContent, texWhiteAlpha);
                    // Move down to the next row inside the scroll view.
                    rectToggleContent.y += rectToggleContent.height;
                }
                GUI.EndScrollView();

                //上下ソート
                rect.width = GUIMgr.fontSize * 2;
                rect.y += rect.height + GUIMgr.margin;
                rect.height = GUIMgr.itemHeight;
                // △ calls Sort with only the list and ▽ passes true; afterwards the selection is
                // read again because indices change.
                if (GUI.Button(rect, "△", GUIMgr.gsButton))
                {
                    if (bGuiModeParticle)
                    {
                        em.Sort(listNumberE);
                        listNumberE = em.GetSelectList();
                    }
                    else
                    {
                        pm.Sort(listNumberP);
                        listNumberP = pm.GetSelectList();
                    }
                }
                rect.x += rect.width;
                if (GUI.Button(rect, "▽", GUIMgr.gsButton))
                {
                    if (bGuiModeParticle)
                    {
                        em.Sort(listNumberE, true);
                        listNumberE = em.GetSelectList();
                    }
                    else
                    {
                        pm.Sort(listNumberP, true);
                        listNumberP = pm.GetSelectList();
                    }
                }

                //ALL 
                rect.width = GUIMgr.fontSize * 4;
                // ALL is right-aligned within the right column.
                rect.x = rectHani.x + rectHani.width - rect.width;
                if (GUI.Button(rect, "ALL", GUIMgr.gsButton))
                {
                    SelectAll(bGuiModeParticle);
                }
                // Bottom of the last row in window coordinates, stored for sizing the window.
                fGuiHeight = rect.y + rect.height;
                // Called last so controls drawn earlier get input first.
                GUI.DragWindow();
            }

            /// <summary>
            /// Orders transforms by world x, returning -1, 0 or 1 in the form List.Sort expects;
            /// equal positions give 0.
            /// </summary>
            private static int CompareX(Transform a, Transform b)
            {
                return a.position.x == b.position.x ? 0 : a.position.x < b.position.x ? -1 : 1;
            }

            /// <summary>
            /// Same ordering by world y.
            /// </summary>
            private static int CompareY(Transform a, Transform b)
            {
                return a.position.y == b.position.y ? 0 : a.position.y < b.position.y ? -1 : 1;
            }

            /// <summary>
            /// Same ordering by world z.
            /// </summary>
            private static int CompareZ(Transform a, Transform b)
            {
                return a.position.z == b.position.z ? 0 : a.position.z < b.position.z ? -1 : 1;
            }

            //アンドゥ・リドゥ用の記録
            private class Recent
            {
                /// <summary>
                /// The arrays are paired by index with pos.
                /// </summary>
                public string[] guid { get; set; }
                public Vector3[] pos { get; set; }

                /// <summary>
                /// The arrays are stored as given, not copied, so later changes to them also change
                /// the record.
                /// </summary>
                public Recent(string[] _guid, Vector3[] _pos)
                {
                    this.guid = _guid;
                    this.pos = _pos;
                }
            }
        }

        //設置物を管理するクラス
        private partial class PlacementMgr
        {
            #region Variables
            public static readonly string[] PRIMITIVE_NAMES = { "平面", "直方体", "円柱", "球体", "カプセル" };
            public string sGuid { get; private set; }
            public string sName { get; private set; }
            public string sNameTmp { get; set; }
            private List<PngObjectData> listObjectData { get; set; }
            /// <summary>
            /// Number of placed objects, taken from listObjectData.
            /// </summary>
            public int Count
            {
                get
                {
                    return this.listObjectData.Count;
                }
            }
            private List<string> listGuid { get; set; }
            public List<string> listName { get; private set; }
            /// <summary>
            /// -1 means no current object, as set by the constructor.
            /// </summary>
            public int iCurrentObject { get; private set; }
            public bool enableClick { get; private set; }
            public bool enableDrag { get; private set; }
            private GameObject goCurrentWaku { get; set; }
            private int iDragObject { get; set; }
            public bool isMoveByPanel { get; set; }
            public int iPrimitive { get; set; }
            public bool bAffectedLight { get; set; }
            public bool bAdditionalShader { get; set; }
            public string sShaderDispName { get; set; }
            public bool bSquareUV { get; set; }
            private Transform trsCamera { get; set; }
            private bool bChangeCurrent { get; set; }
            #endregion

            #region Functions
            /// <summary>
            /// Starts with an empty guid and name, no current or dragged object (-1), the first
            /// ShaderMgr display name, and the main camera's transform taken at construction time.
            /// </summary>
            public PlacementMgr()
            {
                this.sGuid = string.Empty;
                this.sName = string.Empty;
                this.listGuid = new List<string>();
                this.listName = new List<string>();
                this.iCurrentObject = -1;
                this.iDragObject = -1;
                this.listObjectData = new List<PngObjectData>();
                this.sShaderDispName = ShaderMgr.names[0];
                this.trsCamera = GameMain.Instance.MainCamera.transform;
            }

            public string GetGuid(int iTarget)
            {
                // Returns an empty string for an empty list or an index past the end; for example,
                // with Count 3, GetGuid(3) returns an empty string.
                if (this.listObjectData.Count == 0 || iTarget >= this.listObjectData.Count)
                    return string.Empty;
                else
                    return this.listObjectData[iTarget].guid;
            }

            private List<Vector3> listChaseMultipleObjectDistance = new List<Vector3>();
            public bool CanSaveSet()
            {
                // True only when at least one object is placed.
                return this.listObjectData.Count == 0 ? false : true;
            }

            public void SaveSetNew(string _sName, bool bRename = false)
            {
                // Renaming keeps the set and writes only its new name.
                if (bRename) { ChangeName(_sName); return; }
                // A new save resets sGuid and sets sName before SaveSet, so the save runs with the
                // new name and without the previous set's guid.
                this.sGuid = string.Empty;
                this.sName = _sName;
                SaveSet();
            }
            #endregion
        }
        #endregion
    }
}
