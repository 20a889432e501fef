/*
 * Implements the per-object editing operations of the PNG placement manager. Each operation reads
 * or writes one entry of listObjectData, usually the entry at iCurrentObject, and then applies the
 * change to that entry's Unity objects: the parentObject transform, pngObject or pngMaterial. Most
 * public getters and setters return early on an empty list with a neutral value, so the GUI can
 * call them before anything is loaded. Selecting, deleting, reloading and duplicating all finish
 * through the private ChangeCurrentObject, which moves dragging to the current entry and resets
 * the png GUI. Colour, brightness and shader changes share one formula that scales RGB by
 * brightness/255 before writing _Color.
 */
#define DEBUG
#define DEBUG2
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityInjector;
using UnityInjector.Attributes;

namespace CM3D2.PngPlacement.Plugin
{
    /// <summary>
    /// 背景PNG読み込みプラグイン
    /// </summary>
    public partial class PngPlacement : PluginBase
    {
        /// <summary>
        /// 生成したPNGの管理する
        /// </summary>
        private partial class PlacementMgr
        {
            #region 複製関連
            /// <summary>
            /// 指定したデータを複数生成する
            /// </summary>
            /// <param name="iTarget"></param>
            public void Duplicate(int iTarget)
            {
                // Only the upper bound is checked. The copy is built from the source entry's live
                // state rather than from a saved record, and is then handed to Create the same way
                // a loaded entry would be.
                if (iTarget >= listObjectData.Count)
                    return;

                LoadData data = new LoadData();
                data.enable = listObjectData[iTarget].enable;
                // The parent object's name is copied because it is the key that ChangeShader and
                // OnImageMgrReload pass to GetTexture to find the image again.
                data.name = listObjectData[iTarget].parentObject.name;
                // Unattached entries store their world position. Attached entries store
                // localPosition, their offset relative to the attach parent, so the copy keeps the
                // same relative spot once it is attached to the same point.
                if (listObjectData[iTarget].attach == AttachPoint.none)
                    data.pos = listObjectData[iTarget].parentObject.transform.position;
                else
                    data.pos = listObjectData[iTarget].parentObject.transform.localPosition;
                // Every remaining setting is copied field by field so the new object reproduces
                // rotation, scale, shader, colour, attachment and camera fixing exactly.
                data.rotation = listObjectData[iTarget].rotation;
                data.inversion = listObjectData[iTarget].inversion;
                data.stoprotation = listObjectData[iTarget].stopRotation;
                data.stoprotationv = listObjectData[iTarget].stopRotationVector;
                data.scale = listObjectData[iTarget].scale;
                data.scalemag = listObjectData[iTarget].scaleMag;
                // The stored shaderDisplay is a display name; ShaderMgr.GetName converts it into
                // the shader name form that LoadData carries.
                data.shader = ShaderMgr.GetName(listObjectData[iTarget].shaderDisplay);
                data.rq = listObjectData[iTarget].renderQueue;
                data.fixcamera = listObjectData[iTarget].fixedCamera;
                data.fixpos = listObjectData[iTarget].fixedPos;
                data.attach = listObjectData[iTarget].attach;
                data.attachrotation = listObjectData[iTarget].attachRotation;
                data.brightness = listObjectData[iTarget].brightness;
                data.primitive = listObjectData[iTarget].primitive;
                data.scalez = listObjectData[iTarget].scaleZ;
                data.primitivereferencex = listObjectData[iTarget].primitiveReferenceX;
                data.squareuv = listObjectData[iTarget].squareUV;
                data.maid = listObjectData[iTarget].maid;
                data.color = listObjectData[iTarget].color;
                Create(data);

                // After Create runs, the last list entry becomes current, and ChangeCurrentObject
                // moves dragging and the GUI onto it.
                iCurrentObject = listObjectData.Count - 1;
                ChangeCurrentObject();
            }
            #endregion

            #region 有効化
            /// <summary>
            /// 現在操作しているオブジェクトの有効無効状態を返す
            /// </summary>
            /// <returns></returns>
            public bool GetEnable()
            {
                // With no entries, this reports disabled instead of indexing the list.
                if (listObjectData.Count == 0)
                    return false;
                return listObjectData[iCurrentObject].enable;
            }

            /// <summary>
            /// 現在操作しているオブジェクトを有効化か無効化にする
            /// </summary>
            /// <param name="b"></param>
            public void SetEnable(bool b)
            {
                if (listObjectData.Count == 0)
                    return;
                listObjectData[iCurrentObject].enable = b;
                // SetActive shows or hides the whole parentObject hierarchy. The enable flag is
                // kept alongside it so that Duplicate copies the state.
                listObjectData[iCurrentObject].parentObject.SetActive(b);
                // The selection frame appears only for an enabled object while click mode is on;
                // disabling always removes it.
                if (b && enableClick)
                {
                    CreateCurrentObjectWaku();
                }
                else
                {
                    DeleteCurrentObjectWaku();
                }
            }
            #endregion

            #region APNG操作
            /// <summary>
            /// 現在操作しているオブジェクトがAPNG画像であるかを返す
            /// </summary>
            /// <returns></returns>
            public bool IsAPNG()
            {
                return IsAPNG(iCurrentObject);
            }

            /// <summary>
            /// 指定した番号のオブジェクトがAPNG画像であるかを返す
            /// </summary>
            /// <returns></returns>
            public bool IsAPNG(int iNum)
            {
                // An entry counts as animated when its apng field is non-null. Every APNG accessor
                // below passes through this check before touching apngAnm, so non-APNG entries
                // return 0 or false, or ignore the call.
                if (listObjectData.Count == 0 || iNum >= listObjectData.Count)
                    return false;
                return listObjectData[iNum].apng != null;
            }

            /// <summary>
            /// 現在操作しているオブジェクトのAPNGアニメーションのスピードを返す
            /// </summary>
            /// <returns></returns>
            public float GetAPNGSpeed()
            {
                return GetAPNGSpeed(iCurrentObject);
            }

            /// <summary>
            /// 指定した番号のオブジェクトのAPNGアニメーションのスピードを返す
            /// </summary>
            /// <returns></returns>
            public float GetAPNGSpeed(int iNum)
            {
                // A still image reports a speed of 0 rather than failing.
                if (!IsAPNG(iNum))
                    return 0;
                return listObjectData[iNum].apngAnm.speed;
            }

            /// <summary>
            /// 現在操作しているオブジェクトのAPNGアニメーションのスピードを指定した値にする
            /// </summary>
            /// <returns></returns>
            public void SetAPNGSpeed(float f)
            {
                SetAPNGSpeed(iCurrentObject, f);
            }

