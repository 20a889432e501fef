/*
 * Draws the window contents on each IMGUI pass in GuiFunc, choosing one of three layouts by
 * guimode. The PNG layout is two columns of controls read from and written to pm, the effect
 * layout is three columns bound the same way to em, and the third is a save/load panel for named
 * sets. Each control follows one cycle: fetch the current value, draw a control with it, and call
 * the setter only when the returned value differs, so passes without input write nothing. Number
 * fields keep their in-progress text in GuiTmp strings between passes, and sliders rewrite those
 * strings when they move. Rectangles are window-local, so every list handed to combo.Set is
 * shifted by rectGui into screen space, and fGuiHeight records the lowest edge drawn.
 */
using System;
using System.IO;
using UnityEngine;
using Object = UnityEngine.Object;
using UnityInjector;
using UnityInjector.Attributes;

namespace CM3D2.PngPlacement.Plugin {
    #region Plugin

    public partial class PngPlacement : PluginBase {
        #region private
        // GUI関連
        private void GuiFunc(int iWinId) {
            // rectTemp is the content area inside the window. It is inset by half a font size on
            // the left and a full font size at the top. It is one column of GUI_WIDTH font sizes
            // wide, less one font size, and as tall as the window less two font sizes. With
            // fontSize 20 it starts at (10, 20). Every column's x position and every full-width
            // row below is derived from it.
            Rect rectTemp = new Rect(
                GUIMgr.fontSize / 2, GUIMgr.fontSize,
                GUIMgr.fontSize * GUI_WIDTH - GUIMgr.fontSize, rectGui.height - GUIMgr.fontSize * 2
            );
            // The close box is a square whose side is twice Helper.GetPix(8), placed at the
            // window's top-left corner; the header buttons that follow are positioned to its right
            // from this same rect.
            Rect rectControl = new Rect(0, 0, Helper.GetPix(8) * 2, Helper.GetPix(8) * 2);

            // Clearing bGui only records the request; the rest of this pass still draws every
            // control below.
            if (GUI.Button(rectControl, "×", GUIMgr.gsButton)) {
                bGui = false;
            }

            // エフェクト管理ウィンドウ表示切替
            if (guimode == GuiMode.effect) {
                // The arrow button exists only in effect mode. It sits one font size right of the
                // close box, is four font sizes wide, and reads ← while em.isExtensionWindow is
                // true and → otherwise. Clicking it also raises isChangeGuiMode, as a mode switch
                // does.
                rectControl.x += rectControl.width + GUIMgr.fontSize;
                rectControl.width = GUIMgr.fontSize * 4;
                if (GUI.Button(rectControl, em.isExtensionWindow ? "←" : "→", GUIMgr.gsButton)) {
                    em.isExtensionWindow = !em.isExtensionWindow;
                    isChangeGuiMode = true;
                }
            }

            // モード変更ボタン
            rectControl.Set(rectTemp.x, rectTemp.y + GUIMgr.margin * 2, GUIMgr.fontSize * 4, GUIMgr.itemHeight);
            // fModeY keeps the y of the mode-button row. The PNG layout's second column is started
            // from it, so that column begins one row under the header rather than under the first
            // column's last row.
            float fModeY = rectControl.y;
            // The current tint and background are saved once, so each mode button can be drawn
            // green when its mode is active and the others can be drawn with these saved colours.
            var colorTemp = GUI.color;
            var colorBg = GUI.backgroundColor;
            // Each button's tint is decided just before that button is drawn: green when guimode
            // already equals its mode, otherwise the saved colours. A click changes guimode at
            // once, but buttons already drawn keep this pass's colours, so the highlight moves on
            // the next pass.
            if (guimode == GuiMode.png) {
                GUI.color = Color.green;
                GUI.backgroundColor = Color.green;
            }
            // Every mode click sets isChangeGuiMode, even a click on the mode that is already
            // active; nothing in this method clears the flag.
            if (GUI.Button(rectControl, "PNG", GUIMgr.gsButton)) {
                guimode = GuiMode.png;
                isChangeGuiMode = true;
            }
            rectControl.x += rectControl.width;
            if (guimode == GuiMode.effect) {
                GUI.color = Color.green;
                GUI.backgroundColor = Color.green;
            } else {
                GUI.color = colorTemp;
                GUI.backgroundColor = colorBg;
            }
            if (GUI.Button(rectControl, "PS", GUIMgr.gsButton)) {
                guimode = GuiMode.effect;
                isChangeGuiMode = true;
            }
            rectControl.x += rectControl.width;
            if (guimode == GuiMode.file) {
                GUI.color = Color.green;
                GUI.backgroundColor = Color.green;
            } else {
                GUI.color = colorTemp;
                GUI.backgroundColor = colorBg;
            }
            if (GUI.Button(rectControl, "F", GUIMgr.gsButton)) {
                guimode = GuiMode.file;
                isChangeGuiMode = true;
            }

            // 色を戻す
            GUI.color = colorTemp;
            // Restoring both colours after the third button leaves the rest of the window
            // untinted, whichever mode was highlighted.
            GUI.backgroundColor = colorBg;

            // 2行目
            rectControl.x = rectTemp.x;
            // A full-width separator drawn from texBorder goes under the mode row. Its height is
            // Helper.GetPix(1), and the next row starts half a margin below it.
            rectControl.width = rectTemp.width;
            rectControl.y += rectControl.height + GUIMgr.margin / 2;
            rectControl.height = Helper.GetPix(1);
            GUI.DrawTexture(rectControl, texBorder);

            // PNGモードGUI
            if (guimode == GuiMode.png) {
                // fRight is the left edge of the second column, exactly one column width (fontSize
                // × GUI_WIDTH) to the right of where the first column starts.
                float fRight = rectTemp.x + GUIMgr.fontSize * GUI_WIDTH;

                rectControl.x = rectTemp.x;
                rectControl.width = GUIMgr.fontSize * 4.5f;
                rectControl.y += rectControl.height + GUIMgr.margin / 2;
                rectControl.height = GUIMgr.itemHeight;
                GUI.Label(rectControl, "画像選択", GUIMgr.gsLabel);
                rectControl.x += rectControl.width;
                rectControl.width = GUIMgr.fontSize * 7.5f;
                // The folder toggle writes straight into im.isFolderMode on each pass. While it is
                // on, an extra full-width row shows im.sCurrentFolder as a button.
                im.isFolderMode = GUI.Toggle(rectControl, im.isFolderMode, "フォルダ分け", GUIMgr.gsToggle);

                if (im.isFolderMode) {
                    rectControl.x = rectTemp.x;
                    rectControl.y += rectControl.height + GUIMgr.margin;
                    rectControl.width = rectTemp.width;
                    if (GUI.Button(rectControl, im.sCurrentFolder, GUIMgr.gsButton)) {
                        // combo.Set is given screen coordinates: the button's window-local rect is
                        // shifted by rectGui's origin, and the list starts one item height below
                        // the button with one item height per folder. With three folders, the list
                        // is three item heights tall. The callback passes the picked index to
                        // im.SetFolder.
                        combo.Set(new Rect(
                            rectGui.x + rectControl.x, rectGui.y + rectControl.y + GUIMgr.itemHeight,
                            rectControl.width, GUIMgr.itemHeight * im.listFolder.Count
                        ),
                        im.listFolder.ToArray(),
                        GUIMgr.fontSize,
                        delegate(int x) {
                            im.SetFolder(x);
                        }
                        );
                    }
                }

                // When the folder row is hidden, this row sits directly under the label row,
                // because rectControl.y always advances from whichever row was drawn last.
                rectControl.x = rectTemp.x;
                rectControl.width = GUIMgr.fontSize * 3;
                rectControl.y += rectControl.height + GUIMgr.margin;
                // The arrows step im's selection with ImageMgr.SelectMode.png. The thumbnail below
                // reads im.GetThumb() without a mode, while the effect layout passes
                // SelectMode.effect.
                if (GUI.Button(rectControl, "<", GUIMgr.gsButton)) {
                    im.SelectPrev(ImageMgr.SelectMode.png);
                }
                rectControl.x += rectControl.width;
                if (GUI.Button(rectControl, ">", GUIMgr.gsButton)) {
                    im.SelectNext(ImageMgr.SelectMode.png);
                }
                // 配置
                rectControl.x += rectControl.width;
                rectControl.width = GUIMgr.fontSize * 6;
                if (GUI.Button(rectControl, "配置", GUIMgr.gsButton)) {
                    // 配置 calls pm.Create(); nothing else in this layout changes during the same
                    // pass.
                    pm.Create();
                }

                // プリミティブ
                rectControl.x = rectTemp.x;
                rectControl.width = GUIMgr.fontSize * 6;
                rectControl.y += rectControl.height + GUIMgr.margin;
                // The button label is PlacementMgr.PRIMITIVE_NAMES[pm.iPrimitive], so
                // pm.iPrimitive must stay within that array's bounds; the list's callback writes
                // the picked index straight into it.
                if (GUI.Button(rectControl, PlacementMgr.PRIMITIVE_NAMES[pm.iPrimitive], GUIMgr.gsButton)) {
                    combo.Set(new Rect(
                        rectGui.x + rectControl.x, rectGui.y + rectControl.y + GUIMgr.itemHeight,
                        rectControl.width, GUIMgr.itemHeight * PlacementMgr.PRIMITIVE_NAMES.Length
                    ),
                    PlacementMgr.PRIMITIVE_NAMES,
                    GUIMgr.fontSize,
                    delegate(int x) {
                        pm.iPrimitive = x;
                    }
                    );
                }
                // Primitive indices 1 and 2 both bind the same pm.bSquareUV flag under different
                // labels ("six-face UV" and "no top and bottom faces"). Other indices show no
                // toggle, and the flag keeps its last value.
                if (pm.iPrimitive == 1) {
                    rectControl.x += rectControl.width;
                    pm.bSquareUV = GUI.Toggle(rectControl, pm.bSquareUV, "六面UV", GUIMgr.gsToggle);
                }else if (pm.iPrimitive == 2) {
                    rectControl.x += rectControl.width;
                    pm.bSquareUV = GUI.Toggle(rectControl, pm.bSquareUV, "上下面なし", GUIMgr.gsToggle);
                }

                // シェーダー
                rectControl.x = rectTemp.x;
                rectControl.width = rectTemp.width;
                rectControl.y += rectControl.height + GUIMgr.margin;
                GUI.Label(rectControl, "シェーダー", GUIMgr.gsLabel);
                rectControl.y += rectControl.height;
                // This shader choice is stored as a display name from ShaderMgr.displays in
                // pm.sShaderDispName. The per-object shader further down goes through
                // pm.GetShaderName and pm.SetShaderName instead.
                if (GUI.Button(rectControl, pm.sShaderDispName, GUIMgr.gsButton)) {
                    // The list is twice the button's width. If its bottom would pass
                    // Screen.height, it moves up by its own height plus one item height, so it
                    // ends at the button's top. Example: a button at screen y 700 with 10 items of
                    // 20 px gives a list from 720 to 920. On an 800 px screen it moves to 500 and
                    // spans 500 to 700.
                    Rect rect = new Rect(
                        rectGui.x + rectControl.x, rectGui.y + rectControl.y + GUIMgr.itemHeight,
                        rectControl.width * 2, GUIMgr.itemHeight * ShaderMgr.displays.Length
                    );
                    if (rect.y + rect.height > Screen.height) rect.y -= GUIMgr.itemHeight + rect.height;
                    combo.Set(
                        rect,
                        ShaderMgr.displays,
                        GUIMgr.fontSize,
                        delegate(int x) {
                            pm.sShaderDispName = ShaderMgr.displays[x];
                        }
                    );
                }

                // GUI.enabled is reset to true before the thumbnail; from the enable button onward
                // it follows the selected object's state.
                GUI.enabled = true;

                // サムネイル表示
                rectControl.x = rectTemp.x + GUIMgr.fontSize * 1.5f;
                rectControl.width = GUIMgr.fontSize * 9;
                rectControl.y += rectControl.height + GUIMgr.margin;
                rectControl.height = rectControl.width;
                Texture texThumb = im.GetThumb();
                if (texThumb != null) GUI.DrawTexture(rectControl, texThumb);

                // APNGアイコン表示
                if (im.IsAPNG() && PNG.APNG.texAPNGLogo != null) {
                    int iApngPix = Helper.GetPix(PNG.APNG.texAPNGLogo.width);
                    Rect rectApng = new Rect(
                        rectControl.x + (rectControl.width - iApngPix), rectControl.y,
                        iApngPix, Helper.GetPix(PNG.APNG.texAPNGLogo.height)
                    );
                    GUI.DrawTexture(rectApng, PNG.APNG.texAPNGLogo);
                }

                // PPA再構築
                rectControl.x = rectTemp.x;
                rectControl.width = GUIMgr.fontSize * 7;
                rectControl.y += rectControl.height + GUIMgr.margin;
                rectControl.height = GUIMgr.itemHeight;
                // The rebuild toggle is drawn only while isCacheAPNG is on. While it is hidden,
                // isUpdateAPNGCache keeps its value.
                if (isCacheAPNG) isUpdateAPNGCache = GUI.Toggle(rectControl, isUpdateAPNGCache, "PPA再構築", GUIMgr.gsToggle);

                // 再読み込み
                rectControl.x += rectControl.width;
                rectControl.width =GUIMgr.fontSize * 5;
                // リロード calls im.Reload first, then pm.OnImageMgrReload and em.OnImageMgrReload in
                // that order. Finally it clears isUpdateAPNGCache, so a rebuild request lasts only
                // until the next reload from this layout.
                if (GUI.Button(rectControl, "リロード", GUIMgr.gsButton)) {
                    im.Reload();
                    pm.OnImageMgrReload();
                    em.OnImageMgrReload();
                    isUpdateAPNGCache = false;
                }

                rectControl.x = rectTemp.x;
                rectControl.width = rectTemp.width;
                rectControl.y += rectControl.height + GUIMgr.margin / 2;
                rectControl.height = Helper.GetPix(1);
                GUI.DrawTexture(rectControl, texBorder);

                rectControl.x = rectTemp.x;
                rectControl.width = rectTemp.width;
                rectControl.y += rectControl.height + GUIMgr.margin / 2;
                rectControl.height = GUIMgr.itemHeight;
                GUI.Label(rectControl, "オブジェクト選択: " + pm.iCurrentObject.ToString(), GUIMgr.gsLabel);

                rectControl.width = GUIMgr.fontSize * 3;
                rectControl.y += rectControl.height + GUIMgr.margin / 2;
                // These arrows step the selected placed object, which is separate from the image
                // selection above. The square beside them shows pm.GetThumb() for that object, two
                // item heights on each side.
                if (GUI.Button(rectControl, "<", GUIMgr.gsButton)) {
                    pm.SelectPrevDragObject();
                }
                rectControl.x += rectControl.width;
                if (GUI.Button(rectControl, ">", GUIMgr.gsButton)) {
                    pm.SelectNextDragObject();
                }
                // サムネイル表示
                rectControl.x += rectControl.width;
                rectControl.width = GUIMgr.itemHeight * 2;
                rectControl.height = GUIMgr.itemHeight * 2;
                texThumb = pm.GetThumb();
                if (texThumb != null) GUI.DrawTexture(rectControl, texThumb);

                // isEnable is read once per pass. The 有効/無効 button flips it through pm.SetEnable
                // and stays clickable, because GUI.enabled is tied to isEnable only after the
                // button is drawn. Every control after that point is greyed while the object is
                // disabled, until GUI.enabled is reassigned.
                bool isEnable = pm.GetEnable();
                rectControl.x = rectTemp.x;
                rectControl.width = GUIMgr.fontSize * 3;
                rectControl.height = GUIMgr.itemHeight;
                rectControl.y += rectControl.height;
                if (GUI.Button(rectControl, isEnable ? "無効" : "有効", GUIMgr.gsButton)) {
                    pm.SetEnable(!isEnable);
                }
                GUI.enabled = isEnable;
                rectControl.x += rectControl.width;
                // 複製 calls pm.Duplicate() and is greyed whenever the selected object is disabled.
                if (GUI.Button(rectControl, "複製", GUIMgr.gsButton)) {
                    pm.Duplicate();
                }

                rectControl.x = rectTemp.x;
                rectControl.width = GUIMgr.fontSize * 10;
                rectControl.y += rectControl.height + GUIMgr.margin;
                // The colours are saved again because this button turns green while pm.enableDrag
                // is on. Restoring them right after keeps the ⇔ button and later controls
                // untinted.
                colorTemp = GUI.color;
                colorBg = GUI.backgroundColor;
                if (pm.enableDrag) {
                    GUI.color = Color.green;
                    GUI.backgroundColor = Color.green;
                }
                if (GUI.Button(rectControl, pm.enableDrag ? "ドラッグ停止" : "ドラッグ開始", GUIMgr.gsButton)) {
                    pm.ChangeDragState();
                }
                GUI.color = colorTemp;
                GUI.backgroundColor = colorBg;
                rectControl.x += rectControl.width;
                rectControl.width = GUIMgr.fontSize * 2;
                // ⇔ only flips pm.isMoveByPanel, which decides whether the six nudge buttons get a
                // row of their own below.
                if (GUI.Button(rectControl, "⇔", GUIMgr.gsButton)) {
                    pm.isMoveByPanel = !pm.isMoveByPanel;
                }
                if (pm.isMoveByPanel) {
                    rectControl.x = rectTemp.x;
                    rectControl.y += rectControl.height;
                    // GUI.RepeatButton reports true on every pass while held, so pm.Move runs
                    // repeatedly with a 0.002 step per pass, not once per click. The six buttons
                    // reuse the ⇔ button's width of two font sizes and line up left to right. Each
                    // pair uses one axis with opposite signs: 左 +0.002 and 右 −0.002 on LR, 上/下 on
                    // UD, 前/奥 on FR.
                    if (GUI.RepeatButton(rectControl, "左", GUIMgr.gsButton)) {
                        pm.Move(MoveDirection.LR, 0.002f);
                    }
                    rectControl.x += rectControl.width;
                    if (GUI.RepeatButton(rectControl, "右", GUIMgr.gsButton)) {
                        pm.Move(MoveDirection.LR, -0.002f);
                    }
                    rectControl.x += rectControl.width;
                    if (GUI.RepeatButton(rectControl, "上", GUIMgr.gsButton)) {
                        pm.Move(MoveDirection.UD, 0.002f);
                    }
                    rectControl.x += rectControl.width;
                    if (GUI.RepeatButton(rectControl, "下", GUIMgr.gsButton)) {
                        pm.Move(MoveDirection.UD, -0.002f);
                    }
                    rectControl.x += rectControl.width;
                    if (GUI.RepeatButton(rectControl, "前", GUIMgr.gsButton)) {
                        pm.Move(MoveDirection.FR, 0.002f);
                    }
                    rectControl.x += rectControl.width;
                    if (GUI.RepeatButton(rectControl, "奥", GUIMgr.gsButton)) {
                        pm.Move(MoveDirection.FR, -0.002f);
                    }
                }

                rectControl.x = rectTemp.x;
                rectControl.width = GUIMgr.fontSize * 10;
                rectControl.y += rectControl.height + GUIMgr.margin;
                colorTemp = GUI.color;
                colorBg = GUI.backgroundColor;
                if (pm.enableClick) {
                    GUI.color = Color.green;
                    GUI.backgroundColor = Color.green;
                }
                // This uses the same tint-and-restore pattern as the drag button, keyed to
                // pm.enableClick.
                if (GUI.Button(rectControl, pm.enableClick ? "クリック選択停止" : "クリック選択", GUIMgr.gsButton)) {
                    pm.ChangeClickState();
                }
                GUI.color = colorTemp;
                GUI.backgroundColor = colorBg;
                rectControl.x += rectControl.width;
                rectControl.width = GUIMgr.fontSize * 2;
                // ※ passes the negation of am.show, together with the current font size, to
                // am.Show.
                if (GUI.Button(rectControl, "※", GUIMgr.gsButton)) {
                    am.Show(!am.show, GUIMgr.fontSize);
                }

                rectControl.x = rectTemp.x;
                rectControl.width = GUIMgr.fontSize * 2;
                rectControl.y += rectControl.height + GUIMgr.margin;
                // These arrows step mm's selection, and the label shows mm.sCurrent. The attach
                // list below reads mm.iCurrent, so the entry chosen here is the one it uses.
                if (GUI.Button(rectControl, "<", GUIMgr.gsButton)) {
                    mm.SelectPrev();
                }
                rectControl.x += rectControl.width;
                if (GUI.Button(rectControl, ">", GUIMgr.gsButton)) {
                    mm.SelectNext();
                }
                rectControl.x += rectControl.width;
                rectControl.width = GUIMgr.fontSize * 8;
                GUI.Label(rectControl, mm.sCurrent, GUIMgr.gsLabel);

                rectControl.x = rectTemp.x;
                rectControl.width = GUIMgr.fontSize * 10;
                rectControl.y += rectControl.height + GUIMgr.margin;
                if (GUI.Button(rectControl, pm.GetAttachName(), GUIMgr.gsButton)) {
                    // Picking an attach point passes the chosen ATTACH_NAMES index and mm.iCurrent
                    // to pm.SetAttachPoint. The delegate reads mm.iCurrent when it runs, in the
                    // later pass where the pick happens, not when the list was opened.
                    combo.Set(new Rect(
                        rectGui.x + rectControl.x, rectGui.y + rectControl.y + GUIMgr.itemHeight,
                        rectControl.width, GUIMgr.itemHeight * ATTACH_NAMES.Length
                    ),
                    ATTACH_NAMES,
                    GUIMgr.fontSize,
                    delegate(int x) {
                        pm.SetAttachPoint(x, mm.iCurrent);
                    }
                    );
                }

                // アタッチ有効時は一部GUI使わない
                if (pm.GetAttachValid()) {
                    rectControl.width = GUIMgr.fontSize * 10;
                    rectControl.y += rectControl.height + GUIMgr.margin;
                    rectControl.x += GUIMgr.fontSize;
                    bool b1 = pm.GetAttachRotation();
                    bool b2 = GUI.Toggle(rectControl, b1, "カメラ追従回転", GUIMgr.gsToggle);
                    if (b1 != b2) pm.SetAttachRotation(b2);
                }

                // コンストレイン無効にできる条件
                bool bFixedCamera = pm.GetFixedCamera();
                // Stop-rotation is editable only when the object is enabled, not fixed to the
                // camera, and not attached.
                GUI.enabled = isEnable && !bFixedCamera && !pm.GetAttachValid();

                // カメラ追従回転停止
                bool bStopRotation = pm.GetStopRotation();
                rectControl.x = rectTemp.x;
                rectControl.width = GUIMgr.fontSize * 11;
                rectControl.y += rectControl.height + GUIMgr.margin;
                bool bStopRotation_ = GUI.Toggle(rectControl, bStopRotation, "カメラ追従回転停止", GUIMgr.gsToggle);
                if (bStopRotation != bStopRotation_) pm.SetStopRotation(bStopRotation_);

                // カメラ相対位置固定
                GUI.enabled = isEnable && !pm.GetAttachValid();

                // The fixed-camera toggle is gated less strictly than stop-rotation: only a
                // disabled object or an active attachment greys it out.
                rectControl.x = rectTemp.x;
                rectControl.width = GUIMgr.fontSize * 11;
                rectControl.y += rectControl.height + GUIMgr.margin;
                bool bFixedCamera_ = GUI.Toggle(rectControl, bFixedCamera, "カメラ相対位置固定", GUIMgr.gsToggle);
                if (bFixedCamera != bFixedCamera_) pm.SetFixedCamera(bFixedCamera_);

                // 左右反転
                GUI.enabled = isEnable;

                // From here, the inversion, shader and render-queue controls depend only on
                // isEnable. x is not reset because the previous row already starts at rectTemp.x.
                bool bInversion = pm.GetInversion();
                rectControl.width = GUIMgr.fontSize * 6;
                rectControl.y += rectControl.height + GUIMgr.margin;
                bool bInversion_ = GUI.Toggle(rectControl, bInversion, "左右反転", GUIMgr.gsToggle);
                if (bInversion != bInversion_) pm.SetInversion(bInversion_);

                rectControl.width = rectTemp.width;
                rectControl.y += rectControl.height + GUIMgr.margin;
                GUI.Label(rectControl, "シェーダー", GUIMgr.gsLabel);
                rectControl.y += rectControl.height;
                // The per-object shader list uses the same move-above rule as the default shader
                // list. Its callback stores the picked display name through pm.SetShaderName.
                if (GUI.Button(rectControl, pm.GetShaderName(), GUIMgr.gsButton)) {
                    Rect rect = new Rect(
                        rectGui.x + rectControl.x, rectGui.y + rectControl.y + GUIMgr.itemHeight,
                        rectControl.width * 2, GUIMgr.itemHeight * ShaderMgr.displays.Length
                    );
                    if (rect.y + rect.height > Screen.height) rect.y -= GUIMgr.itemHeight + rect.height;
                    combo.Set(
                        rect,
                        ShaderMgr.displays,
                        GUIMgr.fontSize,
                        delegate(int x) {
                            pm.SetShaderName(ShaderMgr.displays[x]);
                        }
                    );
                }

                // The render queue changes by ±1 or ±10 through pm.SumRenderQueue, or is dragged
                // between 1500 and 5000. The slider result is truncated to int and written only
                // when it differs from the value read; | sets it to 3200.
                int iQueue = pm.GetRenderQueue();
                rectControl.x = rectTemp.x;
                rectControl.width = GUIMgr.fontSize * 12;
                rectControl.y += rectControl.height + GUIMgr.margin;
                GUI.Label(rectControl, "レンダーキュー: " + iQueue.ToString(), GUIMgr.gsLabel);
                rectControl.width = GUIMgr.fontSize * 3;
                rectControl.y += rectControl.height + GUIMgr.margin;
                if (GUI.Button(rectControl, "-10", GUIMgr.gsButton)) pm.SumRenderQueue(-10);
                rectControl.x += rectControl.width;
                if (GUI.Button(rectControl, "-1", GUIMgr.gsButton)) pm.SumRenderQueue(-1);
                rectControl.x += rectControl.width;
                if (GUI.Button(rectControl, "+1", GUIMgr.gsButton)) pm.SumRenderQueue(1);
                rectControl.x += rectControl.width;
                if (GUI.Button(rectControl, "+10", GUIMgr.gsButton)) pm.SumRenderQueue(10);

                rectControl.x = rectTemp.x;
                rectControl.width = GUIMgr.fontSize * 10;
                rectControl.y += rectControl.height;
                int iQueueTemp = (int)GUI.HorizontalSlider(rectControl, iQueue, 1500, 5000);
                if (iQueueTemp != iQueue) {
                    pm.SetRenderQueue(iQueueTemp);
                }
                rectControl.x += rectControl.width;
                rectControl.width = GUIMgr.fontSize * 2;
                if (GUI.Button(rectControl, "|", GUIMgr.gsButton)) pm.SetRenderQueue(3200);

                GUI.enabled = isEnable;

                // fGuiHeight is set here to the bottom of the first column plus one margin. The
                // second column can only raise it, through the Mathf.Max after its delete button.
                fGuiHeight = rectControl.y + rectControl.height + GUIMgr.margin;

                // 2列目

                rectControl.y = fModeY + rectControl.height + GUIMgr.margin;
                // The second column restarts at fModeY plus one row height and one margin, which
                // is the first row under the mode buttons, rather than continuing from the first
                // column's y.
                rectControl.x = fRight;

                // fScale is read before the text field. GuiTmp.scale holds the text being edited
                // between passes, and an empty string makes it reseed from the current scale.
                float fScale = pm.GetScale();
                rectControl.width = GUIMgr.fontSize * 6.5f;
                GUI.Label(rectControl, "スケール: ", GUIMgr.gsLabel);
                if (GuiTmp.scale == string.Empty) GuiTmp.scale = fScale.ToString();
                string sInput = GuiTmp.scale;

                rectControl.x += rectControl.width;
                rectControl.width = GUIMgr.fontSize * 5.5f;
                // When the text changes, TextToFloat gets the 0..3 range that matches the slider.
                // On success its number goes to pm.SetScale. In every case the text returned in
                // sFloat becomes the field content, so a rejected entry shows sFloat rather than
                // the raw keystrokes.
                sInput = GUI.TextField(rectControl, GuiTmp.scale, GUIMgr.gsText);
                if (sInput != GuiTmp.scale) {
                    string sFloat;
                    float fTemp;
                    if (TextToFloat(0, 3, sInput, out sFloat, out fTemp)) {
                        fScale = fTemp;
                        pm.SetScale(fScale);
                    }
                    GuiTmp.scale = sFloat;
                }

                rectControl.x = fRight;
                rectControl.width = GUIMgr.fontSize * 10;
                rectControl.y += rectControl.height;
                // The slider starts from fScale, which already holds any value accepted from the
                // text field in this pass. When the slider's result differs from pm.GetScale(),
                // the field text is rewritten from the slider, so both controls show the same
                // number on the next pass.
                fScale = GUI.HorizontalSlider(rectControl, fScale, 0, 3);
                if (fScale != pm.GetScale()) {
                    GuiTmp.scale = fScale.ToString();
                    pm.SetScale(fScale);
                }
                rectControl.x += rectControl.width;
                rectControl.width = GUIMgr.fontSize * 2;
                // | writes 1 to both the stored scale and the field text; the text must be set
                // here because it is reseeded from pm only when empty.
                if (GUI.Button(rectControl, "|", GUIMgr.gsButton)) { GuiTmp.scale = "1"; pm.SetScale(1); }

                // iQueue is reused for the integer scale multiplier, which the slider keeps in
                // 1..10 and | resets to 1.
                iQueue = pm.GetScaleMag();
                rectControl.x = fRight;
                rectControl.width = GUIMgr.fontSize * 12;
                rectControl.y += rectControl.height + GUIMgr.margin;
                GUI.Label(rectControl, "スケール倍率: " + iQueue.ToString(), GUIMgr.gsLabel);
                rectControl.width = GUIMgr.fontSize * 10;
                rectControl.y += rectControl.height;
                iQueueTemp = (int)GUI.HorizontalSlider(rectControl, iQueue, 1, 10);
                if (iQueue != iQueueTemp) {
                    pm.SetScaleMag(iQueueTemp);
                }
                rectControl.x += rectControl.width;
                rectControl.width = GUIMgr.fontSize * 2;
                if (GUI.Button(rectControl, "|", GUIMgr.gsButton)) pm.SetScaleMag(1);

                // The Z-scale rows exist only when pm.GetPrimitiveType() is not 0. The first
                // button flips pm's Z reference, and its label shows X or Y according to
                // pm.GetScaleZRef().
                if (pm.GetPrimitiveType() != 0) {
                    fScale = pm.GetScaleZ();
                    rectControl.x = fRight;
                    rectControl.width = GUIMgr.fontSize * 6.5f;
                    rectControl.y += rectControl.height + GUIMgr.margin;
                    if (GUI.Button(rectControl, pm.GetScaleZRef() ? "スケールZ:X" : "スケールZ:Y", GUIMgr.gsButton)) pm.ChangeScaleZRef();
                    if (GuiTmp.scaleZ == string.Empty) GuiTmp.scaleZ = fScale.ToString();
                    sInput = GuiTmp.scaleZ;

                    rectControl.x += rectControl.width;
                    rectControl.width = GUIMgr.fontSize * 5.5f;
                    sInput = GUI.TextField(rectControl, GuiTmp.scaleZ, GUIMgr.gsText);
                    // This field parses its own text instead of calling TextToFloat. reFloat
                    // removes every match from the typed text, and an emptied field becomes "0"
                    // and sets Z scale 0. Text ending in a dot is kept unparsed so a decimal can
                    // be typed in steps: "1." waits and "1.5" applies. A parsed value is clamped
                    // to 0..10 and written back, so typing "12" shows and stores 10. Text that is
                    // neither empty nor parseable stays as typed and changes nothing.
                    if (sInput != GuiTmp.scaleZ) {
                        float fTemp;
                        sInput = reFloat.Replace(sInput, string.Empty);
                        GuiTmp.scaleZ = sInput;
                        if (sInput == string.Empty) {
                            GuiTmp.scaleZ = "0";
                            pm.SetScaleZ(0);
                        }else if (!sInput.EndsWith(".") && float.TryParse(sInput, out fTemp)) {
                            fTemp = Mathf.Clamp(fTemp, 0f, 10f);
                            GuiTmp.scaleZ = fTemp.ToString();
                            pm.SetScaleZ(fTemp);
                        }
                    }

                    rectControl.x = fRight;
                    rectControl.width = GUIMgr.fontSize * 10;
                    rectControl.y += rectControl.height;
                    // The Z slider compares against fScale, the value read before the text field,
                    // so a text edit in this pass is not written a second time by the slider. Its
                    // 0..10 range matches the clamp above.
                    float fScaleTemp = GUI.HorizontalSlider(rectControl, fScale, 0, 10);
                    if (fScaleTemp != fScale) {
                        GuiTmp.scaleZ = fScaleTemp.ToString();
                        pm.SetScaleZ(fScaleTemp);
                    }
                    rectControl.x += rectControl.width;
                    rectControl.width = GUIMgr.fontSize * 2;
                    if (GUI.Button(rectControl, "|", GUIMgr.gsButton)) { GuiTmp.scaleZ = "1"; pm.SetScaleZ(1f); }
                }

                // All three rotation axes are read once as v3Rot. Each edit writes a new vector
                // that keeps the other two components from that read.
                Vector3 v3Rot = pm.GetRotation();
                rectControl.x = fRight;
                rectControl.width = GUIMgr.fontSize * 8;
                rectControl.y += rectControl.height + GUIMgr.margin;
                GUI.Label(rectControl, "回転X: " + v3Rot.x.ToString(), GUIMgr.gsLabel);
                rectControl.x += rectControl.width;
                rectControl.width = GUIMgr.fontSize * 2;
                // The ±1 buttons keep each angle inside −180..180. −1 runs only from −179 or above
                // and +1 only from 179 or below, so 180 never steps to 181.
                if (GUI.Button(rectControl, "-1", GUIMgr.gsButton)) {
                    if (v3Rot.x >= -179) pm.SetRotation(new Vector3(v3Rot.x - 1, v3Rot.y, v3Rot.z));
                }
                rectControl.x += rectControl.width;
                if (GUI.Button(rectControl, "+1", GUIMgr.gsButton)) {
                    if (v3Rot.x <= 179) pm.SetRotation(new Vector3(v3Rot.x + 1, v3Rot.y, v3Rot.z));
                }

                rectControl.x = fRight;
                rectControl.width = GUIMgr.fontSize * 10;
                rectControl.y += rectControl.height;
                // The slider value is truncated to int before the comparison. A fractional angle
                // such as 10.5 reads back as 10, counts as changed, and is written as 10 in the
                // same pass, so these rows hold each axis at whole degrees.
                int iRot = (int)GUI.HorizontalSlider(rectControl, v3Rot.x, -180, 180);
                if (iRot != v3Rot.x) {
                    pm.SetRotation(new Vector3(iRot, v3Rot.y, v3Rot.z));
                }
                rectControl.x += rectControl.width;
                rectControl.width = GUIMgr.fontSize * 2;
                // | zeroes only the X axis and keeps Y and Z from v3Rot.
                if (GUI.Button(rectControl, "|", GUIMgr.gsButton)) pm.SetRotation(new Vector3(0, v3Rot.y, v3Rot.z));

                rectControl.x = fRight;
                rectControl.width = GUIMgr.fontSize * 8;
                rectControl.y += rectControl.height + GUIMgr.margin;
                // The Y and Z rows repeat the X pattern, each changing only its own component of
                // the vector read above.
                GUI.Label(rectControl, "回転Y: " + v3Rot.y.ToString(), GUIMgr.gsLabel);
                rectControl.x += rectControl.width;
                rectControl.width = GUIMgr.fontSize * 2;
                if (GUI.Button(rectControl, "-1", GUIMgr.gsButton)) {
                    if (v3Rot.y >= -179) pm.SetRotation(new Vector3(v3Rot.x, v3Rot.y - 1, v3Rot.z));
                }
                rectControl.x += rectControl.width;
                if (GUI.Button(rectControl, "+1", GUIMgr.gsButton)) {
                    if (v3Rot.y <= 179) pm.SetRotation(new Vector3(v3Rot.x, v3Rot.y + 1, v3Rot.z));
                }

                rectControl.x = fRight;
                rectControl.width = GUIMgr.fontSize * 10;
                rectControl.y += rectControl.height;
                iRot = (int)GUI.HorizontalSlider(rectControl, v3Rot.y, -180, 180);
                if (iRot != v3Rot.y) {
                    pm.SetRotation(new Vector3(v3Rot.x, iRot, v3Rot.z));
                }
                rectControl.x += rectControl.width;
                rectControl.width = GUIMgr.fontSize * 2;
                if (GUI.Button(rectControl, "|", GUIMgr.gsButton)) pm.SetRotation(new Vector3(v3Rot.x, 0, v3Rot.z));

                rectControl.x = fRight;
                rectControl.width = GUIMgr.fontSize * 8;
                rectControl.y += rectControl.height + GUIMgr.margin;
                GUI.Label(rectControl, "回転Z: " + v3Rot.z.ToString(), GUIMgr.gsLabel);
                rectControl.x += rectControl.width;
                rectControl.width = GUIMgr.fontSize * 2;
                if (GUI.Button(rectControl, "-1", GUIMgr.gsButton)) {
                    if (v3Rot.z >= -179) pm.SetRotation(new Vector3(v3Rot.x, v3Rot.y, v3Rot.z - 1));
                }
                rectControl.x += rectControl.width;
                if (GUI.Button(rectControl, "+1", GUIMgr.gsButton)) {
                    if (v3Rot.z <= 179) pm.SetRotation(new Vector3(v3Rot.x, v3Rot.y, v3Rot.z + 1));
                }

                rectControl.x = fRight;
                rectControl.width = GUIMgr.fontSize * 10;
                rectControl.y += rectControl.height;
                iRot = (int)GUI.HorizontalSlider(rectControl, v3Rot.z, -180, 180);
                if (iRot != v3Rot.z) {
                    pm.SetRotation(new Vector3(v3Rot.x, v3Rot.y, iRot));
                }
                rectControl.x += rectControl.width;
                rectControl.width = GUIMgr.fontSize * 2;
                if (GUI.Button(rectControl, "|", GUIMgr.gsButton)) pm.SetRotation(new Vector3(v3Rot.x, v3Rot.y, 0));

                // Colour components are bytes, but the ±1 arithmetic is done in int and then cast,
                // so the buttons test 0 and 255 first. Without those guards, (byte)(0 − 1) would
                // become 255 and (byte)(255 + 1) would become 0.
                Color32 col = pm.GetColor();
                rectControl.x = fRight;
                rectControl.width = GUIMgr.fontSize * 8;
                rectControl.y += rectControl.height + GUIMgr.margin;
                GUI.Label(rectControl, "赤: " + col.r.ToString(), GUIMgr.gsLabel);
                rectControl.x += rectControl.width;
                rectControl.width = GUIMgr.fontSize * 2;
                if (GUI.Button(rectControl, "-1", GUIMgr.gsButton)) {
                    if (col.r > 0) pm.SetColor(new Color32((byte)(col.r - 1), col.g, col.b, col.a));
                }
                rectControl.x += rectControl.width;
                if (GUI.Button(rectControl, "+1", GUIMgr.gsButton)) {
                    if (col.r < 255) pm.SetColor(new Color32((byte)(col.r + 1), col.g, col.b, col.a));
                }

                rectControl.x = fRight;
                rectControl.width = GUIMgr.fontSize * 10;
                rectControl.y += rectControl.height;
                // iRot is reused for the 0..255 colour slider; its truncated result always fits a
                // byte, so the cast into Color32 cannot wrap.
                iRot = (int)GUI.HorizontalSlider(rectControl, col.r, 0, 255);
                if (iRot != col.r) {
                    pm.SetColor(new Color32((byte)iRot, col.g, col.b, col.a));
                }

                rectControl.x = fRight;
                rectControl.width = GUIMgr.fontSize * 8;
                rectControl.y += rectControl.height + GUIMgr.margin;
                GUI.Label(rectControl, "緑: " + col.g.ToString(), GUIMgr.gsLabel);
                rectControl.x += rectControl.width;
                rectControl.width = GUIMgr.fontSize * 2;
                if (GUI.Button(rectControl, "-1", GUIMgr.gsButton)) {
                    if (col.g > 0) pm.SetColor(new Color32(col.r, (byte)(col.g - 1), col.b, col.a));
                }
                rectControl.x += rectControl.width;
                if (GUI.Button(rectControl, "+1", GUIMgr.gsButton)) {
                    if (col.g < 255) pm.SetColor(new Color32(col.r, (byte)(col.g + 1), col.b, col.a));
                }

                rectControl.x = fRight;
                rectControl.width = GUIMgr.fontSize * 10;
                rectControl.y += rectControl.height;
                iRot = (int)GUI.HorizontalSlider(rectControl, col.g, 0, 255);
                if (iRot != col.g) {
                    pm.SetColor(new Color32(col.r, (byte)iRot, col.b, col.a));
                }

                rectControl.x = fRight;
                rectControl.width = GUIMgr.fontSize * 8;
                rectControl.y += rectControl.height + GUIMgr.margin;
                GUI.Label(rectControl, "青: " + col.b.ToString(), GUIMgr.gsLabel);
                rectControl.x += rectControl.width;
                rectControl.width = GUIMgr.fontSize * 2;
                if (GUI.Button(rectControl, "-1", GUIMgr.gsButton)) {
                    if (col.b > 0) pm.SetColor(new Color32(col.r, col.g, (byte)(col.b - 1), col.a));
                }
                rectControl.x += rectControl.width;
                if (GUI.Button(rectControl, "+1", GUIMgr.gsButton)) {
                    if (col.b < 255) pm.SetColor(new Color32(col.r, col.g, (byte)(col.b + 1), col.a));
                }

                rectControl.x = fRight;
                rectControl.width = GUIMgr.fontSize * 10;
                rectControl.y += rectControl.height;
                iRot = (int)GUI.HorizontalSlider(rectControl, col.b, 0, 255);
                if (iRot != col.b) {
                    pm.SetColor(new Color32(col.r, col.g, (byte)iRot, col.a));
                }

                rectControl.x = fRight;
                rectControl.width = GUIMgr.fontSize * 8;
                rectControl.y += rectControl.height + GUIMgr.margin;
                // The fourth component, labelled 透, is alpha and uses the same guards as red,
                // green and blue.
                GUI.Label(rectControl, "透: " + col.a.ToString(), GUIMgr.gsLabel);
                rectControl.x += rectControl.width;
                rectControl.width = GUIMgr.fontSize * 2;
                if (GUI.Button(rectControl, "-1", GUIMgr.gsButton)) {
                    if (col.a > 0) pm.SetColor(new Color32(col.r, col.g, col.b, (byte)(col.a - 1)));
                }
                rectControl.x += rectControl.width;
                if (GUI.Button(rectControl, "+1", GUIMgr.gsButton)) {
                    if (col.a < 255) pm.SetColor(new Color32(col.r, col.g, col.b, (byte)(col.a + 1)));
                }

                rectControl.x = fRight;
                rectControl.width = GUIMgr.fontSize * 10;
                rectControl.y += rectControl.height;
                iRot = (int)GUI.HorizontalSlider(rectControl, col.a, 0, 255);
                if (iRot != col.a) {
                    pm.SetColor(new Color32(col.r, col.g, col.b, (byte)iRot));
                }

                // Brightness is read from pm as an int but written as a byte. The 0 and 255 guards
                // keep the ±1 steps in range, and the slider stays within 0..255.
                iQueue = pm.GetBrightness();
                rectControl.x = fRight;
                rectControl.width = GUIMgr.fontSize * 8;
                rectControl.y += rectControl.height + GUIMgr.margin;
                GUI.Label(rectControl, "明度: " + iQueue.ToString(), GUIMgr.gsLabel);
                rectControl.x += rectControl.width;
                rectControl.width = GUIMgr.fontSize * 2;
                if (GUI.Button(rectControl, "-1", GUIMgr.gsButton)) {
                    if (iQueue > 0) pm.SetBrightness((byte)(iQueue - 1));
                }
                rectControl.x += rectControl.width;
                if (GUI.Button(rectControl, "+1", GUIMgr.gsButton)) {
                    if (iQueue < 255) pm.SetBrightness((byte)(iQueue + 1));
                }

                rectControl.x = fRight;
                rectControl.width = GUIMgr.fontSize * 10;
                rectControl.y += rectControl.height;
                iRot = (int)GUI.HorizontalSlider(rectControl, iQueue, 0, 255);
                if (iQueue != iRot) {
                    pm.SetBrightness((byte)iRot);
                }

                // The APNG speed controls are editable only for an enabled object for which
                // pm.IsAPNG() is true; otherwise they are still drawn, greyed.
                GUI.enabled = isEnable && pm.IsAPNG();

                fScale = pm.GetAPNGSpeed();
                rectControl.x = fRight;
                rectControl.width = GUIMgr.fontSize * 6.5f;
                rectControl.y += rectControl.height + GUIMgr.margin;
                GUI.Label(rectControl, "APNG速度: ", GUIMgr.gsLabel);
                // This is the same text-and-slider pairing as scale, with bounds 0..10; | sets
                // both the speed and its text to 1.
                if (GuiTmp.apngSpeed == string.Empty) GuiTmp.apngSpeed = fScale.ToString();
                sInput = GuiTmp.apngSpeed;

                rectControl.x += rectControl.width;
                rectControl.width = GUIMgr.fontSize * 5.5f;
                sInput = GUI.TextField(rectControl, GuiTmp.apngSpeed, GUIMgr.gsText);
                if (sInput != GuiTmp.apngSpeed) {
                    string sFloat;
                    float fTemp;
                    if (TextToFloat(0, 10, sInput, out sFloat, out fTemp)) {
                        fScale = fTemp;
                        pm.SetAPNGSpeed(fScale);
                    }
                    GuiTmp.apngSpeed = sFloat;
                }

                rectControl.x = fRight;
                rectControl.width = GUIMgr.fontSize * 10;
                rectControl.y += rectControl.height;
                fScale = GUI.HorizontalSlider(rectControl, fScale, 0, 10);
                if (fScale != pm.GetAPNGSpeed()) {
                    GuiTmp.apngSpeed = fScale.ToString();
                    pm.SetAPNGSpeed(fScale);
                }
                rectControl.x += rectControl.width;
                rectControl.width = GUIMgr.fontSize * 2;
                if (GUI.Button(rectControl, "|", GUIMgr.gsButton)) { GuiTmp.apngSpeed = "1"; pm.SetAPNGSpeed(1); }

                // 固定速度 calls pm.SetAPNGIsFixedSpeed only when the toggle's result differs from the
                // value read.
                bool bFixedSpeed = pm.GetAPNGIsFixedSpeed();
                rectControl.x = fRight;
                rectControl.width = GUIMgr.fontSize * 12;
                rectControl.y += rectControl.height + GUIMgr.margin;
                bool bFixedSpeed_ = GUI.Toggle(rectControl, bFixedSpeed, "固定速度", GUIMgr.gsToggle);
                if (bFixedSpeed != bFixedSpeed_) pm.SetAPNGIsFixedSpeed(bFixedSpeed_);

                // APNG gating ends here; the button below calls pm.ResetAllAPNGTimer and depends
                // only on isEnable.
                GUI.enabled = isEnable;

                rectControl.width = GUIMgr.fontSize * 12;
                rectControl.y += rectControl.height + GUIMgr.margin;
                if (GUI.Button(rectControl, "全APNGリセット", GUIMgr.gsButton)) {
                    pm.ResetAllAPNGTimer();
                }

                rectControl.x = fRight;
                rectControl.width = GUIMgr.fontSize * 12;
                // The delete button is pinned low. Its y is the larger of two margins below the
                // second column's last row, or one item height plus one margin above fGuiHeight.
                // With fGuiHeight 600, item height 20 and margin 4, the floor is 576. If the
                // column ended at 500 the button goes to 576; if it ended at 590 it goes to 598.
                rectControl.y = Mathf.Max(rectControl.y + rectControl.height + GUIMgr.margin*2, fGuiHeight - GUIMgr.itemHeight - GUIMgr.margin);
                if (GUI.Button(rectControl, "選択オブジェクト削除", GUIMgr.gsButton)) {
                    // pm.Delete()'s result goes to am.Delete with false; the effect layout makes
                    // the same call with em.Delete() and true.
                    am.Delete(pm.Delete(), false);
                }
                // fGuiHeight grows only when the delete button ends below the first column. With
                // the figures above, a button at 598 gives 598 + 20 + 4 = 622.
                fGuiHeight = Mathf.Max(fGuiHeight, rectControl.y + rectControl.height + GUIMgr.margin);

            } else if (guimode == GuiMode.effect) {
                // The effect layout has three columns: one at rectTemp.x, fLeftR one column width
                // to the right, and fRight a further column width on.
                float fLeftR = rectTemp.x + GUIMgr.fontSize * GUI_WIDTH;
                float fRight = fLeftR + GUIMgr.fontSize * GUI_WIDTH;

                rectControl.x = rectTemp.x;
                rectControl.width = GUIMgr.fontSize * 4.5f;
                rectControl.y += rectControl.height + GUIMgr.margin / 2;
                rectControl.height = GUIMgr.itemHeight;
                GUI.Label(rectControl, "画像選択", GUIMgr.gsLabel);
                // fSelectImageline keeps this row's y. The second column starts one row above it
                // and the third column starts on it.
                float fSelectImageline = rectControl.y;
                rectControl.x += rectControl.width;
                rectControl.width = GUIMgr.fontSize * 7.5f;
                im.isFolderMode = GUI.Toggle(rectControl, im.isFolderMode, "フォルダ分け", GUIMgr.gsToggle);

                if (im.isFolderMode) {
                    rectControl.x = rectTemp.x;
                    rectControl.y += rectControl.height + GUIMgr.margin;
                    rectControl.width = rectTemp.width;
                    if (GUI.Button(rectControl, im.sCurrentFolder, GUIMgr.gsButton)) {
                        combo.Set(new Rect(
                            rectGui.x + rectControl.x, rectGui.y + rectControl.y + GUIMgr.itemHeight,
                            rectControl.width, GUIMgr.itemHeight * im.listFolder.Count
                        ),
                        im.listFolder.ToArray(),
                        GUIMgr.fontSize,
                        delegate(int x) {
                            im.SetFolder(x);
                        }
                        );
                    }
                }

                rectControl.x = rectTemp.x;
                rectControl.width = GUIMgr.fontSize * 3;
                rectControl.y += rectControl.height + GUIMgr.margin;
                // Here the image arrows call em.SelectPrevImage and em.SelectNextImage, and the
                // thumbnail asks im for the SelectMode.effect image.
                if (GUI.Button(rectControl, "<", GUIMgr.gsButton)) {
                    em.SelectPrevImage();
                }
                rectControl.x += rectControl.width;
                if (GUI.Button(rectControl, ">", GUIMgr.gsButton)) {
                    em.SelectNextImage();
                }
                // 配置
                rectControl.x += rectControl.width;
                rectControl.width = GUIMgr.fontSize * 6;
                // 配置 here calls em.Create() rather than pm.Create().
                if (GUI.Button(rectControl, "配置", GUIMgr.gsButton)) {
                    em.Create();
                }

                // サムネイル表示
                rectControl.x = rectTemp.x + GUIMgr.fontSize * 1.5f;
                rectControl.width = GUIMgr.fontSize * 9;
                rectControl.y += rectControl.height + GUIMgr.margin;
                rectControl.height = rectControl.width;
                Texture texThumb = im.GetThumb(ImageMgr.SelectMode.effect);
                if (texThumb != null) GUI.DrawTexture(rectControl, texThumb);

                // 再読み込み
                rectControl.x = rectTemp.x + GUIMgr.fontSize * 6;
                rectControl.width = GUIMgr.fontSize * 6;
                rectControl.y += rectControl.height + GUIMgr.margin;
                rectControl.height = GUIMgr.itemHeight;
                // Unlike the PNG layout's reload, this one reloads im and notifies pm and em but
                // leaves isUpdateAPNGCache untouched.
                if (GUI.Button(rectControl, "リロード", GUIMgr.gsButton)) {
                    im.Reload();
                    pm.OnImageMgrReload();
                    em.OnImageMgrReload();
                }

                rectControl.x = rectTemp.x;
                rectControl.width = rectTemp.width;
                rectControl.y += rectControl.height + GUIMgr.margin / 2;
                rectControl.height = Helper.GetPix(1);
                GUI.DrawTexture(rectControl, texBorder);

                rectControl.x = rectTemp.x;
                rectControl.width = rectTemp.width;
                rectControl.y += rectControl.height + GUIMgr.margin / 2;
                rectControl.height = GUIMgr.itemHeight;
                GUI.Label(rectControl, "オブジェクト選択: " + em.iCurrentObject.ToString(), GUIMgr.gsLabel);

                rectControl.width = GUIMgr.fontSize * 3;
                rectControl.y += rectControl.height + GUIMgr.margin / 2;
                // These arrows step em's selected object, and the label above shows
                // em.iCurrentObject. The thumbnail beside them is a square as tall as the row,
                // because its width is set from rectControl.height.
                if (GUI.Button(rectControl, "<", GUIMgr.gsButton)) {
                    em.SelectPrevParticle();
                }
                rectControl.x += rectControl.width;
                if (GUI.Button(rectControl, ">", GUIMgr.gsButton)) {
                    em.SelectNextParticle();
                }
                // サムネイル表示
                rectControl.x += rectControl.width;
                rectControl.width = rectControl.height;
                texThumb = em.GetThumb();
                if (texThumb != null) GUI.DrawTexture(rectControl, texThumb);

                // As in the PNG layout, the enable button is drawn before GUI.enabled is tied to
                // isEnable, so a disabled object can still be re-enabled. 画像変更, 複製 and every row
                // after them grey out while it is disabled.
                bool isEnable = em.GetEnable();
                rectControl.x = GUIMgr.fontSize * 9;
                rectControl.width = GUIMgr.fontSize * 3;
                if (GUI.Button(rectControl, isEnable ? "無効" : "有効", GUIMgr.gsButton)) {
                    em.SetEnable(!isEnable);
                }
                GUI.enabled = isEnable;
                rectControl.x = rectTemp.x;
                rectControl.width = GUIMgr.fontSize * 6;
                rectControl.y += rectControl.height + GUIMgr.margin;
                if (GUI.Button(rectControl, "画像変更", GUIMgr.gsButton)) {
                    em.ChangeImage();
                }
                rectControl.x = GUIMgr.fontSize * 9;
                rectControl.width = GUIMgr.fontSize * 3;
                if (GUI.Button(rectControl, "複製", GUIMgr.gsButton)) {
                    em.Duplicate();
                }

                // Each arrow-display button turns green while its flag is on and writes the
                // opposite flag through em.SetShowArrowDirection or em.SetShowArrowGravity. The
                // colours are restored after each button so the tint does not carry over.
                bool b1 = em.isShowArrowDirection;
                rectControl.x = rectTemp.x;
                rectControl.width = GUIMgr.fontSize * 6;
                rectControl.y += rectControl.height + GUIMgr.margin;
                colorTemp = GUI.backgroundColor;
                colorTemp = GUI.color;
                colorBg = GUI.backgroundColor;
                if (b1) {
                    GUI.color = Color.green;
                    GUI.backgroundColor = Color.green;
                }
                if (GUI.Button(rectControl, b1 ? "向き非表示" : "向き表示", GUIMgr.gsButton)) {
                    em.SetShowArrowDirection(!b1);
                }
                GUI.color = colorTemp;
                GUI.backgroundColor = colorBg;

                b1 = em.isShowArrowGravity;
                rectControl.x += rectControl.width;
                colorTemp = GUI.backgroundColor;
                colorTemp = GUI.color;
                colorBg = GUI.backgroundColor;
                if (b1) {
                    GUI.color = Color.green;
                    GUI.backgroundColor = Color.green;
                }
                if (GUI.Button(rectControl, b1 ? "重力非表示" : "重力表示", GUIMgr.gsButton)) {
                    em.SetShowArrowGravity(!b1);
                }
                GUI.color = colorTemp;
                GUI.backgroundColor = colorBg;

                rectControl.x = rectTemp.x;
                rectControl.width = GUIMgr.fontSize * 10;
                rectControl.y += rectControl.height + GUIMgr.margin;
                colorTemp = GUI.backgroundColor;
                colorTemp = GUI.color;
                colorBg = GUI.backgroundColor;
                // The drag, nudge and click-select rows mirror the PNG layout but act on em. Each
                // held nudge button moves by the same 0.002 per pass.
                if (em.enableDrag) {
                    GUI.color = Color.green;
                    GUI.backgroundColor = Color.green;
                }
                if (GUI.Button(rectControl, em.enableDrag ? "ドラッグ停止" : "ドラッグ開始", GUIMgr.gsButton)) {
                    em.ChangeDragState();
                }
                GUI.color = colorTemp;
                GUI.backgroundColor = colorBg;
                rectControl.x += rectControl.width;
                rectControl.width = GUIMgr.fontSize * 2;
                if (GUI.Button(rectControl, "⇔", GUIMgr.gsButton)) {
                    em.isMoveByPanel = !em.isMoveByPanel;
                }
                if (em.isMoveByPanel) {
                    rectControl.x = rectTemp.x;
                    rectControl.y += rectControl.height;
                    if (GUI.RepeatButton(rectControl, "左", GUIMgr.gsButton)) {
                        em.Move(MoveDirection.LR, 0.002f);
                    }
                    rectControl.x += rectControl.width;
                    if (GUI.RepeatButton(rectControl, "右", GUIMgr.gsButton)) {
                        em.Move(MoveDirection.LR, -0.002f);
                    }
                    rectControl.x += rectControl.width;
                    if (GUI.RepeatButton(rectControl, "上", GUIMgr.gsButton)) {
                        em.Move(MoveDirection.UD, 0.002f);
                    }
                    rectControl.x += rectControl.width;
                    if (GUI.RepeatButton(rectControl, "下", GUIMgr.gsButton)) {
                        em.Move(MoveDirection.UD, -0.002f);
                    }
                    rectControl.x += rectControl.width;
                    if (GUI.RepeatButton(rectControl, "前", GUIMgr.gsButton)) {
                        em.Move(MoveDirection.FR, 0.002f);
                    }
                    rectControl.x += rectControl.width;
                    if (GUI.RepeatButton(rectControl, "奥", GUIMgr.gsButton)) {
                        em.Move(MoveDirection.FR, -0.002f);
                    }
                }

                rectControl.x = rectTemp.x;
                rectControl.width = GUIMgr.fontSize * 10;
                rectControl.y += rectControl.height + GUIMgr.margin;
                colorTemp = GUI.color;
                colorBg = GUI.backgroundColor;
                if (em.enableClick) {
                    GUI.color = Color.green;
                    GUI.backgroundColor = Color.green;
                }
                if (GUI.Button(rectControl, em.enableClick ? "クリック選択停止" : "クリック選択", GUIMgr.gsButton)) {
                    em.ChangeClickState();
                }
                GUI.color = colorTemp;
                GUI.backgroundColor = colorBg;
                rectControl.x += rectControl.width;
                rectControl.width = GUIMgr.fontSize * 2;
                if (GUI.Button(rectControl, "※", GUIMgr.gsButton)) {
                    am.Show(!am.show, GUIMgr.fontSize);
                }

                rectControl.x = rectTemp.x;
                rectControl.width = GUIMgr.fontSize * 2;
                rectControl.y += rectControl.height + GUIMgr.margin;
                if (GUI.Button(rectControl, "<", GUIMgr.gsButton)) {
                    mm.SelectPrev();
                }
                rectControl.x += rectControl.width;
                if (GUI.Button(rectControl, ">", GUIMgr.gsButton)) {
                    mm.SelectNext();
                }
                rectControl.x += rectControl.width;
                rectControl.width = GUIMgr.fontSize * 8;
                GUI.Label(rectControl, mm.sCurrent, GUIMgr.gsLabel);

                rectControl.x = rectTemp.x;
                rectControl.width = GUIMgr.fontSize * 10;
                rectControl.y += rectControl.height + GUIMgr.margin;
                // The attach callback passes the picked index and mm.iCurrent, read when the pick
                // happens, to em.SetAttachPoint. Unlike the PNG layout, no follow-rotation or
                // camera rows follow it.
                if (GUI.Button(rectControl, em.GetAttachName(), GUIMgr.gsButton)) {
                    combo.Set(new Rect(
                        rectGui.x + rectControl.x, rectGui.y + rectControl.y + GUIMgr.itemHeight,
                        rectControl.width, GUIMgr.itemHeight * ATTACH_NAMES.Length
                    ),
                    ATTACH_NAMES,
                    GUIMgr.fontSize,
                    delegate(int x) {
                        em.SetAttachPoint(x, mm.iCurrent);
                    }
                    );
                }

                rectControl.x = rectTemp.x;
                rectControl.width = rectTemp.width;
                rectControl.y += rectControl.height + GUIMgr.margin / 2;
                rectControl.height = Helper.GetPix(1);
                GUI.DrawTexture(rectControl, texBorder);

                rectControl.x = rectTemp.x;
                rectControl.width = GUIMgr.fontSize * 10;
                rectControl.y += rectControl.height + GUIMgr.margin;
                rectControl.height = GUIMgr.itemHeight;
                // The colour mode is read as an int and indexes PARTICLE_COLORMODE for the button
                // label, so em.GetColorMode() must map into that array. The mode also decides
                // which stop selector and which colour rows are drawn below.
                int iParticleColormode = (int)em.GetColorMode();
                if (GUI.Button(rectControl, PARTICLE_COLORMODE[iParticleColormode], GUIMgr.gsButton)) {
                    combo.Set(new Rect(
                        rectGui.x + rectControl.x, rectGui.y + rectControl.y + GUIMgr.itemHeight,
                        rectControl.width, GUIMgr.itemHeight * PARTICLE_COLORMODE.Length
                    ),
                    PARTICLE_COLORMODE,
                    GUIMgr.fontSize,
                    delegate(int x) {
                        em.SetColorMode(x);
                    }
                    );
                }

                // Modes 1, 3 and 4 edit three colour stops and mode 2 edits two. Any other mode
                // shows no selector and edits whatever em.iColorSelect already holds.
                if (iParticleColormode == 1 ||
                    iParticleColormode == 3 ||
                    iParticleColormode == 4
                ) {
                    // ロータリーコントロール
                    bool[] b2Rotary = new bool[3];
                    // The toggles act as a radio group: only the entry at em.iColorSelect is drawn
                    // checked, so em.iColorSelect must be 0, 1 or 2 here. Clicking an unchecked
                    // toggle makes its result differ from the array, and the handler selects that
                    // toggle's index. Clicking the checked toggle returns false, which also
                    // differs, and re-selects the same index, so it stays on.
                    b2Rotary[em.iColorSelect] = true;

                    rectControl.x = rectTemp.x;
                    rectControl.width = GUIMgr.fontSize * 4;
                    rectControl.y += rectControl.height + GUIMgr.margin;
                    // The toggles read Start, Mid, End from left to right, but their indices are
                    // 0, 2 and 1. Index 1 is End and index 2 is Mid, and 2 is also the index the
                    // mid-position slider below tests for.
                    b1 = GUI.Toggle(rectControl, b2Rotary[0], "Start", GUIMgr.gsToggle);
                    if (b1 != b2Rotary[0]) em.iColorSelect = 0;
                    rectControl.x += rectControl.width;
                    b1 = GUI.Toggle(rectControl, b2Rotary[2], "Mid", GUIMgr.gsToggle);
                    if (b1 != b2Rotary[2]) em.iColorSelect = 2;
                    rectControl.x += rectControl.width;
                    b1 = GUI.Toggle(rectControl, b2Rotary[1], "End", GUIMgr.gsToggle);
                    if (b1 != b2Rotary[1]) em.iColorSelect = 1;
                } else if (iParticleColormode == 2) {
                    // ロータリーコントロールの縮退
                    bool[] b2Rotary = new bool[2];
                    // With two colours the array has two entries, so em.iColorSelect must be 0 or
                    // 1 in mode 2; 色1 selects 0 and 色2 selects 1.
                    b2Rotary[em.iColorSelect] = true;

                    rectControl.x = rectTemp.x;
                    rectControl.width = GUIMgr.fontSize * 6;
                    rectControl.y += rectControl.height + GUIMgr.margin;
                    b1 = GUI.Toggle(rectControl, b2Rotary[0], "色1", GUIMgr.gsToggle);
                    if (b1 != b2Rotary[0]) em.iColorSelect = 0;
                    rectControl.x += rectControl.width;
                    b1 = GUI.Toggle(rectControl, b2Rotary[1], "色2", GUIMgr.gsToggle);
                    if (b1 != b2Rotary[1]) em.iColorSelect = 1;
                }

                // col is the colour of the selected stop. Every row below writes back through
                // em.SetColor with the same em.iColorSelect, so each edit goes to the stop chosen
                // above.
                Color32 col = em.GetColor(em.iColorSelect);
                int iRot;
                float fScale;

                // 透明グラデーション時は数値を操作不可
                if (iParticleColormode != 4) {
                    // In mode 4, the red, green and blue rows are skipped and only alpha is shown.
                    // In mode 3 they are drawn but greyed while the Mid stop (index 2) is
                    // selected, and GUI.enabled returns to isEnable after the blue row.
                    if (iParticleColormode == 3 && em.iColorSelect == 2) GUI.enabled = false;

                    rectControl.x = rectTemp.x;
                    rectControl.width = GUIMgr.fontSize * 8;
                    rectControl.y += rectControl.height + GUIMgr.margin;
                    GUI.Label(rectControl, "赤: " + col.r.ToString(), GUIMgr.gsLabel);
                    rectControl.x += rectControl.width;
                    rectControl.width = GUIMgr.fontSize * 2;
                    // The same byte guards as the PNG colour rows keep each component in 0..255.
                    // The sliders in this column are twelve font sizes wide and have no | reset
                    // button.
                    if (GUI.Button(rectControl, "-1", GUIMgr.gsButton)) {
                        if (col.r > 0) em.SetColor(new Color32((byte)(col.r - 1), col.g, col.b, col.a), em.iColorSelect);
                    }
                    rectControl.x += rectControl.width;
                    rectControl.width = GUIMgr.fontSize * 2;
                    if (GUI.Button(rectControl, "+1", GUIMgr.gsButton)) {
                        if (col.r < 255) em.SetColor(new Color32((byte)(col.r + 1), col.g, col.b, col.a), em.iColorSelect);
                    }

                    rectControl.x = rectTemp.x;
                    rectControl.width = GUIMgr.fontSize * 12;
                    rectControl.y += rectControl.height;
                    iRot = (int)GUI.HorizontalSlider(rectControl, col.r, 0, 255);
                    if (iRot != col.r) {
                        em.SetColor(new Color32((byte)iRot, col.g, col.b, col.a), em.iColorSelect);
                    }

                    rectControl.x = rectTemp.x;
                    rectControl.width = GUIMgr.fontSize * 8;
                    rectControl.y += rectControl.height + GUIMgr.margin;
                    GUI.Label(rectControl, "緑: " + col.g.ToString(), GUIMgr.gsLabel);
                    rectControl.x += rectControl.width;
                    rectControl.width = GUIMgr.fontSize * 2;
                    if (GUI.Button(rectControl, "-1", GUIMgr.gsButton)) {
                        if (col.g > 0) em.SetColor(new Color32(col.r, (byte)(col.g - 1), col.b, col.a), em.iColorSelect);
                    }
                    rectControl.x += rectControl.width;
                    if (GUI.Button(rectControl, "+1", GUIMgr.gsButton)) {
                        if (col.g < 255) em.SetColor(new Color32(col.r, (byte)(col.g + 1), col.b, col.a), em.iColorSelect);
                    }

                    rectControl.x = rectTemp.x;
                    rectControl.width = GUIMgr.fontSize * 12;
                    rectControl.y += rectControl.height;
                    iRot = (int)GUI.HorizontalSlider(rectControl, col.g, 0, 255);
                    if (iRot != col.g) {
                        em.SetColor(new Color32(col.r, (byte)iRot, col.b, col.a), em.iColorSelect);
                    }

                    rectControl.x = rectTemp.x;
                    rectControl.width = GUIMgr.fontSize * 8;
                    rectControl.y += rectControl.height + GUIMgr.margin;
                    GUI.Label(rectControl, "青: " + col.b.ToString(), GUIMgr.gsLabel);
                    rectControl.x += rectControl.width;
                    rectControl.width = GUIMgr.fontSize * 2;
                    if (GUI.Button(rectControl, "-1", GUIMgr.gsButton)) {
                        if (col.b > 0) em.SetColor(new Color32(col.r, col.g, (byte)(col.b - 1), col.a), em.iColorSelect);
                    }
                    rectControl.x += rectControl.width;
                    if (GUI.Button(rectControl, "+1", GUIMgr.gsButton)) {
                        if (col.b < 255) em.SetColor(new Color32(col.r, col.g, (byte)(col.b + 1), col.a), em.iColorSelect);
                    }

                    rectControl.x = rectTemp.x;
                    rectControl.width = GUIMgr.fontSize * 12;
                    rectControl.y += rectControl.height;
                    iRot = (int)GUI.HorizontalSlider(rectControl, col.b, 0, 255);
                    if (iRot != col.b) {
                        em.SetColor(new Color32(col.r, col.g, (byte)iRot, col.a), em.iColorSelect);
                    }

                    GUI.enabled = isEnable;
                }
                // Alpha stays editable in every colour mode, including mode 4 and the greyed Mid
                // case of mode 3, because it is drawn after the RGB block has restored
                // GUI.enabled.
                rectControl.x = rectTemp.x;
                rectControl.width = GUIMgr.fontSize * 8;
                rectControl.y += rectControl.height + GUIMgr.margin;
                GUI.Label(rectControl, "透: " + col.a.ToString(), GUIMgr.gsLabel);
                rectControl.x += rectControl.width;
                rectControl.width = GUIMgr.fontSize * 2;
                if (GUI.Button(rectControl, "-1", GUIMgr.gsButton)) {
                    if (col.a > 0) em.SetColor(new Color32(col.r, col.g, col.b, (byte)(col.a - 1)), em.iColorSelect);
                }
                rectControl.x += rectControl.width;
                if (GUI.Button(rectControl, "+1", GUIMgr.gsButton)) {
                    if (col.a < 255) em.SetColor(new Color32(col.r, col.g, col.b, (byte)(col.a + 1)), em.iColorSelect);
                }

                rectControl.x = rectTemp.x;
                rectControl.width = GUIMgr.fontSize * 12;
                rectControl.y += rectControl.height;
                iRot = (int)GUI.HorizontalSlider(rectControl, col.a, 0, 255);
                if (iRot != col.a) {
                    em.SetColor(new Color32(col.r, col.g, col.b, (byte)iRot), em.iColorSelect);
                }

                // グラデーション設定UI
                if (iParticleColormode == 1 ||
                    iParticleColormode == 4 ||
                    iParticleColormode == 3
                ) {
                    // In the gradient modes, em.texColorGradient is drawn twelve font sizes wide.
                    // The position row appears only while Mid is selected; it has a 0..1 slider,
                    // and | resets it to 0.5.
                    rectControl.x = rectTemp.x;
                    rectControl.width = GUIMgr.fontSize * 12;
                    rectControl.y += rectControl.height + GUIMgr.margin;
                    GUI.DrawTexture(rectControl, em.texColorGradient);

                    if (em.iColorSelect == 2) {
                        rectControl.x = rectTemp.x;
                        rectControl.width = GUIMgr.fontSize * 10;
                        rectControl.y += rectControl.height + GUIMgr.margin;
                        fScale = em.GetColorMidPos();
                        GUI.Label(rectControl, "位置: " + fScale.ToString(), GUIMgr.gsLabel);
                        rectControl.x += rectControl.width;
                        rectControl.width = GUIMgr.fontSize * 2;
                        if (GUI.Button(rectControl, "|", GUIMgr.gsButton)) {
                            em.SetColorMidPos(0.5f);
                        }

                        rectControl.x = rectTemp.x;
                        rectControl.width = GUIMgr.fontSize * 12;
                        rectControl.y += rectControl.height;
                        float fPosTemp = GUI.HorizontalSlider(rectControl, fScale, 0f, 1f);
                        if (fPosTemp != fScale) {
                            em.SetColorMidPos(fPosTemp);
                        }
                    }
                }

                // em's render queue slider runs 3000..5000, narrower than the PNG layout's
                // 1500..5000. ±1 and ±10 go through em.SumRenderQueue, and | sets 3200.
                int iQueue = em.GetRenderQueue();
                rectControl.x = rectTemp.x;
                rectControl.width = GUIMgr.fontSize * 12;
                rectControl.y += rectControl.height + GUIMgr.margin;
                GUI.Label(rectControl, "レンダーキュー: " + iQueue.ToString(), GUIMgr.gsLabel);
                rectControl.width = GUIMgr.fontSize * 3;
                rectControl.y += rectControl.height + GUIMgr.margin;
                if (GUI.Button(rectControl, "-10", GUIMgr.gsButton)) em.SumRenderQueue(-10);
                rectControl.x += rectControl.width;
                if (GUI.Button(rectControl, "-1", GUIMgr.gsButton)) em.SumRenderQueue(-1);
                rectControl.x += rectControl.width;
                if (GUI.Button(rectControl, "+1", GUIMgr.gsButton)) em.SumRenderQueue(1);
                rectControl.x += rectControl.width;
                if (GUI.Button(rectControl, "+10", GUIMgr.gsButton)) em.SumRenderQueue(10);

                rectControl.x = rectTemp.x;
                rectControl.width = GUIMgr.fontSize * 10;
                rectControl.y += rectControl.height;
                int iQueueTemp = (int)GUI.HorizontalSlider(rectControl, iQueue, 3000, 5000);
                if (iQueueTemp != iQueue) {
                    em.SetRenderQueue(iQueueTemp);
                }
                rectControl.x += rectControl.width;
                rectControl.width = GUIMgr.fontSize * 2;
                if (GUI.Button(rectControl, "|", GUIMgr.gsButton)) em.SetRenderQueue(3200);

                // The first column's bottom becomes fGuiHeight before the other two columns are
                // laid out; only the delete button in the second column can increase it.
                fGuiHeight = rectControl.y + rectControl.height + GUIMgr.margin;

                // 2列

                rectControl.y = fSelectImageline;
                rectControl.x = fLeftR;

                rectControl.width = GUIMgr.fontSize * 10;
                // The second column begins one row above fSelectImageline. That row's y is the
                // mode-button row plus one item height, one margin and the separator's height.
                // Subtracting one item height and one margin therefore puts the render-mode button
                // level with the mode buttons, lower only by the separator's height.
                rectControl.y -= rectControl.height + GUIMgr.margin;
                rectControl.height = GUIMgr.itemHeight;
                // The label comes from em.GetParticleRenderMode(), and the callback passes the
                // picked PARTICLE_RENDERMODE index to em.SetParticleRenderMode.
                if (GUI.Button(rectControl, em.GetParticleRenderMode(), GUIMgr.gsButton)) {
                    combo.Set(new Rect(
                        rectGui.x + rectControl.x, rectGui.y + rectControl.y + GUIMgr.itemHeight,
                        rectControl.width, GUIMgr.itemHeight * PARTICLE_RENDERMODE.Length
                    ),
                    PARTICLE_RENDERMODE,
                    GUIMgr.fontSize,
                    delegate(int x) {
                        em.SetParticleRenderMode(x);
                    }
                    );
                }

                string sInput = GuiTmp.renderval;
                // The length row appears only for the stretch and mesh render modes. In stretch
                // mode it has a plain label; in mesh mode the label is a button that flips em's
                // render bool between 幅X and 幅Y.
                if (em.GetIsParticleRenderMode_Stretch() || em.GetIsParticleRenderMode_Mesh()) {
                    rectControl.x = fLeftR;
                    rectControl.width = GUIMgr.fontSize * 6.5f;
                    rectControl.y += rectControl.height + GUIMgr.margin;
                    fScale = em.GetRenderVal();
                    if (em.GetIsParticleRenderMode_Stretch()) GUI.Label(rectControl, "引延し量", GUIMgr.gsLabel);
                    else {
                        b1 = em.GetRenderBool();
                        if (GUI.Button(rectControl, em.GetRenderBool() ? "幅X" : "幅Y", GUIMgr.gsButton)) {
                            em.SetRenderBool(!b1);
                        }
                    }
                    if (GuiTmp.renderval == string.Empty) GuiTmp.renderval = fScale.ToString();
                    sInput = GuiTmp.renderval;

                    rectControl.x += rectControl.width;
                    rectControl.width = GUIMgr.fontSize * 5.5f;
                    sInput = GUI.TextField(rectControl, GuiTmp.renderval, GUIMgr.gsText);
                    // After a valid entry, the field shows em.GetRenderVal() read back rather than
                    // the typed text, so it displays whatever em stored; a rejected entry shows
                    // sFloat. The 0..1 bounds match the slider.
                    if (sInput != GuiTmp.renderval) {
                        string sFloat;
                        float fTemp;
                        if (TextToFloat(0, 1, sInput, out sFloat, out fTemp)) {
                            fScale = fTemp;
                            em.SetRenderVal(fScale);
                            GuiTmp.renderval = em.GetRenderVal().ToString();
                        } else GuiTmp.renderval = sFloat;
                    }

                    rectControl.x = fLeftR;
                    rectControl.width = GUIMgr.fontSize * 10;
                    rectControl.y += rectControl.height;
                    fScale = GUI.HorizontalSlider(rectControl, fScale, 0, 1);
                    if (fScale != em.GetRenderVal()) {
                        em.SetRenderVal(fScale);
                        GuiTmp.renderval = em.GetRenderVal().ToString();
                    }
                    rectControl.x += rectControl.width;
                    rectControl.width = GUIMgr.fontSize * 2;
                    // The reset value depends on the mode: 0.1 for stretch and 1 otherwise.
                    if (GUI.Button(rectControl, "|", GUIMgr.gsButton)) {
                        if (em.GetIsParticleRenderMode_Stretch()) em.SetRenderVal(0.1f);
                        else em.SetRenderVal(1);
                        GuiTmp.renderval = em.GetRenderVal().ToString();
                    }
                }

                // The launch direction uses the same ±179 guards and whole-degree slider as the
                // PNG rotation rows, but only X and Y have controls; Z is carried through
                // unchanged in every write.
                Vector3 v3Rot = em.GetRotation();
                rectControl.x = fLeftR;
                rectControl.width = GUIMgr.fontSize * 8;
                rectControl.y += rectControl.height + GUIMgr.margin;
                GUI.Label(rectControl, "発射向きX: " + v3Rot.x.ToString(), GUIMgr.gsLabel);
                rectControl.x += rectControl.width;
                rectControl.width = GUIMgr.fontSize * 2;
                if (GUI.Button(rectControl, "-1", GUIMgr.gsButton)) {
                    if (v3Rot.x >= -179) em.SetRotation(new Vector3(v3Rot.x - 1, v3Rot.y, v3Rot.z));
                }
                rectControl.x += rectControl.width;
                if (GUI.Button(rectControl, "+1", GUIMgr.gsButton)) {
                    if (v3Rot.x <= 179) em.SetRotation(new Vector3(v3Rot.x + 1, v3Rot.y, v3Rot.z));
                }

                rectControl.x = fLeftR;
                rectControl.width = GUIMgr.fontSize * 10;
                rectControl.y += rectControl.height;
                // The truncated slider value is stored in a float, but it still holds only whole
                // degrees, as in the PNG rows.
                float fRotVal = (int)GUI.HorizontalSlider(rectControl, v3Rot.x, -180, 180);
                if (fRotVal != v3Rot.x) {
                    em.SetRotation(new Vector3(fRotVal, v3Rot.y, v3Rot.z));
                }
                rectControl.x += rectControl.width;
                rectControl.width = GUIMgr.fontSize * 2;
                if (GUI.Button(rectControl, "|", GUIMgr.gsButton)) { em.SetRotation(new Vector3(0, v3Rot.y, v3Rot.z)); }

                rectControl.x = fLeftR;
                rectControl.width = GUIMgr.fontSize * 8;
                rectControl.y += rectControl.height + GUIMgr.margin;
                GUI.Label(rectControl, "発射向きY: " + v3Rot.y.ToString(), GUIMgr.gsLabel);
                rectControl.x += rectControl.width;
                rectControl.width = GUIMgr.fontSize * 2;
                if (GUI.Button(rectControl, "-1", GUIMgr.gsButton)) {
                    if (v3Rot.y >= -179) em.SetRotation(new Vector3(v3Rot.x, v3Rot.y - 1, v3Rot.z));
                }
                rectControl.x += rectControl.width;
                if (GUI.Button(rectControl, "+1", GUIMgr.gsButton)) {
                    if (v3Rot.y <= 179) em.SetRotation(new Vector3(v3Rot.x, v3Rot.y + 1, v3Rot.z));
                }

                rectControl.x = fLeftR;
                rectControl.width = GUIMgr.fontSize * 10;
                rectControl.y += rectControl.height;
                fRotVal = (int)GUI.HorizontalSlider(rectControl, v3Rot.y, -180, 180);
                if (fRotVal != v3Rot.y) {
                    em.SetRotation(new Vector3(v3Rot.x, fRotVal, v3Rot.z));
                }
                rectControl.x += rectControl.width;
                rectControl.width = GUIMgr.fontSize * 2;
                if (GUI.Button(rectControl, "|", GUIMgr.gsButton)) { em.SetRotation(new Vector3(v3Rot.x, 0, v3Rot.z)); }

                rectControl.x = fLeftR;
                rectControl.width = GUIMgr.fontSize * 8;
                rectControl.y += rectControl.height + GUIMgr.margin;
                // v3Rot is reused for the gravity direction. Again, only X and Y have controls and
                // Z passes through unchanged.
                v3Rot = em.GetGravityRotation();
                GUI.Label(rectControl, "重力向きX:" + v3Rot.x, GUIMgr.gsLabel);
                rectControl.x += rectControl.width;
                rectControl.width = GUIMgr.fontSize * 2;
                if (GUI.Button(rectControl, "-1", GUIMgr.gsButton)) {
                    if (v3Rot.x >= -179) em.SetGravityRotation(new Vector3(v3Rot.x - 1, v3Rot.y, v3Rot.z));
                }
                rectControl.x += rectControl.width;
                if (GUI.Button(rectControl, "+1", GUIMgr.gsButton)) {
                    if (v3Rot.x <= 179) em.SetGravityRotation(new Vector3(v3Rot.x + 1, v3Rot.y, v3Rot.z));
                }

                rectControl.x = fLeftR;
                rectControl.width = GUIMgr.fontSize * 10;
                rectControl.y += rectControl.height;
                fRotVal = (int)GUI.HorizontalSlider(rectControl, v3Rot.x, -180, 180);
                if (fRotVal != v3Rot.x) {
                    em.SetGravityRotation(new Vector3(fRotVal, v3Rot.y, v3Rot.z));
                }
                rectControl.x += rectControl.width;
                rectControl.width = GUIMgr.fontSize * 2;
                if (GUI.Button(rectControl, "|", GUIMgr.gsButton)) { em.SetGravityRotation(new Vector3(0, v3Rot.y, v3Rot.z)); }

                rectControl.x = fLeftR;
                rectControl.width = GUIMgr.fontSize * 8;
                rectControl.y += rectControl.height + GUIMgr.margin;
                GUI.Label(rectControl, "重力向きY:" + v3Rot.y, GUIMgr.gsLabel);
                rectControl.x += rectControl.width;
                rectControl.width = GUIMgr.fontSize * 2;
                if (GUI.Button(rectControl, "-1", GUIMgr.gsButton)) {
                    if (v3Rot.y >= -179) em.SetGravityRotation(new Vector3(v3Rot.x, v3Rot.y - 1, v3Rot.z));
                }
                rectControl.x += rectControl.width;
                if (GUI.Button(rectControl, "+1", GUIMgr.gsButton)) {
                    if (v3Rot.y <= 179) em.SetGravityRotation(new Vector3(v3Rot.x, v3Rot.y + 1, v3Rot.z));
                }

                rectControl.x = fLeftR;
                rectControl.width = GUIMgr.fontSize * 10;
                rectControl.y += rectControl.height;
                fRotVal = (int)GUI.HorizontalSlider(rectControl, v3Rot.y, -180, 180);
                if (fRotVal != v3Rot.y) {
                    em.SetGravityRotation(new Vector3(v3Rot.x, fRotVal, v3Rot.z));
                }
                rectControl.x += rectControl.width;
                rectControl.width = GUIMgr.fontSize * 2;
                if (GUI.Button(rectControl, "|", GUIMgr.gsButton)) { em.SetGravityRotation(new Vector3(v3Rot.x, 0, v3Rot.z)); }

                // The gravity button flips em's random flag. While the flag is set, the label
                // reads 重力L and a second 重力H row is shown. Both fields accept −10..10, and |
                // resets each to 0.
                bool bGravityRandom = em.GetIsGravityRandom();
                rectControl.x = fLeftR;
                rectControl.width = GUIMgr.fontSize * 6.5f;
                rectControl.y += rectControl.height + GUIMgr.margin;
                fScale = em.GetGravity();
                if (GUI.Button(rectControl, bGravityRandom ? "重力L" : "重力", GUIMgr.gsButton)) {
                    em.SetIsGravityRandom(!bGravityRandom);
                }
                if (GuiTmp.gravity == string.Empty) GuiTmp.gravity = fScale.ToString();
                sInput = GuiTmp.gravity;

                rectControl.x += rectControl.width;
                rectControl.width = GUIMgr.fontSize * 5.5f;
                sInput = GUI.TextField(rectControl, GuiTmp.gravity, GUIMgr.gsText);
                if (sInput != GuiTmp.gravity) {
                    string sFloat;
                    float fTemp;
                    if (TextToFloat(-10, 10, sInput, out sFloat, out fTemp)) {
                        fScale = fTemp;
                        em.SetGravity(fScale);
                    }
                    GuiTmp.gravity = sFloat;
                }

                rectControl.x = fLeftR;
                rectControl.width = GUIMgr.fontSize * 10;
                rectControl.y += rectControl.height;
                fScale = GUI.HorizontalSlider(rectControl, fScale, -10, 10);
                if (fScale != em.GetGravity()) {
                    GuiTmp.gravity = fScale.ToString();
                    em.SetGravity(fScale);
                }
                rectControl.x += rectControl.width;
                rectControl.width = GUIMgr.fontSize * 2;
                if (GUI.Button(rectControl, "|", GUIMgr.gsButton)) { GuiTmp.gravity = "0"; em.SetGravity(0); }

                if (bGravityRandom) {
                    rectControl.x = fLeftR;
                    rectControl.width = GUIMgr.fontSize * 6.5f;
                    rectControl.y += rectControl.height + GUIMgr.margin;
                    fScale = em.GetGravityH();
                    GUI.Label(rectControl, "重力H:", GUIMgr.gsLabel);
                    if (GuiTmp.gravityH == string.Empty) GuiTmp.gravityH = fScale.ToString();
                    sInput = GuiTmp.gravityH;

                    rectControl.x += rectControl.width;
                    rectControl.width = GUIMgr.fontSize * 5.5f;
                    sInput = GUI.TextField(rectControl, GuiTmp.gravityH, GUIMgr.gsText);
                    if (sInput != GuiTmp.gravityH) {
                        string sFloat;
                        float fTemp;
                        if (TextToFloat(-10, 10, sInput, out sFloat, out fTemp)) {
                            fScale = fTemp;
                            em.SetGravityH(fScale);
                        }
                        GuiTmp.gravityH = sFloat;
                    }

                    rectControl.x = fLeftR;
                    rectControl.width = GUIMgr.fontSize * 10;
                    rectControl.y += rectControl.height;
                    fScale = GUI.HorizontalSlider(rectControl, fScale, -10, 10);
                    if (fScale != em.GetGravityH()) {
                        GuiTmp.gravityH = fScale.ToString();
                        em.SetGravityH(fScale);
                    }
                    rectControl.x += rectControl.width;
                    rectControl.width = GUIMgr.fontSize * 2;
                    if (GUI.Button(rectControl, "|", GUIMgr.gsButton)) { GuiTmp.gravityH = "0"; em.SetGravityH(0); }
                }

                rectControl.x = fLeftR;
                rectControl.width = GUIMgr.fontSize * 6.5f;
                rectControl.y += rectControl.height + GUIMgr.margin;
                fScale = em.GetSpread();
                bool isSpreadSphere = em.GetIsSpreadSphere();

                // This button flips between sphere and circle spread, and its label shows which is
                // active. The field and slider use 0..10 and show em.GetSpread() read back after
                // each write; | sets 0.1.
                if (GUI.Button(rectControl, isSpreadSphere ? "発射位置(球):" : "発射位置(円):", GUIMgr.gsButton)) {
                    em.SetIsSpreadSphere(!isSpreadSphere);
                }

                if (GuiTmp.spread == string.Empty) GuiTmp.spread = fScale.ToString();
                sInput = GuiTmp.spread;

                rectControl.x += rectControl.width;
                rectControl.width = GUIMgr.fontSize * 5.5f;
                sInput = GUI.TextField(rectControl, GuiTmp.spread, GUIMgr.gsText);
                if (sInput != GuiTmp.spread) {
                    string sFloat;
                    float fTemp;
                    if (TextToFloat(0, 10, sInput, out sFloat, out fTemp)) {
                        fScale = fTemp;
                        em.SetSpread(fScale);
                        GuiTmp.spread = em.GetSpread().ToString();
                    } else GuiTmp.spread = sFloat;
                }

                rectControl.x = fLeftR;
                rectControl.width = GUIMgr.fontSize * 10;
                rectControl.y += rectControl.height;
                fScale = GUI.HorizontalSlider(rectControl, fScale, 0, 10);
                if (fScale != em.GetSpread()) {
                    em.SetSpread(fScale);
                    GuiTmp.spread = em.GetSpread().ToString();
                }
                rectControl.x += rectControl.width;
                rectControl.width = GUIMgr.fontSize * 2;
                if (GUI.Button(rectControl, "|", GUIMgr.gsButton)) {
                    em.SetSpread(0.1f);
                    GuiTmp.spread = em.GetSpread().ToString();
                }

                rectControl.x = fLeftR;
                rectControl.width = GUIMgr.fontSize * 6.5f;
                rectControl.y += rectControl.height + GUIMgr.margin;
                // The inner spread row uses the same read-back pattern with 0..10 and resets to 0.
                fScale = em.GetSpreadInner();
                GUI.Label(rectControl, "位置内側:", GUIMgr.gsLabel);
                if (GuiTmp.spreadInner == string.Empty) GuiTmp.spreadInner = fScale.ToString();
                sInput = GuiTmp.spreadInner;

                rectControl.x += rectControl.width;
                rectControl.width = GUIMgr.fontSize * 5.5f;
                sInput = GUI.TextField(rectControl, GuiTmp.spreadInner, GUIMgr.gsText);
                if (sInput != GuiTmp.spreadInner) {
                    string sFloat;
                    float fTemp;
                    if (TextToFloat(0, 10, sInput, out sFloat, out fTemp)) {
                        fScale = fTemp;
                        em.SetSpreadInner(fScale);
                        GuiTmp.spreadInner = em.GetSpreadInner().ToString();
                    } else GuiTmp.spreadInner = sFloat;
                }

                rectControl.x = fLeftR;
                rectControl.width = GUIMgr.fontSize * 10;
                rectControl.y += rectControl.height;
                fScale = GUI.HorizontalSlider(rectControl, fScale, 0, 10);
                if (fScale != em.GetSpreadInner()) {
                    em.SetSpreadInner(fScale);
                    GuiTmp.spreadInner = em.GetSpreadInner().ToString();
                }
                rectControl.x += rectControl.width;
                rectControl.width = GUIMgr.fontSize * 2;
                if (GUI.Button(rectControl, "|", GUIMgr.gsButton)) {
                    em.SetSpreadInner(0);
                    GuiTmp.spreadInner = em.GetSpreadInner().ToString();
                }

                // The angle accepts −180..180 from either the text field or the slider; | resets
                // it to 10, not 0.
                rectControl.x = fLeftR;
                rectControl.width = GUIMgr.fontSize * 6.5f;
                rectControl.y += rectControl.height + GUIMgr.margin;
                fScale = em.GetAngle();
                GUI.Label(rectControl, "発射角度:", GUIMgr.gsLabel);
                if (GuiTmp.angle == string.Empty) GuiTmp.angle = fScale.ToString();
                sInput = GuiTmp.angle;

                rectControl.x += rectControl.width;
                rectControl.width = GUIMgr.fontSize * 5.5f;
                sInput = GUI.TextField(rectControl, GuiTmp.angle, GUIMgr.gsText);
                if (sInput != GuiTmp.angle) {
                    // 文字列→数値変換
                    string sFloat;
                    float fTemp;
                    if (TextToFloat(-180, 180, sInput, out sFloat, out fTemp)) {
                        fScale = fTemp;
                        em.SetAngle(fScale);
                    }
                    GuiTmp.angle = sFloat;
                }

                rectControl.x = fLeftR;
                rectControl.width = GUIMgr.fontSize * 10;
                rectControl.y += rectControl.height;
                fScale = GUI.HorizontalSlider(rectControl, fScale, -180, 180);
                if (fScale != em.GetAngle()) {
                    GuiTmp.angle = fScale.ToString();
                    em.SetAngle(fScale);
                }
                rectControl.x += rectControl.width;
                rectControl.width = GUIMgr.fontSize * 2;
                if (GUI.Button(rectControl, "|", GUIMgr.gsButton)) { GuiTmp.angle = "10"; em.SetAngle(10); }

                rectControl.x = fLeftR;
                rectControl.width = GUIMgr.fontSize * 8;
                rectControl.y += rectControl.height + GUIMgr.margin;
                // Switching the rotation mode also zeroes the rotation, because the two modes use
                // different ranges: −180..180 when the toggle is on and 0..180 when it is off.
                // bRotary_ holds the toggle's new value, so the −1 floor and the slider range
                // follow a change in the same pass. From 0 with the toggle off, −1 stays at 0;
                // with it on, −1 gives −1.
                iQueue = em.GetParticleRotation();
                bool bRotary = em.GetParticleRotationMode();
                bool bRotary_ = GUI.Toggle(rectControl, bRotary, "回転: " + iQueue.ToString(), GUIMgr.gsToggle);
                if (bRotary != bRotary_) {
                    em.SetParticleRotationMode(bRotary_);
                    em.SetParticleRotation(0);
                }
                rectControl.x += rectControl.width;
                rectControl.width = GUIMgr.fontSize * 2;
                if (GUI.Button(rectControl, "-1", GUIMgr.gsButton)) {
                    if (bRotary_) {
                        if (--iQueue < -180) iQueue = -180;
                    } else {
                        if (--iQueue < 0) iQueue = 0;
                    }
                    em.SetParticleRotation(iQueue);
                }
                rectControl.x += rectControl.width;
                if (GUI.Button(rectControl, "+1", GUIMgr.gsButton)) {
                    if (++iQueue > 180) iQueue = 180;
                    em.SetParticleRotation(iQueue);
                }

                rectControl.x = fLeftR;
                rectControl.width = GUIMgr.fontSize * 10;
                rectControl.y += rectControl.height;
                if (bRotary_)
                    iQueueTemp = (int)GUI.HorizontalSlider(rectControl, iQueue, -180, 180);
                else
                    iQueueTemp = (int)GUI.HorizontalSlider(rectControl, iQueue, 0, 180);
                if (iQueue != iQueueTemp) {
                    em.SetParticleRotation(iQueueTemp);
                }
                rectControl.x += rectControl.width;
                rectControl.width = GUIMgr.fontSize * 2;
                if (GUI.Button(rectControl, "|", GUIMgr.gsButton)) em.SetParticleRotation(0);

                // bScaleRandom holds the random-scale flag here and is reused further down for the
                // size-by-life flag. In random mode the button reads スケールL and a スケールH row
                // follows; both accept 0..0.5 and reset to 0.1.
                bool bScaleRandom = em.GetIsScaleRandom();
                rectControl.x = fLeftR;
                rectControl.width = GUIMgr.fontSize * 6.5f;
                rectControl.y += rectControl.height + GUIMgr.margin;
                fScale = em.GetScaleL();
                if (GUI.Button(rectControl, bScaleRandom ? "スケールL" : "スケール", GUIMgr.gsButton)) {
                    em.SetIsScaleRandom(!bScaleRandom);
                }
                if (GuiTmp.scaleL == string.Empty) GuiTmp.scaleL = fScale.ToString();
                sInput = GuiTmp.scaleL;

                rectControl.x += rectControl.width;
                rectControl.width = GUIMgr.fontSize * 5.5f;
                sInput = GUI.TextField(rectControl, GuiTmp.scaleL, GUIMgr.gsText);
                if (sInput != GuiTmp.scaleL) {
                    string sFloat;
                    float fTemp;
                    if (TextToFloat(0, 0.5f, sInput, out sFloat, out fTemp)) {
                        fScale = fTemp;
                        em.SetScaleL(fScale);
                    }
                    GuiTmp.scaleL = sFloat;
                }

                rectControl.x = fLeftR;
                rectControl.width = GUIMgr.fontSize * 10;
                rectControl.y += rectControl.height;
                fScale = GUI.HorizontalSlider(rectControl, fScale, 0f, 0.5f);
                if (fScale != em.GetScaleL()) {
                    GuiTmp.scaleL = fScale.ToString();
                    em.SetScaleL(fScale);
                }
                rectControl.x += rectControl.width;
                rectControl.width = GUIMgr.fontSize * 2;
                if (GUI.Button(rectControl, "|", GUIMgr.gsButton)) { GuiTmp.scaleL = "0.1"; em.SetScaleL(0.1f); }

                if (bScaleRandom) {
                    rectControl.x = fLeftR;
                    rectControl.width = GUIMgr.fontSize * 6.5f;
                    rectControl.y += rectControl.height + GUIMgr.margin;
                    fScale = em.GetScaleH();
                    GUI.Label(rectControl, "スケールH:", GUIMgr.gsLabel);
                    if (GuiTmp.scaleH == string.Empty) GuiTmp.scaleH = fScale.ToString();
                    sInput = GuiTmp.scaleH;

                    rectControl.x += rectControl.width;
                    rectControl.width = GUIMgr.fontSize * 5.5f;
                    sInput = GUI.TextField(rectControl, GuiTmp.scaleH, GUIMgr.gsText);
                    if (sInput != GuiTmp.scaleH) {
                        string sFloat;
                        float fTemp;
                        if (TextToFloat(0, 0.5f, sInput, out sFloat, out fTemp)) {
                            fScale = fTemp;
                            em.SetScaleH(fScale);
                        }
                        GuiTmp.scaleH = sFloat;
                    }

                    rectControl.x = fLeftR;
                    rectControl.width = GUIMgr.fontSize * 10;
                    rectControl.y += rectControl.height;
                    fScale = GUI.HorizontalSlider(rectControl, fScale, 0, 0.5f);
                    if (fScale != em.GetScaleH()) {
                        GuiTmp.scaleH = fScale.ToString();
                        em.SetScaleH(fScale);
                    }
                    rectControl.x += rectControl.width;
                    rectControl.width = GUIMgr.fontSize * 2;
                    if (GUI.Button(rectControl, "|", GUIMgr.gsButton)) { GuiTmp.scaleH = "0.1"; em.SetScaleH(0.1f); }
                }

                // Launch speed uses the same L/H pattern, with bounds 0..30 and a reset value of
                // 1.
                bool bSpeed = em.GetIsSpeedRandom();
                rectControl.x = fLeftR;
                rectControl.width = GUIMgr.fontSize * 6.5f;
                rectControl.y += rectControl.height + GUIMgr.margin;
                fScale = em.GetSpeed();
                if (GUI.Button(rectControl, bSpeed ? "発射速L" : "発射速", GUIMgr.gsButton)) {
                    em.SetIsSpeedRandom(!bSpeed);
                }
                if (GuiTmp.speed == string.Empty) GuiTmp.speed = fScale.ToString();
                sInput = GuiTmp.speed;

                rectControl.x += rectControl.width;
                rectControl.width = GUIMgr.fontSize * 5.5f;
                sInput = GUI.TextField(rectControl, GuiTmp.speed, GUIMgr.gsText);
                if (sInput != GuiTmp.speed) {
                    string sFloat;
                    float fTemp;
                    if (TextToFloat(0, 30, sInput, out sFloat, out fTemp)) {
                        fScale = fTemp;
                        em.SetSpeed(fScale);
                    }
                    GuiTmp.speed = sFloat;
                }

                rectControl.x = fLeftR;
                rectControl.width = GUIMgr.fontSize * 10;
                rectControl.y += rectControl.height;
                fScale = GUI.HorizontalSlider(rectControl, fScale, 0f, 30f);
                if (fScale != em.GetSpeed()) {
                    GuiTmp.speed = fScale.ToString();
                    em.SetSpeed(fScale);
                }
                rectControl.x += rectControl.width;
                rectControl.width = GUIMgr.fontSize * 2;
                if (GUI.Button(rectControl, "|", GUIMgr.gsButton)) { GuiTmp.speed = "1"; em.SetSpeed(1); }

                if (bSpeed) {
                    rectControl.x = fLeftR;
                    rectControl.width = GUIMgr.fontSize * 6.5f;
                    rectControl.y += rectControl.height + GUIMgr.margin;
                    fScale = em.GetSpeedH();
                    GUI.Label(rectControl, "発射速H:", GUIMgr.gsLabel);
                    if (GuiTmp.speedH == string.Empty) GuiTmp.speedH = fScale.ToString();
                    sInput = GuiTmp.speedH;

                    rectControl.x += rectControl.width;
                    rectControl.width = GUIMgr.fontSize * 5.5f;
                    sInput = GUI.TextField(rectControl, GuiTmp.speedH, GUIMgr.gsText);
                    if (sInput != GuiTmp.speedH) {
                        string sFloat;
                        float fTemp;
                        if (TextToFloat(0, 30, sInput, out sFloat, out fTemp)) {
                            fScale = fTemp;
                            em.SetSpeedH(fScale);
                        }
                        GuiTmp.speedH = sFloat;
                    }

                    rectControl.x = fLeftR;
                    rectControl.width = GUIMgr.fontSize * 10;
                    rectControl.y += rectControl.height;
                    fScale = GUI.HorizontalSlider(rectControl, fScale, 0, 30);
                    if (fScale != em.GetSpeedH()) {
                        GuiTmp.speedH = fScale.ToString();
                        em.SetSpeedH(fScale);
                    }
                    rectControl.x += rectControl.width;
                    rectControl.width = GUIMgr.fontSize * 2;
                    if (GUI.Button(rectControl, "|", GUIMgr.gsButton)) { GuiTmp.speedH = "1"; em.SetSpeedH(1); }
                }

                rectControl.x = fLeftR;
                rectControl.width = GUIMgr.fontSize * 6.5f;
                rectControl.y += rectControl.height + GUIMgr.margin;
                // Lifetime accepts 0..20 and resets to 1.
                fScale = em.GetLife();
                GUI.Label(rectControl, "寿命:", GUIMgr.gsLabel);
                if (GuiTmp.life == string.Empty) GuiTmp.life = fScale.ToString();
                sInput = GuiTmp.life;

                rectControl.x += rectControl.width;
                rectControl.width = GUIMgr.fontSize * 5.5f;
                sInput = GUI.TextField(rectControl, GuiTmp.life, GUIMgr.gsText);
                if (sInput != GuiTmp.life) {
                    string sFloat;
                    float fTemp;
                    if (TextToFloat(0, 20, sInput, out sFloat, out fTemp)) {
                        fScale = fTemp;
                        em.SetLife(fScale);
                    }
                    GuiTmp.life = sFloat;
                }

                rectControl.x = fLeftR;
                rectControl.width = GUIMgr.fontSize * 10;
                rectControl.y += rectControl.height;
                fScale = GUI.HorizontalSlider(rectControl, fScale, 0f, 20f);
                if (fScale != em.GetLife()) {
                    GuiTmp.life = fScale.ToString();
                    em.SetLife(fScale);
                }
                rectControl.x += rectControl.width;
                rectControl.width = GUIMgr.fontSize * 2;
                if (GUI.Button(rectControl, "|", GUIMgr.gsButton)) { GuiTmp.life = "1"; em.SetLife(1); }

                rectControl.x = fLeftR;
                rectControl.width = GUIMgr.fontSize * 6.5f;
                rectControl.y += rectControl.height + GUIMgr.margin;
                fScale = em.GetEmissionRate();
                // Each click cycles the emit mode 0 → 1 → 2 → 0; from 2 the increment gives 3,
                // which wraps to 0. Mode 0 labels the button 量 and shows only the rate row, mode 1
                // adds the timer row, and mode 2 adds the duration row as well.
                int iEmitMode = em.GetEmitMode();
                string sButtonLabel;

                switch (iEmitMode) {
                    case 1:
                        sButtonLabel = "量:mode1";
                        break;
                    case 2:
                        sButtonLabel = "量:mode2";
                        break;
                    default:
                        sButtonLabel = "量";
                        break;
                }

                if (GUI.Button(rectControl, sButtonLabel, GUIMgr.gsButton)) {
                    if (++iEmitMode > 2) {
                        iEmitMode = 0;
                    }
                    em.SetEmitMode(iEmitMode);
                }
                if (GuiTmp.emission == string.Empty) GuiTmp.emission = fScale.ToString();
                sInput = GuiTmp.emission;

                rectControl.x += rectControl.width;
                rectControl.width = GUIMgr.fontSize * 5.5f;
                sInput = GUI.TextField(rectControl, GuiTmp.emission, GUIMgr.gsText);
                if (sInput != GuiTmp.emission) {
                    string sFloat;
                    float fTemp;
                    // The emission rate accepts 0..2000, and | resets it to 10.
                    if (TextToFloat(0, 2000, sInput, out sFloat, out fTemp)) {
                        fScale = fTemp;
                        em.SetEmissionRate(fScale);
                    }
                    GuiTmp.emission = sFloat;
                }

                rectControl.x = fLeftR;
                rectControl.width = GUIMgr.fontSize * 10;
                rectControl.y += rectControl.height;
                fScale = GUI.HorizontalSlider(rectControl, fScale, 0f, 2000f);
                if (fScale != em.GetEmissionRate()) {
                    GuiTmp.emission = fScale.ToString();
                    em.SetEmissionRate(fScale);
                }
                rectControl.x += rectControl.width;
                rectControl.width = GUIMgr.fontSize * 2;
                if (GUI.Button(rectControl, "|", GUIMgr.gsButton)) { GuiTmp.emission = "10"; em.SetEmissionRate(10); }

                if (iEmitMode != 0) {
                    rectControl.x = fLeftR;
                    rectControl.width = GUIMgr.fontSize * 6.5f;
                    rectControl.y += rectControl.height + GUIMgr.margin;
                    // The label shows em.GetEmitTimerNow1() with two decimals, so 1.234 shows as
                    // 1.23. The field and slider edit em.GetEmitTimer1() within 0..10, and | sets
                    // it to 1.
                    fScale = em.GetEmitTimer1();
                    float fTimerNow = em.GetEmitTimerNow1();
                    GUI.Label(rectControl, "タイマー:" + fTimerNow.ToString("F2"), GUIMgr.gsLabel);
                    if (GuiTmp.timer1 == string.Empty) GuiTmp.timer1 = fScale.ToString();
                    sInput = GuiTmp.timer1;

                    rectControl.x += rectControl.width;
                    rectControl.width = GUIMgr.fontSize * 5.5f;
                    sInput = GUI.TextField(rectControl, GuiTmp.timer1, GUIMgr.gsText);
                    if (sInput != GuiTmp.timer1) {
                        string sFloat;
                        float fTemp;
                        if (TextToFloat(0, 10, sInput, out sFloat, out fTemp)) {
                            fScale = fTemp;
                            em.SetEmitTimer1(fScale);
                        }
                        GuiTmp.timer1 = sFloat;
                    }

                    rectControl.x = fLeftR;
                    rectControl.width = GUIMgr.fontSize * 10;
                    rectControl.y += rectControl.height;
                    fScale = GUI.HorizontalSlider(rectControl, fScale, 0f, 10f);
                    if (fScale != em.GetEmitTimer1()) {
                        GuiTmp.timer1 = fScale.ToString();
                        em.SetEmitTimer1(fScale);
                    }
                    rectControl.x += rectControl.width;
                    rectControl.width = GUIMgr.fontSize * 2;
                    if (GUI.Button(rectControl, "|", GUIMgr.gsButton)) { GuiTmp.timer1 = "1"; em.SetEmitTimer1(1); }

                    if (iEmitMode == 2) {
                        rectControl.x = fLeftR;
                        rectControl.width = GUIMgr.fontSize * 6.5f;
                        rectControl.y += rectControl.height + GUIMgr.margin;
                        // The duration row mirrors the timer row using em's second timer getters
                        // and setters, and it appears only in mode 2.
                        fScale = em.GetEmitTimer2();
                        fTimerNow = em.GetEmitTimerNow2();
                        GUI.Label(rectControl, "持続時間:" + fTimerNow.ToString("F2"), GUIMgr.gsLabel);
                        if (GuiTmp.timer2 == string.Empty) GuiTmp.timer2 = fScale.ToString();
                        sInput = GuiTmp.timer1;

                        rectControl.x += rectControl.width;
                        rectControl.width = GUIMgr.fontSize * 5.5f;
                        sInput = GUI.TextField(rectControl, GuiTmp.timer2, GUIMgr.gsText);
                        if (sInput != GuiTmp.timer2) {
                            string sFloat;
                            float fTemp;
                            if (TextToFloat(0, 10, sInput, out sFloat, out fTemp)) {
                                fScale = fTemp;
                                em.SetEmitTimer2(fScale);
                            }
                            GuiTmp.timer2 = sFloat;
                        }

                        rectControl.x = fLeftR;
                        rectControl.width = GUIMgr.fontSize * 10;
                        rectControl.y += rectControl.height;
                        fScale = GUI.HorizontalSlider(rectControl, fScale, 0f, 10f);
                        if (fScale != em.GetEmitTimer2()) {
                            GuiTmp.timer2 = fScale.ToString();
                            em.SetEmitTimer2(fScale);
                        }
                        rectControl.x += rectControl.width;
                        rectControl.width = GUIMgr.fontSize * 2;
                        if (GUI.Button(rectControl, "|", GUIMgr.gsButton)) { GuiTmp.timer2 = "1"; em.SetEmitTimer2(1); }
                    }
                }

                rectControl.x = fLeftR;
                rectControl.width = GUIMgr.fontSize * 8;
                rectControl.y += rectControl.height + GUIMgr.margin;
                // Acceleration is an int in −100..100, and the ±1 buttons clamp at those ends
                // before writing; +1 at 100 writes 100 again.
                iQueue = em.GetSpeedOverLife();
                GUI.Label(rectControl, "加速度: " + iQueue.ToString(), GUIMgr.gsLabel);
                rectControl.x += rectControl.width;
                rectControl.width = GUIMgr.fontSize * 2;
                if (GUI.Button(rectControl, "-1", GUIMgr.gsButton)) {
                    if (--iQueue < -100) iQueue = -100;
                    em.SetSpeedOverLife(iQueue);
                }
                rectControl.x += rectControl.width;
                if (GUI.Button(rectControl, "+1", GUIMgr.gsButton)) {
                    if (++iQueue > 100) iQueue = 100;
                    em.SetSpeedOverLife(iQueue);
                }

                rectControl.x = fLeftR;
                rectControl.width = GUIMgr.fontSize * 10;
                rectControl.y += rectControl.height;
                iQueueTemp = (int)GUI.HorizontalSlider(rectControl, iQueue, -100, 100);
                if (iQueue != iQueueTemp) {
                    em.SetSpeedOverLife(iQueueTemp);
                }
                rectControl.x += rectControl.width;
                rectControl.width = GUIMgr.fontSize * 2;
                if (GUI.Button(rectControl, "|", GUIMgr.gsButton)) { em.SetSpeedOverLife(0); }

                // The button label shows whether size follows life (サイズ/寿命) or speed (サイズ/速度), and
                // a click flips it through em.SetIsScaleByLife. The factor itself is an int in
                // −100..100 with the same clamped steps as acceleration.
                bScaleRandom = em.GetIsScaleByLife();
                rectControl.x = fLeftR;
                rectControl.width = GUIMgr.fontSize * 8;
                rectControl.y += rectControl.height + GUIMgr.margin;
                iQueue = em.GetScaleByLifeOrSpeed();
                if (GUI.Button(rectControl, bScaleRandom ? "サイズ/寿命:" + iQueue.ToString() : "サイズ/速度:" + iQueue.ToString(), GUIMgr.gsButton)) {
                    em.SetIsScaleByLife(!bScaleRandom);
                }
                rectControl.x += rectControl.width;
                rectControl.width = GUIMgr.fontSize * 2;
                if (GUI.Button(rectControl, "-1", GUIMgr.gsButton)) {
                    if (--iQueue < -100) iQueue = -100;
                    em.SetScaleByLifeOrSpeed(iQueue);
                }
                rectControl.x += rectControl.width;
                if (GUI.Button(rectControl, "+1", GUIMgr.gsButton)) {
                    if (++iQueue > 100) iQueue = 100;
                    em.SetScaleByLifeOrSpeed(iQueue);
                }

                rectControl.x = fLeftR;
                rectControl.width = GUIMgr.fontSize * 10;
                rectControl.y += rectControl.height;
                iQueueTemp = (int)GUI.HorizontalSlider(rectControl, iQueue, -100, 100);
                if (iQueue != iQueueTemp) {
                    em.SetScaleByLifeOrSpeed(iQueueTemp);
                }
                rectControl.x += rectControl.width;
                rectControl.width = GUIMgr.fontSize * 2;
                if (GUI.Button(rectControl, "|", GUIMgr.gsButton)) { em.SetScaleByLifeOrSpeed(0); }
                // GUI.enabled is forced on before the delete button, so a disabled object can
                // still be deleted; isEnable is restored afterwards for the third column.
                GUI.enabled = true;

                rectControl.x = fLeftR;
                rectControl.width = GUIMgr.fontSize * 12;
                // This uses the same pinning rule as the PNG layout: the button goes to the larger
                // of two margins below the second column or one row above the first column's
                // bottom.
                rectControl.y = Mathf.Max(rectControl.y + rectControl.height + GUIMgr.margin * 2, fGuiHeight - GUIMgr.itemHeight - GUIMgr.margin);
                if (GUI.Button(rectControl, "選択オブジェクト削除", GUIMgr.gsButton)) {
                    // em.Delete()'s result goes to am.Delete with true, where the PNG layout
                    // passes false.
                    am.Delete(em.Delete(), true);
                }
                fGuiHeight = Mathf.Max(fGuiHeight, rectControl.y + rectControl.height + GUIMgr.margin);
                GUI.enabled = isEnable;

                // The third column starts at fSelectImageline with the random-position toggle. b1
                // takes the toggle's new value, so the width rows appear or disappear in the same
                // pass.
                rectControl.x = fRight;
                rectControl.width = GUIMgr.fontSize * 12;
                rectControl.y = fSelectImageline;
                b1 = em.GetIsRandomPos();
                bool b2 = GUI.Toggle(rectControl, b1, "発射位置自動移動", GUIMgr.gsToggle);
                if (b1 != b2) {
                    b1 = b2;
                    em.SetIsRandomPos(b2);
                }

                if (b1) {
                    // Each width field and slider writes a new vector that keeps the other two
                    // components from v3Rot, then shows its own component read back from
                    // em.GetRandomPos(). All three accept 0..10, and | zeroes only its own axis.
                    v3Rot = em.GetRandomPos();
                    fScale = v3Rot.x;
                    rectControl.x = fRight;
                    rectControl.width = GUIMgr.fontSize * 6.5f;
                    rectControl.y += rectControl.height + GUIMgr.margin;
                    GUI.Label(rectControl, "幅X", GUIMgr.gsLabel);
                    if (GuiTmp.randomposx == string.Empty) GuiTmp.randomposx = fScale.ToString();
                    sInput = GuiTmp.randomposx;

                    rectControl.x += rectControl.width;
                    rectControl.width = GUIMgr.fontSize * 5.5f;
                    sInput = GUI.TextField(rectControl, GuiTmp.randomposx, GUIMgr.gsText);
                    float fTmp;
                    if (sInput != GuiTmp.randomposx) {
                        string sFloat;
                        float fTemp;
                        if (TextToFloat(0, 10, sInput, out sFloat, out fTemp)) {
                            fScale = fTemp;
                            em.SetRandomPos(new Vector3(fScale, v3Rot.y, v3Rot.z));
                            fTmp = em.GetRandomPos().x;
                            GuiTmp.randomposx = fTmp.ToString();
                        } else GuiTmp.randomposx = sFloat;
                    }

                    rectControl.x = fRight;
                    rectControl.width = GUIMgr.fontSize * 10;
                    rectControl.y += rectControl.height;
                    fScale = GUI.HorizontalSlider(rectControl, fScale, 0f, 10f);
                    if (fScale != v3Rot.x) {
                        em.SetRandomPos(new Vector3(fScale, v3Rot.y, v3Rot.z));
                        fTmp = em.GetRandomPos().x;
                        GuiTmp.randomposx = fTmp.ToString();
                    }
                    rectControl.x += rectControl.width;
                    rectControl.width = GUIMgr.fontSize * 2;
                    if (GUI.Button(rectControl, "|", GUIMgr.gsButton)) {
                        em.SetRandomPos(new Vector3(0, v3Rot.y, v3Rot.z));
                        fTmp = em.GetRandomPos().x;
                        GuiTmp.randomposx = fTmp.ToString();
                    }

                    fScale = v3Rot.y;
                    rectControl.x = fRight;
                    rectControl.width = GUIMgr.fontSize * 6.5f;
                    rectControl.y += rectControl.height + GUIMgr.margin;
                    GUI.Label(rectControl, "幅Y", GUIMgr.gsLabel);
                    if (GuiTmp.randomposy == string.Empty) GuiTmp.randomposy = fScale.ToString();
                    sInput = GuiTmp.randomposy;

                    rectControl.x += rectControl.width;
                    rectControl.width = GUIMgr.fontSize * 5.5f;
                    sInput = GUI.TextField(rectControl, GuiTmp.randomposy, GUIMgr.gsText);
                    if (sInput != GuiTmp.randomposy) {
                        string sFloat;
                        float fTemp;
                        if (TextToFloat(0, 10, sInput, out sFloat, out fTemp)) {
                            fScale = fTemp;
                            em.SetRandomPos(new Vector3(v3Rot.x, fScale, v3Rot.z));
                            fTmp = em.GetRandomPos().y;
                            GuiTmp.randomposy = fTmp.ToString();
                        } else GuiTmp.randomposy = sFloat;
                    }

                    rectControl.x = fRight;
                    rectControl.width = GUIMgr.fontSize * 10;
                    rectControl.y += rectControl.height;
                    fScale = GUI.HorizontalSlider(rectControl, fScale, 0f, 10f);
                    if (fScale != v3Rot.y) {
                        em.SetRandomPos(new Vector3(v3Rot.x, fScale, v3Rot.z));
                        fTmp = em.GetRandomPos().y;
                        GuiTmp.randomposy = fTmp.ToString();
                    }
                    rectControl.x += rectControl.width;
                    rectControl.width = GUIMgr.fontSize * 2;
                    if (GUI.Button(rectControl, "|", GUIMgr.gsButton)) {
                        em.SetRandomPos(new Vector3(v3Rot.x, 0, v3Rot.z));
                        fTmp = em.GetRandomPos().y;
                        GuiTmp.randomposy = fTmp.ToString();
                    }

                    fScale = v3Rot.z;
                    rectControl.x = fRight;
                    rectControl.width = GUIMgr.fontSize * 6.5f;
                    rectControl.y += rectControl.height + GUIMgr.margin;
                    GUI.Label(rectControl, "幅Z", GUIMgr.gsLabel);
                    if (GuiTmp.randomposz == string.Empty) GuiTmp.randomposz = fScale.ToString();
                    sInput = GuiTmp.randomposz;

                    rectControl.x += rectControl.width;
                    rectControl.width = GUIMgr.fontSize * 5.5f;
                    sInput = GUI.TextField(rectControl, GuiTmp.randomposz, GUIMgr.gsText);
                    if (sInput != GuiTmp.randomposz) {
                        string sFloat;
                        float fTemp;
                        if (TextToFloat(0, 10, sInput, out sFloat, out fTemp)) {
                            fScale = fTemp;
                            em.SetRandomPos(new Vector3(v3Rot.x, v3Rot.y, fScale));
                            fTmp = em.GetRandomPos().z;
                            GuiTmp.randomposz = fTmp.ToString();
                        } else GuiTmp.randomposz = sFloat;
                    }

                    rectControl.x = fRight;
                    rectControl.width = GUIMgr.fontSize * 10;
                    rectControl.y += rectControl.height;
                    fScale = GUI.HorizontalSlider(rectControl, fScale, 0f, 10f);
                    if (fScale != v3Rot.z) {
                        em.SetRandomPos(new Vector3(v3Rot.x, v3Rot.y, fScale));
                        fTmp = em.GetRandomPos().z;
                        GuiTmp.randomposz = fTmp.ToString();
                    }
                    rectControl.x += rectControl.width;
                    rectControl.width = GUIMgr.fontSize * 2;
                    if (GUI.Button(rectControl, "|", GUIMgr.gsButton)) {
                        em.SetRandomPos(new Vector3(v3Rot.x, v3Rot.y, 0));
                        fTmp = em.GetRandomPos().z;
                        GuiTmp.randomposz = fTmp.ToString();
                    }

                    // The movement speed for the random position accepts 0..10, shows em's stored
                    // value after each write, and resets to 1.
                    fScale = em.GetRandomPosVelocity();
                    rectControl.x = fRight;
                    rectControl.width = GUIMgr.fontSize * 6.5f;
                    rectControl.y += rectControl.height + GUIMgr.margin;
                    GUI.Label(rectControl, "移動速度", GUIMgr.gsLabel);
                    if (GuiTmp.randomposvelocity == string.Empty) GuiTmp.randomposvelocity = fScale.ToString();
                    sInput = GuiTmp.randomposvelocity;

                    rectControl.x += rectControl.width;
                    rectControl.width = GUIMgr.fontSize * 5.5f;
                    sInput = GUI.TextField(rectControl, GuiTmp.randomposvelocity, GUIMgr.gsText);
                    if (sInput != GuiTmp.randomposvelocity) {
                        string sFloat;
                        float fTemp;
                        if (TextToFloat(0, 10, sInput, out sFloat, out fTemp)) {
                            fScale = fTemp;
                            em.SetRandomPosVelocity(fScale);
                            GuiTmp.randomposvelocity = em.GetRandomPosVelocity().ToString();
                        } else GuiTmp.randomposvelocity = sFloat;
                    }

                    rectControl.x = fRight;
                    rectControl.width = GUIMgr.fontSize * 10;
                    rectControl.y += rectControl.height;
                    fScale = GUI.HorizontalSlider(rectControl, fScale, 0, 10);
                    if (fScale != em.GetRandomPosVelocity()) {
                        em.SetRandomPosVelocity(fScale);
                        GuiTmp.randomposvelocity = em.GetRandomPosVelocity().ToString();
                    }
                    rectControl.x += rectControl.width;
                    rectControl.width = GUIMgr.fontSize * 2;
                    if (GUI.Button(rectControl, "|", GUIMgr.gsButton)) {
                        em.SetRandomPosVelocity(1);
                        GuiTmp.randomposvelocity = em.GetRandomPosVelocity().ToString();
                    }
                }
                // Controls are re-enabled after the effect layout's last column.
                GUI.enabled = true;
            } else {
                // The save/load layout starts with the isCacheAPNG toggle; the PNG layout shows
                // its rebuild option only while this toggle is on.
                rectControl.x = rectTemp.x;
                rectControl.width = rectTemp.width;
                rectControl.y += rectControl.height + GUIMgr.margin / 2;
                rectControl.height = GUIMgr.itemHeight;
                isCacheAPNG = GUI.Toggle(rectControl, isCacheAPNG, "APNGキャッシュを生成", GUIMgr.gsToggle);
                
                rectControl.y += rectControl.height + GUIMgr.margin;

                // While a name is being typed or a confirmation is pending, the target, list and
                // save buttons are greyed, so the target cannot change under an open prompt.
                GUI.enabled = !bNameInput && !bConfirm;
                // bPngMode is recomputed right after the click, so the rest of this pass already
                // shows the new target's name and list.
                bool bPngMode = saveLoadMode == SaveLoadMode.png;
                if (GUI.Button(rectControl, bPngMode ? "Target: PNG" : "Target: PS", GUIMgr.gsButton)) {
                    if (bPngMode) saveLoadMode = SaveLoadMode.effect;
                    else saveLoadMode = SaveLoadMode.png;
                    bPngMode = saveLoadMode == SaveLoadMode.png;
                }
                rectControl.y += rectControl.height + GUIMgr.margin;
                // The button shows the chosen target's current set name, or - - - when it is
                // empty, and opens that target's listName with one item height per stored name.
                if (GUI.Button(rectControl, (bPngMode ? pm.sName : em.sName) == string.Empty ? "- - -" : (bPngMode ? pm.sName : em.sName), GUIMgr.gsButton)) {
                    combo.Set(
                        new Rect(
                            rectGui.x + rectControl.x, rectGui.y + rectControl.y + GUIMgr.itemHeight,
                            rectControl.width, GUIMgr.itemHeight * (bPngMode ? pm.listName.Count : em.listName.Count)
                        ),
                        (bPngMode ? pm.listName : em.listName).ToArray(),
                        GUIMgr.fontSize,
                        delegate(int x) {
                            // This runs when an entry is picked, which is a later pass than the
                            // one that opened the list. bPngMode is the value captured when the
                            // list opened, and the picked index maps to that target's set guid.
                            if (bPngMode) pm.OnLoadSet(x);
                            else em.OnLoadSet(x);
                        }
                    );
                }

                // The save buttons are greyed as well when the target's CanSaveSet() returns
                // false; the name button above keeps its own enabled state.
                GUI.enabled = GUI.enabled && (bPngMode ? pm.CanSaveSet() : em.CanSaveSet());
                rectControl.width = GUIMgr.fontSize * 6;
                rectControl.y += rectControl.height + GUIMgr.margin;
                // 新規保存 copies the current name into the target's sNameTmp as a starting value,
                // opens the name prompt and closes any confirmation. actionConfirm holds two
                // actions, run and cancel, and both close the prompt; run first calls SaveSetNew
                // with the edited name. The delegates keep the bPngMode of the pass that built
                // them, and the target button is greyed while the prompt is open, so that value
                // matches the target shown.
                if (GUI.Button(rectControl, "新規保存", GUIMgr.gsButton)) {
                    if (bPngMode) pm.sNameTmp = pm.sName;
                    else em.sNameTmp = em.sName;
                    bNameInput = true;
                    bConfirm = false;
                    sInfomation = new string[] {"保存実行", string.Empty};
                    actionConfirm = new System.Action[] {
                        delegate() {
                            if (bPngMode) pm.SaveSetNew(pm.sNameTmp);
                            else em.SaveSetNew(em.sNameTmp);
                            bNameInput = false;
                        },
                        delegate() {
                            bNameInput = false;
                        }
                    };
                }
                rectControl.x += rectControl.width;
                // 上書保存 opens a yes/no confirmation instead of the name prompt. sInfomation[0]
                // labels the run button, and sInfomation[1] is the question shown above it.
                if (GUI.Button(rectControl, "上書保存", GUIMgr.gsButton)) {
                    // 情報更新
                    bNameInput = false;
                    bConfirm = true;
                    sInfomation = new string[] {"上書実行", "上書きしますか？"};
                    actionConfirm = new System.Action[] {
                        delegate() {
                            if (bPngMode) pm.SaveSet();
                                else em.SaveSet();
                            bConfirm = false;
                        },
                        delegate() {
                            bConfirm = false;
                        }
                    };
                }

                rectControl.y += rectControl.height + GUIMgr.margin;
                // 名前変更 reuses the name prompt, but its run action passes true as SaveSetNew's
                // second argument.
                if (GUI.Button(rectControl, "名前変更", GUIMgr.gsButton)) {
                    if (bPngMode) pm.sNameTmp = pm.sName;
                    else em.sNameTmp = em.sName;
                    bNameInput = true;
                    bConfirm = false;
                    sInfomation = new string[] {"名前変更", string.Empty};
                    actionConfirm = new System.Action[] {
                        delegate() {
                            if (bPngMode) pm.SaveSetNew(pm.sNameTmp, true);
                                else em.SaveSetNew(em.sNameTmp, true);
                            bNameInput = false;
                        },
                        delegate() {
                            bNameInput = false;
                        }
                    };
                }
                // An extra item height of space separates 削除 from the buttons above. It opens a
                // confirmation whose run action calls the target's DeleteSet.
                rectControl.y += rectControl.height + GUIMgr.margin + GUIMgr.itemHeight;
                if (GUI.Button(rectControl, "削除", GUIMgr.gsButton)) {
                    bNameInput = false;
                    bConfirm = true;
                    sInfomation = new string[] {"削除実行", "削除しますか？"};
                    actionConfirm = new System.Action[] {
                        delegate() {
                            if (bPngMode) pm.DeleteSet();
                                else em.DeleteSet();
                            bConfirm = false;
                            },
                        delegate() {
                            bConfirm = false;
                        }
                    };
                }

                // Only one prompt is drawn: bNameInput takes precedence, and every button that
                // opens a prompt clears the other flag. GUI.enabled is turned back on so the
                // prompt works while the buttons above stay greyed for it.
                if (bNameInput) {
                    GUI.enabled = true;
                    rectControl.x = rectTemp.x;
                    rectControl.width = GUIMgr.fontSize * 12;
                    rectControl.y += rectControl.height + GUIMgr.margin;
                    GUI.Label(rectControl, "名前", GUIMgr.gsLabel);
                    rectControl.y += rectControl.height + GUIMgr.margin;
                    rectControl.height = GUIMgr.itemHeight * 1.1f;
                    // The text field writes straight into the target's sNameTmp on each pass, and
                    // the run action later passes that string to SaveSetNew.
                    if (bPngMode) pm.sNameTmp = GUI.TextField(rectControl, pm.sNameTmp, GUIMgr.gsText);
                    else em.sNameTmp = GUI.TextField(rectControl, em.sNameTmp, GUIMgr.gsText);

                    rectControl.width = GUIMgr.fontSize * 6;
                    rectControl.y += rectControl.height + GUIMgr.margin;
                    rectControl.height = GUIMgr.itemHeight;
                    // actionConfirm[0] is the run action and actionConfirm[1] is the cancel. Both
                    // clear the flag that opened the prompt, so the prompt disappears on the next
                    // pass.
                    if (GUI.Button(rectControl, sInfomation[0], GUIMgr.gsButton)) {
                        actionConfirm[0].Invoke();
                    }
                    rectControl.x += rectControl.width;
                    if (GUI.Button(rectControl, "キャンセル", GUIMgr.gsButton)) {
                        actionConfirm[1].Invoke();
                    }
                } else if (bConfirm) {
                    // The confirmation shows sInfomation[1] as its question and uses the same run
                    // and cancel pair.
                    GUI.enabled = true;
                    rectControl.x = rectTemp.x;
                    rectControl.width = GUIMgr.fontSize * 12;
                    rectControl.y += rectControl.height + GUIMgr.margin;
                    GUI.Label(rectControl, sInfomation[1], GUIMgr.gsLabel);
                    rectControl.width = GUIMgr.fontSize * 6;
                    rectControl.y += rectControl.height + GUIMgr.margin;
                    rectControl.height = GUIMgr.itemHeight;
                    if (GUI.Button(rectControl, sInfomation[0], GUIMgr.gsButton)) {
                        actionConfirm[0].Invoke();
                    }
                    rectControl.x += rectControl.width;
                    if (GUI.Button(rectControl, "キャンセル", GUIMgr.gsButton)) {
                        actionConfirm[1].Invoke();
                    }
                }

                // fGuiHeight is the bottom of the last row drawn, so it includes the prompt while
                // one is open.
                fGuiHeight = rectControl.y + rectControl.height + GUIMgr.margin;
            }
            // GUI.enabled is left true so that nothing drawn after this window inherits a greyed
            // state from the branches above.
            GUI.enabled = true;
            // GUI.DragWindow with no rectangle makes the whole window a drag handle. Calling it
            // last lets the controls drawn before it take their clicks first.
            GUI.DragWindow();
        }
        #endregion
    }
    #endregion
}