            /// <summary>
            /// 指定した番号のオブジェクトのAPNGアニメーションのスピードを指定した値にする
            /// </summary>
            /// <returns></returns>
            public void SetAPNGSpeed(int iNum, float f)
            {
                // Writes to non-animated entries are silently ignored.
                if (!IsAPNG(iNum))
                    return;
                listObjectData[iNum].apngAnm.speed = f;
            }

            /// <summary>
            /// 現在操作しているオブジェクトのAPNGアニメーションを回転値も反映させるかの設定を返す
            /// </summary>
            /// <returns></returns>
            public bool GetAPNGIsFixedSpeed()
            {
                return GetAPNGIsFixedSpeed(iCurrentObject);
            }

            /// <summary>
            /// 指定した番号のオブジェクトのAPNGアニメーションを回転値も反映させるかの設定を返す
            /// </summary>
            /// <returns></returns>
            public bool GetAPNGIsFixedSpeed(int iNum)
            {
                // Non-APNG entries report false here.
                if (!IsAPNG(iNum))
                    return false;
                return listObjectData[iNum].apngAnm.isFixedSpeed;
            }

            /// <summary>
            /// 現在操作しているオブジェクトのAPNGアニメーションを回転値も反映させるかの設定をする
            /// </summary>
            /// <param name="b"></param>
            public void SetAPNGIsFixedSpeed(bool b)
            {
                SetAPNGIsFixedSpeed(iCurrentObject, b);
            }

            /// <summary>
            /// 指定した番号のオブジェクトのAPNGアニメーションを回転値も反映させるかの設定をする
            /// </summary>
            /// <param name="b"></param>
            public void SetAPNGIsFixedSpeed(int iNum, bool b)
            {
                // Only apngAnm is changed; the flag is read by the animation object itself.
                if (!IsAPNG(iNum))
                    return;
                listObjectData[iNum].apngAnm.isFixedSpeed = b;
            }

            /// <summary>
            /// 保持しているすべてのAPNGオブジェクトの再生状態をリセットする
            /// </summary>
            public void ResetAllAPNGTimer()
            {
                // Every animated entry's timer is reset in list order. Entries without apng are
                // skipped because their apngAnm is not used.
                for (int i = 0; i < listObjectData.Count; i++)
                {
                    if (listObjectData[i].apng == null)
                        continue;
                    listObjectData[i].apngAnm.ResetTimer();
                }
            }
            #endregion

            #region スプライト、プリミティブ操作
            /// <summary>
            /// Maps a primitive number between two numberings: bTo selects the forward table,
            /// otherwise the reverse table is used. For inputs 0 to 4, the tables undo each other.
            /// For example, forward 0 gives 5 and reverse 5 gives 0; forward 1 gives 3 and reverse
            /// 3 gives 1; 2 maps to itself both ways. Unlisted inputs fall back to 5 going forward
            /// and 0 going back.
            /// </summary>
            private int ConvertPrimitive(int iNum, bool bTo)
            {
                if (bTo)
                {
                    switch (iNum)
                    {
                        case 0:
                            return 5;
                        case 1:
                            return 3;
                        case 2:
                            return 2;
                        case 3:
                            return 0;
                        case 4:
                            return 1;
                        default:
                            return 5;
                    }
                }
                switch (iNum)
                {
                    case 0:
                        return 3;
                    case 1:
                        return 4;
                    case 2:
                        return 2;
                    case 3:
                        return 1;
                    case 5:
                        return 0;
                    default:
                        return 0;
                }
            }

            /// <summary>
            /// 現在選択しいているオブジェクトのプリミティブ状態を返す
            /// </summary>
            /// <returns></returns>
            public string GetPrimitiveName()
            {
                // With nothing loaded, the first name is returned. Otherwise primitive is used
                // directly as an index into PRIMITIVE_NAMES.
                if (listObjectData.Count == 0)
                    return PRIMITIVE_NAMES[0];
                return PRIMITIVE_NAMES[listObjectData[iCurrentObject].primitive];
            }

            /// <summary>
            /// 現在選択しいているオブジェクトのプリミティブ状態を返す
            /// </summary>
            /// <returns></returns>
            public int GetPrimitiveType()
            {
                if (listObjectData.Count == 0)
                    return 0;
                return listObjectData[iCurrentObject].primitive;
            }
            #endregion

            #region 移動
            /// <summary>
            /// Shortcut that moves the current entry.
            /// </summary>
            public void Move(MoveDirection d, float f)
            {
                Move(d, f, iCurrentObject);
            }

            /// <summary>
            /// 指定したオブジェクトを移動させる
            /// </summary>
            /// <param name="d"></param>
            /// <param name="f"></param>
            public void Move(MoveDirection d, float f, int iTarget)
            {
                // f is added along exactly one world axis: LR is X, UD is Y, and any other
                // direction is Z. For example, Move(UD, 0.1f, i) raises position.y by 0.1.
                if (listObjectData.Count == 0 || iTarget >= listObjectData.Count)
                    return;
                Vector3 _v;
                if (d == MoveDirection.LR)
                {
                    _v = new Vector3(f, 0, 0);
                }
                else if (d == MoveDirection.UD)
                {
                    _v = new Vector3(0, f, 0);
                }
                else
                {
                    _v = new Vector3(0, 0, f);
                }
                // This writes the world position, so it works the same way for attached and
                // unattached entries.
                listObjectData[iTarget].parentObject.transform.position += _v;
            }
            #endregion

            #region スケール
            /// <summary>
            /// 現在操作しているオブジェクトのスケールを返す
            /// </summary>
            /// <returns></returns>
            public float GetScale()
            {
                // An empty list reports 0.
                if (listObjectData.Count == 0)
                    return 0.0f;
                return listObjectData[iCurrentObject].scale;
            }

            /// <summary>
            /// 現在操作しているオブジェクトのスケールを指定した値を返す
            /// </summary>
            /// <returns></returns>
            public void SetScale(float f)
            {
                if (listObjectData.Count == 0)
                    return;
                // The stored scale is the raw setting. The applied size is scale × scaleMag × 0.1,
                // multiplied by 10 again when attached. For example, scale 2 and scaleMag 5 give
                // 1.0 when unattached and 10.0 when attached.
                listObjectData[iCurrentObject].scale = f;
                f *= listObjectData[iCurrentObject].scaleMag * 0.1f;
                if (listObjectData[iCurrentObject].attach != AttachPoint.none)
                {
                    f *= 10f;
                }
                // Mirroring only affects X: X receives the negated value while Y and Z stay
                // positive, so an inverted entry with size 1 becomes (-1, 1, 1).
                float fInversion = f * (listObjectData[iCurrentObject].inversion ? -1 : 1);
                listObjectData[iCurrentObject].parentObject.transform.localScale = new Vector3(fInversion, f, f);
            }

            /// <summary>
            /// 現在操作しているオブジェクトのスケールの拡大率を返す
            /// </summary>
            /// <returns></returns>
            public int GetScaleMag()
            {
                // An empty list reports a magnification of 1.
                if (listObjectData.Count == 0)
                    return 1;
                return listObjectData[iCurrentObject].scaleMag;
            }

            /// <summary>
            /// 現在操作しているオブジェクトのスケールの拡大率を指定した値にする
            /// </summary>
            /// <returns></returns>
            public void SetScaleMag(int i)
            {
                if (listObjectData.Count == 0)
                    return;
                // Uses the same formula as SetScale, with the stored scale and the new
                // magnification. Both setters must stay in step so that either one reproduces the
                // other's result.
                listObjectData[iCurrentObject].scaleMag = i;
                float f = listObjectData[iCurrentObject].scale * i * 0.1f;
                if (listObjectData[iCurrentObject].attach != AttachPoint.none)
                {
                    f *= 10f;
                }
                float fInversion = f * (listObjectData[iCurrentObject].inversion ? -1 : 1);
                listObjectData[iCurrentObject].parentObject.transform.localScale = new Vector3(fInversion, f, f);
            }

            /// <summary>
            /// 現在操作しているオブジェクトのプリミティブのZ軸のスケールを返す
            /// </summary>
            /// <returns></returns>
            public float GetScaleZ()
            {
                if (listObjectData.Count == 0)
                    return 0.0F;
                // Sprites, marked by primitive 0, report no Z scale.
                if (listObjectData[iCurrentObject].primitive == 0)//スプライト
                    return 0.0F;
                return listObjectData[iCurrentObject].scaleZ;
            }

            /// <summary>
            /// 現在操作しているオブジェクトのプリミティブのZ軸のスケールを返す
            /// </summary>
            /// <returns></returns>
            public bool GetScaleZRef()
            {
                if (listObjectData.Count == 0)
                    return false;
                // Sprites report false, matching GetScaleZ.
                if (listObjectData[iCurrentObject].primitive == 0)//スプライト
                    return false;
                return listObjectData[iCurrentObject].primitiveReferenceX;
            }

            /// <summary>
            /// Toggles whether the Z depth of pngObject follows its X scale or its Y scale, then
            /// recomputes Z from scaleZ. For example, localScale (2, 3, z) with scaleZ 0.5 gets Z
            /// 1.0 when referencing X and 1.5 when referencing Y. Unlike SetScaleZ, this method
            /// does not skip sprites.
            /// </summary>
            public void ChangeScaleZRef()
            {
                if (listObjectData.Count == 0)
                    return;
                listObjectData[iCurrentObject].primitiveReferenceX = !listObjectData[iCurrentObject].primitiveReferenceX;
                // This scales pngObject, not parentObject as the overall scale setters do. Its X
                // and Y are kept and only Z is rebuilt.
                Vector3 _v = listObjectData[iCurrentObject].pngObject.transform.localScale;
                if (listObjectData[iCurrentObject].primitiveReferenceX)
                    listObjectData[iCurrentObject].pngObject.transform.localScale = new Vector3(_v.x, _v.y, _v.x * listObjectData[iCurrentObject].scaleZ);
                else
                    listObjectData[iCurrentObject].pngObject.transform.localScale = new Vector3(_v.x, _v.y, _v.y * listObjectData[iCurrentObject].scaleZ);
            }

            /// <summary>
            /// 現在操作しているオブジェクトのプリミティブのZ軸のスケールを指定した値にする
            /// </summary>
            /// <returns></returns>
            public void SetScaleZ(float f)
            {
                if (listObjectData.Count == 0)
                    return;
                if (listObjectData[iCurrentObject].primitive == 0)//スプライト
                    return;
                // scaleZ is stored as a relative factor: Z = the current X or Y of pngObject × f.
                // This lets ChangeScaleZRef reapply the same factor when the reference axis
                // switches.
                listObjectData[iCurrentObject].scaleZ = f;
                Vector3 _v = listObjectData[iCurrentObject].pngObject.transform.localScale;
                if (listObjectData[iCurrentObject].primitiveReferenceX)
                    listObjectData[iCurrentObject].pngObject.transform.localScale = new Vector3(_v.x, _v.y, _v.x * f);
                else
                    listObjectData[iCurrentObject].pngObject.transform.localScale = new Vector3(_v.x, _v.y, _v.y * f);
            }
            #endregion

            #region 角度操作
            /// <summary>
            /// 現在操作しているオブジェクトの角度を返す
            /// </summary>
            /// <returns></returns>
            public Vector3 GetRotation()
            {
                // An empty list reports no rotation.
                if (listObjectData.Count == 0)
                    return Vector3.zero;
                return listObjectData[iCurrentObject].rotation;
            }

            /// <summary>
            /// 現在操作しているオブジェクトの角度を指定した値にする
            /// </summary>
            /// <returns></returns>
            public void SetRotation(Vector3 v3)
            {
                if (listObjectData.Count == 0)
                    return;
                // Only the stored rotation field changes; this method does not touch the
                // transform.
                listObjectData[iCurrentObject].rotation = v3;
            }

            /// <summary>
            /// 現在操作しているオブジェクトを常に画面正面に向くかの状態を返す
            /// </summary>
            /// <returns></returns>
            public bool GetStopRotation()
            {
                if (listObjectData.Count == 0)
                    return false;
                return listObjectData[iCurrentObject].stopRotation;
            }

            /// <summary>
            /// 現在操作しているオブジェクトを常に画面正面に向くかの状態を設定する
            /// </summary>
            /// <returns></returns>
            public void SetStopRotation(bool b)
            {
                if (listObjectData.Count == 0)
                    return;
                // The flag is stored before the offset is computed, so GetStopRotation reports the
                // new state at once.
                listObjectData[iCurrentObject].stopRotation = b;
                // When the rotation is frozen, stopRotationVector keeps the difference between the
                // actual eulerAngles and the requested rotation at this moment. For example,
                // eulerAngles (0, 90, 0) with rotation (0, 30, 0) stores (0, 60, 0). Unfreezing
                // clears the offset to zero.
                if (b)
                {
                    //指定回転と実際の回転の差を記録
                    listObjectData[iCurrentObject].stopRotationVector = listObjectData[iCurrentObject].parentObject.transform.eulerAngles - listObjectData[iCurrentObject].rotation;
                }
                else
                {
                    listObjectData[iCurrentObject].stopRotationVector = Vector3.zero;
                }
            }
            #endregion

            #region カメラ、ドラッグ関係
            /// <summary>
            /// 現在操作しているオブジェクトをドラッグした際に固定化するか返す
            /// </summary>
            /// <returns></returns>
            public bool GetFixedCamera()
            {
                if (listObjectData.Count == 0)
                    return false;
                return listObjectData[iCurrentObject].fixedCamera;
            }

            /// <summary>
            /// 現在操作しているオブジェクトをドラッグした際に固定化するかを設定する
            /// </summary>
            /// <returns></returns>
            public void SetFixedCamera(bool b)
            {
                if (listObjectData.Count == 0)
                    return;
                listObjectData[iCurrentObject].fixedCamera = b;
                // While the entry is fixed to the camera, fixedPos holds its screen point from
                // Camera.main.WorldToScreenPoint, in pixels with depth in z. Zero marks the
                // unfixed state.
                if (b)
                {
                    listObjectData[iCurrentObject].fixedPos = Camera.main.WorldToScreenPoint(listObjectData[iCurrentObject].parentObject.transform.position);
                }
                else
                {
                    listObjectData[iCurrentObject].fixedPos = Vector3.zero;
                }
            }

            /// <summary>
            /// ドラッグ終了時のコールバック
            /// ドラッグ対象を移動させた際の位置を固定化するかどうかを処理する
            /// </summary>
            private void OnDragEnd(int iTarget)
            {
                // Receives the index of the entry that was dragged. The order of the tests gives
                // attachment priority: an attached entry always stores its world offset from its
                // transform parent, even when fixedCamera is set. Only an unattached, camera-fixed
                // entry stores a screen point, and every other entry gets zero.
                if (listObjectData[iTarget].attach != AttachPoint.none)
                {
                    //親がMaid系だったら、大本の親からの差分情報を代入
                    listObjectData[iTarget].fixedPos = listObjectData[iTarget].parentObject.transform.position - listObjectData[iTarget].parentObject.transform.parent.position;
                }
                else if (listObjectData[iTarget].fixedCamera)
                {
                    // Recomputed after the drag so the frozen screen position matches where the
                    // object was dropped.
                    listObjectData[iTarget].fixedPos = Camera.main.WorldToScreenPoint(listObjectData[iTarget].parentObject.transform.position);
                }
                else
                {
                    listObjectData[iTarget].fixedPos = Vector3.zero;
                }
            }
            #endregion

            #region 反転
            /// <summary>
            /// 現在操作しているオブジェクトを反転させるかどうかを返す
            /// </summary>
            /// <returns></returns>
            public bool GetInversion()
            {
                if (listObjectData.Count == 0)
                    return false;
                return listObjectData[iCurrentObject].inversion;
            }

            /// <summary>
            /// 引数で指定した状態へ現在操作しているオブジェクトを反転させる
            /// </summary>
            /// <param name="b"></param>
            public void SetInversion(bool b)
            {
                if (listObjectData.Count == 0)
                    return;
                // The current Y scale is taken as the unsigned size, because only X carries the
                // mirror sign in this file. X is rebuilt from Y with the new sign, and Z is set
                // equal to Y.
                listObjectData[iCurrentObject].inversion = b;
                float f = listObjectData[iCurrentObject].parentObject.transform.localScale.y;
                float fInversion = f * (listObjectData[iCurrentObject].inversion ? -1 : 1);
                listObjectData[iCurrentObject].parentObject.transform.localScale = new Vector3(fInversion, f, f);
            }
            #endregion

            #region 輝度
            /// <summary>
            /// 現在操作しているオブジェクトの輝度を返す
            /// </summary>
            /// <returns></returns>
            public byte GetBrightness()
            {
                // An empty list reports brightness 0.
                if (listObjectData.Count == 0)
                    return 0;
                return listObjectData[iCurrentObject].brightness;
            }

            /// <summary>
            /// 現在操作しているオブジェクトの輝度を引数で設定する
            /// </summary>
            /// <param name="byteNum"></param>
            public void SetBrightness(byte byteNum)
            {
                if (listObjectData.Count == 0)
                    return;
                if (byteNum < 0)
                    byteNum = 0;
                else if (byteNum > 255)
                    byteNum = 255;

                // brightness acts as a multiplier on the stored colour, not as a colour itself.
                // Each RGB channel becomes channel × brightness / 255 in integer arithmetic, and
                // alpha is untouched. For example, r 200 at brightness 128 gives 25600 / 255 =
                // 100, truncated from 100.39.
                listObjectData[iCurrentObject].brightness = byteNum;
                Color32 _color = listObjectData[iCurrentObject].color;
                _color = new Color32((byte)(_color.r * byteNum / 255), (byte)(_color.g * byteNum / 255), (byte)(_color.b * byteNum / 255), _color.a);
                listObjectData[iCurrentObject].pngMaterial.SetColor("_Color", _color);
                // Only for the shader named lite3d2, _Emission is also set to half of the dimmed
                // colour, so a channel of 100 becomes 50.
                if (ShaderMgr.GetName(listObjectData[iCurrentObject].shaderDisplay) == "lite3d2")
                {
                    Color32 _colorEmission = new Color32((byte)(_color.r / 2), (byte)(_color.g / 2), (byte)(_color.b / 2), _color.a);
                    listObjectData[iCurrentObject].pngMaterial.SetColor("_Emission", _colorEmission);
                }
            }
            #endregion

            #region 色
            /// <summary>
            /// 現在操作しているオブジェクトの色情報を返す
            /// </summary>
            /// <returns></returns>
            public Color32 GetColor()
            {
                // An empty list returns the default Color32, with all channels 0.
                if (listObjectData.Count == 0)
                    return default(Color32);
                return listObjectData[iCurrentObject].color;
            }

            /// <summary>
            /// 現在操作しているオブジェクトの色情報を引数で設定する
            /// </summary>
            /// <param name="color"></param>
            public void SetColor(Color32 color)
            {
                if (listObjectData.Count == 0)
                    return;
                // The undimmed colour is stored so that brightness can be reapplied later. The
                // material receives the dimmed version, using the same formula as SetBrightness.
                listObjectData[iCurrentObject].color = color;
                byte brightness = listObjectData[iCurrentObject].brightness;
                color = new Color32((byte)(color.r * brightness / 255), (byte)(color.g * brightness / 255), (byte)(color.b * brightness / 255), color.a);
                listObjectData[iCurrentObject].pngMaterial.SetColor("_Color", color);
                if (ShaderMgr.GetName(listObjectData[iCurrentObject].shaderDisplay) == "lite3d2")
                {
                    Color32 _color = new Color32((byte)(color.r / 2), (byte)(color.g / 2), (byte)(color.b / 2), color.a);
                    listObjectData[iCurrentObject].pngMaterial.SetColor("_Emission", _color);
                }
            }
            #endregion

            #region GameObject取得
            /// <summary>
            /// Out-of-range indices, including negative ones, return null.
            /// </summary>
            public GameObject GetGameObject(int iTarget)
            {
                if (listObjectData.Count == 0 || listObjectData.Count <= iTarget || 0 > iTarget)
                    return null;
                return listObjectData[iTarget].parentObject;
            }

            /// <summary>
            /// A linear search by guid where the first match wins. A null or empty guid returns
            /// null without searching.
            /// </summary>
            public GameObject GetGameObject(string sGuid)
            {
                if (listObjectData.Count == 0 || string.IsNullOrEmpty(sGuid))
                    return null;
                foreach (var data in listObjectData)
                {
                    if (data.guid == sGuid)
                        return data.parentObject;
                }
                return null;
            }
            #endregion

            #region シェーダー
            /// <summary>
            /// 現在操作しているオブジェクトのシェーダー名を返す
            /// </summary>
            /// <returns></returns>
            public string GetShaderName()
            {
                // Returns shaderDisplay, the display name, not the name that ShaderMgr.GetName
                // derives from it.
                if (listObjectData.Count == 0)
                    return string.Empty;
                return listObjectData[iCurrentObject].shaderDisplay;
            }

            /// <summary>
            /// 指定したオブジェクトのシェーダー名を返す
            /// </summary>
            /// <returns></returns>
            public string GetShaderName(int i)
            {
                // Unlike the current-entry version, this one also rejects negative indices.
                if (listObjectData.Count == 0 || listObjectData.Count <= i || 0 > i)
                    return string.Empty;
                return listObjectData[i].shaderDisplay;
            }

            /// <summary>
            /// 現在操作しているオブジェクトのシェーダー名を設定する
            /// </summary>
            /// <returns></returns>
            public void SetShaderName(string s)
            {
                if (listObjectData.Count == 0)
                    return;
                // The new display name is stored first because ChangeShader looks the shader up
                // from shaderDisplay.
                listObjectData[iCurrentObject].shaderDisplay = s;
                ChangeShader(iCurrentObject);
            }

            /// <summary>
            /// 指定したオブジェクトのシェーダーを合成用に変更するかを返す
            /// </summary>
            /// <param name="iTarget"></param>
            /// <param name="bSet"></param>
            public void SetShaderAlign(int iTarget, bool bSet)
            {
                // bSet true switches the entry to ShaderMgr.shaderSpectrum; false rebuilds the
                // material from its own shaderDisplay. GetSelectList counts entries that use
                // shaderSpectrum as selected, so this call moves entries into and out of the
                // selection.
                if (listObjectData.Count == 0 || listObjectData.Count <= iTarget || 0 > iTarget)
                    return;
                ChangeShader(iTarget, bSet);
            }

            private void ChangeShader(int iTarget)
            {
                ChangeShader(iTarget, false);
            }

            /// <summary>
            /// シェーダーを変更する
            /// </summary>
            /// <param name="iTarget"></param>
            /// <param name="bAlign"></param>
            private void ChangeShader(int iTarget, bool bAlign)
            {
                #region シェーダー変更
                // The texture is captured before the material is replaced, because a material
                // created from a shader starts without one.
                Texture2D texTmp = (Texture2D)listObjectData[iTarget].pngMaterial.mainTexture;
                Shader shaderTmp;
                if (bAlign)
                    shaderTmp = ShaderMgr.shaderSpectrum;
                else
                    shaderTmp = ShaderMgr.GetShaderByDisplay(listObjectData[iTarget].shaderDisplay);
                // If no shader can be found, the old material stays in place and nothing else
                // changes.
                if (shaderTmp == null)
                    return;
                // One new Material is assigned to the renderer and also kept in pngMaterial, so
                // later colour and queue changes reach the visible material.
                listObjectData[iTarget].pngMaterial = listObjectData[iTarget].pngObject.GetComponent<Renderer>().material = new Material(shaderTmp);
                // If the old material had no texture, one is fetched again by the parent object's
                // name through PngPlacement.im.GetTexture.
                if (texTmp != null)
                    listObjectData[iTarget].pngMaterial.mainTexture = texTmp;
                else
                    listObjectData[iTarget].pngMaterial.mainTexture = PngPlacement.im.GetTexture(listObjectData[iTarget].parentObject.name);
                // Clamp wrap mode stops the image from repeating at its edges.
                if (listObjectData[iTarget].pngMaterial.mainTexture != null)
                    listObjectData[iTarget].pngMaterial.mainTexture.wrapMode = TextureWrapMode.Clamp;

                // 合成モードへの変更の場合のテクスチャ差し替え
                if (bAlign)
                {
                    // Align mode adds ImageMgr.texAlign as the _SubTex of the spectrum shader.
                    listObjectData[iTarget].pngMaterial.SetTexture("_SubTex", ImageMgr.texAlign);
                }
                // Render queue, colour and brightness are reapplied because they were set on the
                // discarded material.
                listObjectData[iTarget].pngMaterial.renderQueue = listObjectData[iTarget].renderQueue;
                var color = listObjectData[iTarget].color;
                byte brightness = listObjectData[iTarget].brightness;
                color = new Color32((byte)(color.r * brightness / 255), (byte)(color.g * brightness / 255), (byte)(color.b * brightness / 255), color.a);
                listObjectData[iTarget].pngMaterial.SetColor("_Color", color);
                // Emission is set only for lite3d2, and never in align mode, since the shader is
                // then shaderSpectrum.
                if (!bAlign && ShaderMgr.GetName(listObjectData[iTarget].shaderDisplay) == "lite3d2")
                {
                    var _color = new Color32((byte)(color.r / 2), (byte)(color.g / 2), (byte)(color.b / 2), color.a);
                    listObjectData[iTarget].pngMaterial.SetColor("_Emission", _color);
                }
                #endregion
            }

            /// <summary>
            /// 現在操作しているオブジェクトのレンダーキューを返す
            /// </summary>
            /// <returns></returns>
            public int GetRenderQueue()
            {
                // 3000 is the value reported when nothing is loaded.
                if (listObjectData.Count == 0)
                    return 3000;
                return listObjectData[iCurrentObject].renderQueue;
            }

            /// <summary>
            /// 現在操作しているオブジェクトのレンダーキューを設定する
            /// </summary>
            /// <returns></returns>
            public void SetRenderQueue(int i)
            {
                // Values are clamped to the range 1500 to 5000 before being stored and applied to
                // the material; for example, 6000 becomes 5000 and 1000 becomes 1500.
                if (listObjectData.Count == 0)
                    return;
                //範囲外は修正
                if (i < 1500)
                    i = 1500;
                else if (i > 5000)
                    i = 5000;
                listObjectData[iCurrentObject].renderQueue = i;
                listObjectData[iCurrentObject].pngMaterial.renderQueue = i;
            }

            /// <summary>
            /// 現在操作しているオブジェクトのレンダーキューに指定した値を加算する
            /// </summary>
            /// <returns></returns>
            public void SumRenderQueue(int i)
            {
                if (listObjectData.Count == 0)
                    return;
                // The sum is clamped, so repeated steps stop at the bounds: 4990 + 20 gives 5000,
                // and a further +20 leaves it at 5000.
                int iRQ = listObjectData[iCurrentObject].renderQueue + i;
                //範囲外は修正
                if (iRQ < 1500)
                    iRQ = 1500;
                else if (iRQ > 5000)
                    iRQ = 5000;
                listObjectData[iCurrentObject].renderQueue = iRQ;
                listObjectData[iCurrentObject].pngMaterial.renderQueue = iRQ;
            } 
            #endregion

            #region アタッチ関係
            /// <summary>
            /// 現在操作しているオブジェクトのアタッチポイント名称を返す
            /// </summary>
            /// <returns></returns>
            public string GetAttachName()
            {
                // attach is cast to int and used as the index into ATTACH_NAMES, so that array
                // must follow the AttachPoint value order.
                if (listObjectData.Count == 0)
                    return string.Empty;
                return ATTACH_NAMES[(int)listObjectData[iCurrentObject].attach];
            }

            /// <summary>
            /// 指定したオブジェクトのアタッチポイント名称を返す
            /// </summary>
            /// <returns></returns>
            public string GetAttachName(int iTarget)
            {
                // Only the upper bound is checked here.
                if (listObjectData.Count == 0 || iTarget >= listObjectData.Count)
                    return string.Empty;
                return ATTACH_NAMES[(int)listObjectData[iTarget].attach];
            }

            /// <summary>
            /// 現在操作しているオブジェクトがアタッチされているかを返す
            /// </summary>
            /// <returns></returns>
            public bool GetAttachValid()
            {
                if (listObjectData.Count == 0)
                    return false;
                // Any value other than AttachPoint.none counts as attached.
                return listObjectData[iCurrentObject].attach != AttachPoint.none;
            }

            /// <summary>
            /// 指定したオブジェクトがアタッチされているかを返す
            /// </summary>
            /// <returns></returns>
            public bool GetAttachValid(int iTarget)
            {
                if (listObjectData.Count == 0 || iTarget >= listObjectData.Count)
                    return false;
                return listObjectData[iTarget].attach != AttachPoint.none;
            }

            /// <summary>
            /// 現在操作しているオブジェクトのアタッチポイントを返す
            /// </summary>
            /// <returns></returns>
            public AttachPoint GetAttachPoint()
            {
                if (listObjectData.Count == 0)
                    return AttachPoint.none;
                return listObjectData[iCurrentObject].attach;
            }

            /// <summary>
            /// 現在操作しているオブジェクトのアタッチポイントを指定した値にする
            /// </summary>
            /// <returns></returns>
            public void SetAttachPoint(int iNum, int iMaid)
            {
                // Enum.IsDefined rejects integers that are not AttachPoint members before the
                // cast, so an undefined point never reaches the private overload.
                if (listObjectData.Count == 0)
                    return;
                if (!Enum.IsDefined(typeof(AttachPoint), iNum))
                    return;
                SetAttachPoint((AttachPoint)iNum, iCurrentObject, iMaid);
            }

            /// <summary>
            /// 指定したオブジェクトのアタッチポイントを指定した値にする
            /// </summary>
            /// <returns></returns>
            private void SetAttachPoint(AttachPoint point, int iTarget, int iMaid)
            {
                // If MaidMgr.IsValid rejects the maid returned for iMaid, RequestUpdate is called
                // on mm and the entry is left unchanged.
                Maid maid = PngPlacement.mm.GetMaid(iMaid);
                if (!MaidMgr.IsValid(maid))
                {
                    PngPlacement.mm.RequestUpdate();
                    return;
                }
                // attach is set before the transform lookup, so when no transform is found the
                // entry still records the point but is detached into world space.
                listObjectData[iTarget].attach = point;
                Transform trs = PngPlacement.mm.GetAttachPoint(point, iMaid);
                if (trs == null)
                {
                    listObjectData[iTarget].parentObject.transform.parent = null;
                    return;
                }
                // listGoAttachParent has no slot for none, so the enum value is shifted down by
                // one: the first point after none maps to index 0.
                int iTmp = (int)point - 1;  //-1はAttachPoint.noneの分
                // SetParent with worldPositionStays true keeps the current world pose; from then
                // on the object moves with the attach parent.
                listObjectData[iTarget].parentObject.transform.SetParent(PngPlacement.mm.listGoAttachParent[iMaid][iTmp].transform, true);
                //指定回転と実際の回転の差を記録
                listObjectData[iTarget].stopRotationVector = listObjectData[iTarget].parentObject.transform.localEulerAngles - listObjectData[iTarget].rotation;
                // The maid index is recorded only after a successful attach; ChangeCurrentObject
                // passes it to mm.ChangeCurrent.
                listObjectData[iTarget].maid = iMaid;
            }
            #endregion

            #region アタッチした際に回転を固定するか
            /// <summary>
            /// 現在操作しているオブジェクトを常に画面正面に向くかの状態を返す
            /// </summary>
            /// <returns></returns>
            public bool GetAttachRotation()
            {
                if (listObjectData.Count == 0)
                    return false;
                return listObjectData[iCurrentObject].attachRotation;
            }

            /// <summary>
            /// 現在操作しているオブジェクトを常に画面正面に向くかの状態を設定する
            /// </summary>
            /// <returns></returns>
            public void SetAttachRotation(bool b)
            {
                if (listObjectData.Count == 0)
                    return;
                // Only the flag is stored here; no transform is changed.
                listObjectData[iCurrentObject].attachRotation = b;
            }
            #endregion

            #region ドラッグ対象選択
            /// <summary>
            /// ドラッグ対象を切り替える
            /// </summary>
            public void SelectNextDragObject()
            {
                if (listObjectData.Count == 0)
                    return;
                // Steps forward and wraps to the first entry past the end.
                if (++iCurrentObject >= listObjectData.Count)
                    iCurrentObject = 0;
                ChangeCurrentObject();
            }

            public void SelectPrevDragObject()
            {
                if (listObjectData.Count == 0)
                    return;
                // Steps back and wraps to the last entry below zero.
                if (--iCurrentObject < 0)
                    iCurrentObject = listObjectData.Count - 1;
                ChangeCurrentObject();
            }

            public void ChangeDragState()
            {
                // Toggling drag reruns ChangeCurrentObject, which stops every drag and restarts
                // only the current one if drag is now on.
                enableDrag = !enableDrag;
                ChangeCurrentObject();
            }

            public void ChangeClickState()
            {
                if (listObjectData.Count == 0)
                    return;
                // With no entries the toggle is refused, so click mode never turns on without
                // something to frame.
                enableClick = !enableClick;
                if (enableClick)
                {
                    //選択枠を生成
                    CreateCurrentObjectWaku();
                }
                else
                {
                    DeleteCurrentObjectWaku();
                }
            }
            #endregion

            #region 現在選択しているオブジェクト
            /// <summary>
            /// 指定したオブジェクトを編集対象にする
            /// </summary>
            /// <param name="iNewCurrent"></param>
            public void ChangeCurrentObject(int iNewCurrent)
            {
                // Only the upper bound is checked. When click mode is on, the frame is rebuilt
                // around the new current entry before the shared refresh runs.
                if (listObjectData.Count == 0 || listObjectData.Count <= iNewCurrent)
                    return;
                iCurrentObject = iNewCurrent;
                if (enableClick)
                    CreateCurrentObjectWaku();
                ChangeCurrentObject();
            }

            /// <summary>
            /// 現在のオブジェクトが切り替わったタイミングでの処理
            /// </summary>
            private void ChangeCurrentObject()
            {
                // An empty list forces both drag and click mode off.
                if (listObjectData.Count == 0)
                {
                    enableDrag = enableClick = false;
                }
                else
                {
                    // ドラッグの対象を変更した際の処理
                    PngPlacement.mm.ChangeCurrent(listObjectData[iCurrentObject].maid);
                    // Every entry's drag is stopped before the current one starts, so after this
                    // call at most the current entry is being dragged.
                    for (int i = 0; i < listObjectData.Count; i++)
                    {
                        listObjectData[i].dragMgr.StopDrag();
                    }
                    if (enableDrag)
                    {
                        listObjectData[iCurrentObject].dragMgr.StartDrag();
                    }
                    // bChangeCurrent is raised and the png GUI mode is reset so the panels show
                    // the new entry's values.
                    bChangeCurrent = true;
                    PngPlacement.GuiTmp.Reset(GuiMode.png);
                }
            }
            #endregion

            #region アニメ更新
            /// <summary>
            /// Advances one entry's APNG animation. When Animate reports true, the material's
            /// texture is swapped to the frame at currentFrame in apng.texs. This method does not
            /// check apng for null itself.
            /// </summary>
            private void PngAnime(int iTarget)
            {
                if (listObjectData.Count == 0 || listObjectData.Count <= iTarget)
                    return;
                if (listObjectData[iTarget].apngAnm.Animate())
                {
                    listObjectData[iTarget].pngMaterial.mainTexture = listObjectData[iTarget].apng.texs[listObjectData[iTarget].apngAnm.currentFrame];
                }
            }
            #endregion

            #region サムネイル取得
            /// <summary>
            /// 現在操作しているオブジェクトのサムネイルを返す
            /// </summary>
            /// <returns></returns>
            public Texture2D GetThumb()
            {
                return GetThumb(iCurrentObject);
            }

            /// <summary>
            /// 引数で指定したオブジェクトのサムネイルを返す
            /// </summary>
            /// <returns></returns>
            public Texture2D GetThumb(int iTarget)
            {
                // Invalid indices return null.
                if (listObjectData.Count == 0 || iTarget >= listObjectData.Count)
                    return null;			// 引数不正
                return listObjectData[iTarget].texThumb_;
            }
            #endregion

            #region 削除
            /// <summary>
            /// 現在操作しているオブジェクトを削除し、インデックスを返す
            /// </summary>
            /// <returns></returns>
            public int Delete()
            {
                // The index is captured before deleting, because Delete(int) moves iCurrentObject.
                int iDel = iCurrentObject;
                Delete(iCurrentObject);
                return iDel;
            }

            /// <summary>
            /// 引数で指定した現在操作しているオブジェクトを削除する
            /// </summary>
            /// <returns></returns>
            public void Delete(int iNum)
            {
                if (listObjectData.Count == 0)
                    return;
                // The drag helper is cleaned up first, then the GameObjects are destroyed, then
                // the entry is removed. Unity's Destroy takes effect at the end of the frame, not
                // immediately.
                listObjectData[iNum].dragMgr.DeleteObject();
                if (listObjectData[iNum].pngObject != null)
                    UnityEngine.GameObject.Destroy(listObjectData[iNum].pngObject);
                if (listObjectData[iNum].parentObject != null)
                    UnityEngine.GameObject.Destroy(listObjectData[iNum].parentObject);

                listObjectData.RemoveAt(iNum);
                // After removal, the current index steps back by one and is floored at 0 while
                // entries remain. For example, with three entries and current 1 deleted, the new
                // current is 0.
                if (--iCurrentObject < 0 && listObjectData.Count != 0)
                    iCurrentObject = 0;
                ChangeCurrentObject();
                // With nothing left, the frame is removed; otherwise an existing frame is rebuilt
                // around the new current entry.
                if (listObjectData.Count == 0)
                {
                    DeleteCurrentObjectWaku();
                }
                else if(goCurrentWaku != null)
                {
                    CreateCurrentObjectWaku();
                }
            }

            /// <summary>
            /// 現在操作しているオブジェクトの枠を削除する
            /// </summary>
            private void DeleteCurrentObjectWaku()
            {
                if (goCurrentWaku == null)
                    return;
                // Destroying the frame object is enough here; the field itself is left for Unity's
                // null check to report.
                UnityEngine.GameObject.Destroy(goCurrentWaku);
            }
            
            /// <summary>
            /// 生成したすべてのPNGオブジェクトを削除する
            /// </summary>
            private void DeleteAll()
            {
                // Every entry is torn down from the back, then the list is cleared and
                // iCurrentObject is set to -1. The empty-list guards elsewhere keep that value
                // from being used as an index.
                for (int i = listObjectData.Count - 1; i >= 0; i--)
                {
                    listObjectData[i].dragMgr.DeleteObject();
                    if (listObjectData[i].pngObject != null)
                        UnityEngine.GameObject.Destroy(listObjectData[i].pngObject);
                    if (listObjectData[i].parentObject != null)
                        UnityEngine.GameObject.Destroy(listObjectData[i].parentObject);
                }
                listObjectData.Clear();
                iCurrentObject = -1;
                if (goCurrentWaku != null)
                {
                    UnityEngine.GameObject.Destroy(goCurrentWaku);
                }
            }
            #endregion

            #region 選択リスト
            /// <summary>
            /// 選択されているオブジェクトのインデックスを返す
            /// </summary>
            /// <returns></returns>
            public List<int> GetSelectList()
            {
                // An entry counts as selected when its material uses ShaderMgr.shaderSpectrum,
                // which is the shader SetShaderAlign(true) applies. Indices come back in ascending
                // order.
                List<int> listTmp = new List<int>();
                if (listObjectData.Count == 0)
                    return listTmp;
                for (int i = 0; i < listObjectData.Count; i++)
                {
                    if (listObjectData[i].pngMaterial.shader == ShaderMgr.shaderSpectrum)
                        listTmp.Add(i);
                }
                return listTmp;
            }
            #endregion

            #region ソート
            /// <summary>
            /// 最前面、最背面へ配置が可能か
            /// </summary>
            /// <param name="listTarget"></param>
            /// <param name="bDown">true:最背面へ false:最前面へ</param>
            /// <returns></returns>
            public bool Sort(List<int> listTarget, bool bDown = false)
            {
                // Moves each target index by one position in listObjectData by swapping it with
                // its neighbour, so list order changes. The call returns false and moves nothing
                // when a target already sits at the boundary. The caller's list is sorted in place
                // first, so swaps run from the far end toward the near end.
                if (listObjectData.Count == 0 || listTarget == null || listTarget.Count == 0)
                    return false;
                listTarget.Sort();
                PngObjectData objTmp;
                if (bDown)
                {
                    // Example: bDown with targets [1, 2] in a list of four swaps 2 with 3 and then
                    // 1 with 2, so the entries that were at 1 and 2 end up at 2 and 3.
                    if (listTarget.Last() >= listObjectData.Count - 1)
                        return false;
                    for (int i = listTarget.Count - 1; i >= 0; i--)
                    {
                        objTmp = listObjectData[listTarget[i] + 1];
                        listObjectData[listTarget[i] + 1] = listObjectData[listTarget[i]];
                        listObjectData[listTarget[i]] = objTmp;
                    }
                }
                else
                {
                    // Moving up fails when any target is already at index 0.
                    if (listTarget[0] <= 0)
                        return false;
                    for (int i = 0; i < listTarget.Count; i++)
                    {
                        objTmp = listObjectData[listTarget[i] - 1];
                        listObjectData[listTarget[i] - 1] = listObjectData[listTarget[i]];
                        listObjectData[listTarget[i]] = objTmp;
                    }
                }
                return true;
            }

            public bool Sort(List<int> listTarget, bool bAscending, XYZ xyz, XYZ xyzLastSorted)
            {
                // For empty input the flag is returned unchanged.
                if (listObjectData.Count == 0 || listTarget == null || listTarget.Count == 0)
                    return bAscending;

                // Entries are split into targets and others, and each group keeps its original
                // list order.
                var listTmp = new List<PngObjectData>();
                var listOther = new List<PngObjectData>();
                for (int i = 0; i < listObjectData.Count; i++)
                {
                    if (listTarget.Contains(i))
                        listTmp.Add(listObjectData[i]);
                    else
                        listOther.Add(listObjectData[i]);
                }

                // The sort is ascending only when the same axis is sorted again and bAscending is
                // true; a new axis, or bAscending false, sorts descending.
                int iPlusMinus = xyz == xyzLastSorted ? bAscending ? 1 : -1 : -1;
                // The XYZ value is cast to int and used as the Vector3 indexer, so it must be 0, 1
                // or 2. List.Sort is not stable, so equal positions may swap places.
                listTmp.Sort((d1, d2) => iPlusMinus * d1.parentObject.transform.position[(int)xyz].CompareTo(d2.parentObject.transform.position[(int)xyz]));
                // listObjectData is then replaced by one of the two group lists rather than
                // refilled.
                listObjectData.Clear();
                // Descending results are placed after the others and ascending results before
                // them. The returned flag flips, so a first sort on an axis returns true and the
                // next sort on the same axis runs ascending and returns false.
                if (iPlusMinus == -1)
                {
                    bAscending = true;
                    listOther.AddRange(listTmp);
                    listObjectData = listOther;
                }
                else
                {
                    bAscending = false;
                    listTmp.AddRange(listOther);
                    listObjectData = listTmp;
                }

                return bAscending;
            }
            #endregion

            #region 再ロード
            /// <summary>
            /// 外部で再読込を行った際に呼ばれるコールバック
            /// </summary>
            public void OnImageMgrReload()
            {
                // The loop runs backwards so that RemoveAt never shifts entries not yet visited.
                // Each texture is looked up again by the parent object's name.
                for (int i = listObjectData.Count - 1; i >= 0; i--)
                {
                    listObjectData[i].pngMaterial.mainTexture = PngPlacement.im.GetTexture(listObjectData[i].parentObject.name);
                    // Entries whose image is no longer found are destroyed and removed, just as in
                    // Delete.
                    if (listObjectData[i].pngMaterial.mainTexture == null)
                    {
                        listObjectData[i].dragMgr.DeleteObject();
                        if (listObjectData[i].pngObject != null)
                        {
                            UnityEngine.GameObject.Destroy(listObjectData[i].pngObject);
                        }
                        UnityEngine.GameObject.Destroy(listObjectData[i].parentObject);
                        listObjectData.RemoveAt(i);
                    }
                    else
                    {
                        // Surviving entries get the same reloaded texture as their thumbnail.
                        listObjectData[i].texThumb_ = PngPlacement.im.GetTexture(listObjectData[i].parentObject.name);
                    }
                }
                // The selection resets to the first entry, or to -1 if none survive, before the
                // shared refresh.
                if (listObjectData.Count == 0)
                    iCurrentObject = -1;
                else
                    iCurrentObject = 0;
                ChangeCurrentObject();
            } 
            #endregion

            #region シーンロードコールバック
            /// <summary>
            /// シーンロードが行われた際の処理
            /// </summary>
            public void OnLevelWasLoaded()
            {
                // On a scene change every object is torn down and both modes are switched off.
                // sGuid and sName are cleared, and trsCamera is rebound to the new scene's main
                // camera transform.
                DeleteAll();
                enableDrag = enableClick = false;
                sGuid = sName = string.Empty;
                trsCamera = GameMain.Instance.MainCamera.transform;
            }
            #endregion
        }
    }
}
