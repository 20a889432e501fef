/*
 * Edits the list of placed particle effects in listObjectData, where most calls read or write the
 * entry at iCurrentObject. Public get and set methods return a neutral value, or do nothing, while
 * the list is empty. Several setters also push the new value straight into the entry's
 * ParticleSystem, renderer, mesh or arrow transform, so the change shows at once. Helpers drive a
 * bouncing random offset, parent effects to maid attach points, reorder and delete entries, and
 * swap textures after an image reload. Selection changes and deletions end in ChangeCurrentObject,
 * which resets drag state and the effect GUI together.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CM3D2.PngPlacement.Plugin;
using System.Reflection;
using UnityInjector;
using UnityInjector.Attributes;
using System.Linq;

namespace CM3D2.PngPlacement.Plugin
{
    public partial class PngPlacement : PluginBase
    {
        private partial class EffectMgr
        {
            /// <summary>
            /// Getters like this one return a neutral default when no effect exists. Otherwise they
            /// index listObjectData by iCurrentObject with no range check, so iCurrentObject has to
            /// stay inside the list whenever the list is non-empty.
            /// </summary>
            public Single GetAngle()
            {
                if (listObjectData.Count == 0)
                    return 0f;
                else
                    return listObjectData[iCurrentObject].angle;
            }
            /// <summary>
            /// Setters follow the same pattern: with an empty list the call is silently ignored, so
            /// callers have no error path to handle.
            /// </summary>
            public void SetAngle(Single f)
            {
                if (listObjectData.Count == 0)
                    return;

                listObjectData[iCurrentObject].angle = f;
            }

            public Boolean GetParticleRotationMode()
            {
                if (listObjectData.Count == 0)
                    return false;
                else
                    return listObjectData[iCurrentObject].particleRotationMode;
            }
            public void SetParticleRotationMode(Boolean b)
            {
                if (listObjectData.Count == 0)
                    return;

                listObjectData[iCurrentObject].particleRotationMode = b;
            }

            public Int32 GetParticleRotation()
            {
                if (listObjectData.Count == 0)
                    return 0;
                else
                    return listObjectData[iCurrentObject].particleRotation;
            }
            public void SetParticleRotation(Int32 n)
            {
                if (listObjectData.Count == 0)
                    return;

                listObjectData[iCurrentObject].particleRotation = n;
            }

            public Vector3 GetRotation()
            {
                if (listObjectData.Count == 0)
                    return Vector3.zero;
                else
                    return listObjectData[iCurrentObject].rotation;
            }
            public void SetRotation(Vector3 v3)
            {
                if (listObjectData.Count == 0)
                    return;

                listObjectData[iCurrentObject].rotation = v3;
            }

            public Vector3 GetGravityRotation()
            {
                if (listObjectData.Count == 0)
                    return Vector3.zero;
                else
                    return listObjectData[iCurrentObject].gravityRotation;
            }
            /// <summary>
            /// Stores the angles, then turns the gravity arrow to them on top of a fixed 180° X
            /// flip and reads back its up vector as the gravity direction. The arrow must be
            /// rotated first because gravityDirection_ comes from its transform. With v3 = (0,0,0)
            /// the flip maps up (0,1,0) to (0,-1,0), so gravity points straight down.
            /// </summary>
            public void SetGravityRotation(Vector3 v3)
            {
                if (listObjectData.Count == 0)
                    return;

                listObjectData[iCurrentObject].gravityRotation = v3;
                listObjectData[iCurrentObject].arrowGravityObject_.transform.eulerAngles = new Vector3(180f, 0f, 0f) + v3;
                // transform.up is a world-space unit vector, so gravityDirection_ is one as well.
                listObjectData[iCurrentObject].gravityDirection_ = listObjectData[iCurrentObject].arrowGravityObject_.transform.up;
            }

            public Single GetScaleL()
            {
                if (listObjectData.Count == 0)
                    return 0f;
                else
                    return listObjectData[iCurrentObject].scaleL;
            }
            public void SetScaleL(Single f)
            {
                if (listObjectData.Count == 0)
                    return;

                listObjectData[iCurrentObject].scaleL = f;
            }

            public Single GetScaleH()
            {
                if (listObjectData.Count == 0)
                    return 0f;
                else
                    return listObjectData[iCurrentObject].scaleH;
            }
            public void SetScaleH(Single f)
            {
                if (listObjectData.Count == 0)
                    return;

                listObjectData[iCurrentObject].scaleH = f;
            }

            public Boolean GetIsScaleRandom()
            {
                if (listObjectData.Count == 0)
                    return false;
                else
                    return listObjectData[iCurrentObject].isScaleRandom;
            }
            public void SetIsScaleRandom(Boolean b)
            {
                if (listObjectData.Count == 0)
                    return;

                listObjectData[iCurrentObject].isScaleRandom = b;
            }

            /// <summary>
            /// Reads speedL, the same field SetSpeed writes; speedH has its own get and set pair.
            /// </summary>
            public Single GetSpeed()
            {
                if (listObjectData.Count == 0)
                    return 0f;
                else
                    return listObjectData[iCurrentObject].speedL;
            }
            public void SetSpeed(Single f)
            {
                if (listObjectData.Count == 0)
                    return;

                listObjectData[iCurrentObject].speedL = f;
            }

            public Single GetSpeedH()
            {
                if (listObjectData.Count == 0)
                    return 0f;
                else
                    return listObjectData[iCurrentObject].speedH;
            }
            public void SetSpeedH(Single f)
            {
                if (listObjectData.Count == 0)
                    return;

                listObjectData[iCurrentObject].speedH = f;
            }

            public Boolean GetIsSpeedRandom()
            {
                if (listObjectData.Count == 0)
                    return false;
                else
                    return listObjectData[iCurrentObject].isSpeedRandom;
            }
            public void SetIsSpeedRandom(Boolean b)
            {
                if (listObjectData.Count == 0)
                    return;

                listObjectData[iCurrentObject].isSpeedRandom = b;
            }

            public Single GetGravity()
            {
                if (listObjectData.Count == 0)
                    return 0f;
                else
                    return listObjectData[iCurrentObject].gravityL;
            }
            /// <summary>
            /// gravityCurrent_ follows gravityL only while random gravity is off; with it on, the
            /// current value is left untouched here.
            /// </summary>
            public void SetGravity(Single f)
            {
                if (listObjectData.Count == 0)
                    return;

                listObjectData[iCurrentObject].gravityL = f;
                if (!listObjectData[iCurrentObject].isGravityRandom)
                    listObjectData[iCurrentObject].gravityCurrent_ = f;
            }

            public Single GetGravityH()
            {
                if (listObjectData.Count == 0)
                    return 0f;
                else
                    return listObjectData[iCurrentObject].gravityH;
            }
            public void SetGravityH(Single f)
            {
                if (listObjectData.Count == 0)
                    return;

                listObjectData[iCurrentObject].gravityH = f;
            }

            public Boolean GetIsGravityRandom()
            {
                if (listObjectData.Count == 0)
                    return false;
                else
                    return listObjectData[iCurrentObject].isGravityRandom;
            }
            /// <summary>
            /// Turning randomness off snaps gravityCurrent_ back to gravityL at once; turning it on
            /// keeps the last value.
            /// </summary>
            public void SetIsGravityRandom(Boolean b)
            {
                if (listObjectData.Count == 0)
                    return;

                listObjectData[iCurrentObject].isGravityRandom = b;
                if (!b)
                    listObjectData[iCurrentObject].gravityCurrent_ = listObjectData[iCurrentObject].gravityL;
            }

            public Single GetLife()
            {
                if (listObjectData.Count == 0)
                    return 0f;
                else
                    return listObjectData[iCurrentObject].life;
            }
            /// <summary>
            /// Besides storing the value, writes it to startLifetime, which Unity applies to
            /// particles emitted from now on; particles already alive keep their lifetime.
            /// </summary>
            public void SetLife(Single f)
            {
                if (listObjectData.Count == 0)
                    return;

                listObjectData[iCurrentObject].life = f;
                listObjectData[iCurrentObject].particleSystem.startLifetime = f;
            }

            public Single GetEmissionRate()
            {
                if (listObjectData.Count == 0)
                    return 0f;
                else
                    return listObjectData[iCurrentObject].emissionRate;
            }
            /// <summary>
            /// Also written to the particle system's emissionRate, so emission follows the setting
            /// immediately.
            /// </summary>
            public void SetEmissionRate(Single f)
            {
                if (listObjectData.Count == 0)
                    return;

                listObjectData[iCurrentObject].emissionRate = f;
                listObjectData[iCurrentObject].particleSystem.emissionRate = f;
            }


            public Single GetEmitTimer1()
            {
                if (listObjectData.Count == 0)
                    return 0f;
                else
                    return listObjectData[iCurrentObject].emitTimer1;
            }
            /// <summary>
            /// Changing the interval rerolls emitTimerNow1_ through SetEmitTimerNow1, so the stored
            /// current value never comes from the old interval.
            /// </summary>
            public void SetEmitTimer1(Single f)
            {
                if (listObjectData.Count == 0)
                    return;

                listObjectData[iCurrentObject].emitTimer1 = f;
                SetEmitTimerNow1(iCurrentObject);
            }

            public Single GetEmitTimer2()
            {
                if (listObjectData.Count == 0)
                    return 0f;
                else
                    return listObjectData[iCurrentObject].emitTimer2;
            }
            public void SetEmitTimer2(Single f)
            {
                if (listObjectData.Count == 0)
                    return;

                listObjectData[iCurrentObject].emitTimer2 = f;
                SetEmitTimerNow2(iCurrentObject);
            }

            public Single GetEmitTimerNow1()
            {
                if (listObjectData.Count == 0)
                    return 0f;
                else
                    return listObjectData[iCurrentObject].emitTimerNow1_;
            }
            /// <summary>
            /// Picks a random value between a tenth of emitTimer1 and emitTimer1 itself, both ends
            /// inclusive for float Random.Range. For example, emitTimer1 = 5 gives a value in
            /// 0.5..5, and 0 gives 0. It takes an index rather than using iCurrentObject, and iNum
            /// has to be a valid index.
            /// </summary>
            void SetEmitTimerNow1(Int32 iNum)
            {
                if (listObjectData.Count == 0)
                    return;

                listObjectData[iNum].emitTimerNow1_ = UnityEngine.Random.Range(listObjectData[iNum].emitTimer1 / 10f, listObjectData[iNum].emitTimer1);
            }

            public Single GetEmitTimerNow2()
            {
                if (listObjectData.Count == 0)
                    return 0f;
                else
                    return listObjectData[iCurrentObject].emitTimerNow2_;
            }
            /// <summary>
            /// Same rule as SetEmitTimerNow1, applied to emitTimer2 and emitTimerNow2_.
            /// </summary>
            void SetEmitTimerNow2(Int32 iNum)
            {
                if (listObjectData.Count == 0)
                    return;

                listObjectData[iNum].emitTimerNow2_ = UnityEngine.Random.Range(listObjectData[iNum].emitTimer2 / 10f, listObjectData[iNum].emitTimer2);
            }

            public Int32 GetEmitMode()
            {
                if (listObjectData.Count == 0)
                    return 0;
                else
                    return listObjectData[iCurrentObject].emitMode;
            }
            /// <summary>
            /// Mode 0 lets the ParticleSystem play on its own; any other value stops it, so the
            /// system emits nothing by itself in those modes.
            /// </summary>
            public void SetEmitMode(Int32 n)
            {
                if (listObjectData.Count == 0)
                    return;

                listObjectData[iCurrentObject].emitMode = n;
                if (n != 0)
                    listObjectData[iCurrentObject].particleSystem.Stop();
                else
                {
                    listObjectData[iCurrentObject].particleSystem.Play();
                }

            }

            public Int32 GetSpeedOverLife()
            {
                if (listObjectData.Count == 0)
                    return 0;
                else
                    return listObjectData[iCurrentObject].speedOverLife;
            }
            public void SetSpeedOverLife(Int32 n)
            {
                if (listObjectData.Count == 0)
                    return;

                listObjectData[iCurrentObject].speedOverLife = n;
            }

            public Boolean GetIsScaleByLife()
            {
                if (listObjectData.Count == 0)
                    return false;
                else
                    return listObjectData[iCurrentObject].isScaleByLife;
            }
            public void SetIsScaleByLife(Boolean b)
            {
                if (listObjectData.Count == 0)
                    return;

                listObjectData[iCurrentObject].isScaleByLife = b;
            }

            public Int32 GetScaleByLifeOrSpeed()
            {
                if (listObjectData.Count == 0)
                    return 0;
                else
                    return listObjectData[iCurrentObject].scaleByLifeOrSpeed;
            }
            public void SetScaleByLifeOrSpeed(Int32 n)
            {
                if (listObjectData.Count == 0)
                    return;

                listObjectData[iCurrentObject].scaleByLifeOrSpeed = n;
            }

            /// <summary>
            /// 3000 is returned when the list is empty, matching the lower clamp in SetRenderQueue.
            /// </summary>
            public Int32 GetRenderQueue()
            {
                if (listObjectData.Count == 0)
                    return 3000;
                else
                    return listObjectData[iCurrentObject].renderQueue;
            }
            /// <summary>
            /// Clamps into 3000..5000 before storing; for example, 2500 becomes 3000 and 6000
            /// becomes 5000. The result is written to the renderer's material, and reading
            /// .material gives that renderer its own material instance, so other objects using the
            /// original material are not affected.
            /// </summary>
            public void SetRenderQueue(Int32 i)
            {
                if (listObjectData.Count == 0)
                    return;

                if (i < 3000)
                    i = 3000;
                else if (i > 5000)
                    i = 5000;

                listObjectData[iCurrentObject].renderQueue = i;
                listObjectData[iCurrentObject].renderer.GetComponent<Renderer>().material.renderQueue = i;
            }
            /// <summary>
            /// Relative version of SetRenderQueue with the same clamp: a queue of 4990 plus 20
            /// gives 5010, stored as 5000, and negative steps stop at 3000.
            /// </summary>
            public void SumRenderQueue(Int32 i)
            {
                if (listObjectData.Count == 0)
                    return;

                Int32 n = listObjectData[iCurrentObject].renderQueue + i;
                if (n < 3000)
                    n = 3000;
                else if (n > 5000)
                    n = 5000;

                listObjectData[iCurrentObject].renderQueue = n;
                listObjectData[iCurrentObject].renderer.GetComponent<Renderer>().material.renderQueue = n;
            }

            public Boolean GetIsRandomPos()
            {
                if (listObjectData.Count == 0)
                    return false;
                else
                    return listObjectData[iCurrentObject].isRandomPos;
            }
            /// <summary>
            /// The offset is zeroed before the direction is rebuilt, so toggling restarts the
            /// motion from the object's own position. CalcRandomPosDirection does not read
            /// isRandomPos, so the direction is built even when the flag is turned off.
            /// </summary>
            public void SetIsRandomPos(Boolean b)
            {
                if (listObjectData.Count == 0)
                    return;

                listObjectData[iCurrentObject].isRandomPos = b;
                listObjectData[iCurrentObject].randomPosNow_ = Vector3.zero;
                CalcRandomPosDirection(iCurrentObject);
            }

            public Vector3 GetRandomPos()
            {
                if (listObjectData.Count == 0)
                    return Vector3.zero;
                else
                    return listObjectData[iCurrentObject].randomPos;
            }
            /// <summary>
            /// A new range can switch axes on or off, so the per-step direction is rebuilt.
            /// </summary>
            public void SetRandomPos(Vector3 v3)
            {
                if (listObjectData.Count == 0)
                    return;

                listObjectData[iCurrentObject].randomPos = v3;
                CalcRandomPosDirection(iCurrentObject);
            }

            public Single GetRandomPosVelocity()
            {
                if (listObjectData.Count == 0)
                    return 0f;
                else
                    return listObjectData[iCurrentObject].randomPosVelocity;
            }
            /// <summary>
            /// Velocity scales the per-step direction, so the direction is rebuilt here too.
            /// </summary>
            public void SetRandomPosVelocity(Single f)
            {
                if (listObjectData.Count == 0)
                    return;

                listObjectData[iCurrentObject].randomPosVelocity = f;
                CalcRandomPosDirection(iCurrentObject);
            }

            /// <summary>
            /// Builds a per-step offset. Each axis whose range is positive gets a random weight in
            /// 0..1 and the others get 0; the vector is then normalized and scaled by
            /// randomPosVelocity * 0.01. Range (2,0,0) with velocity 5 gives (0.05,0,0) per step.
            /// When every range is 0 or less, or the velocity is 0, the result is the zero vector
            /// and the offset is reset so the object does not stay displaced.
            /// </summary>
            void CalcRandomPosDirection(Int32 iNum)
            {
                Single fX = listObjectData[iNum].randomPos.x > 0 ? UnityEngine.Random.value : 0f;
                Single fY = listObjectData[iNum].randomPos.y > 0 ? UnityEngine.Random.value : 0f;
                Single fZ = listObjectData[iNum].randomPos.z > 0 ? UnityEngine.Random.value : 0f;

                listObjectData[iNum].randomPosDirection_ = new Vector3(fX, fY, fZ).normalized * (listObjectData[iNum].randomPosVelocity * 0.01f);
                if (listObjectData[iNum].randomPosDirection_ == Vector3.zero)
                    listObjectData[iNum].randomPosNow_ = Vector3.zero;
            }
            /// <summary>
            /// Folds an unbounded coordinate into -fLength..fLength as if it bounced between the
            /// ends, and reports whether it crossed an end. Shifting by fLength centres
            /// Mathf.PingPong's 0..2·fLength range on zero. With fLength = 1 and fNow = 1.2,
            /// PingPong(2.2, 2) = 1.8, so fRet = 0.8. The sum 2.2 exceeds 2 and (Int32)(2.2 / 2) =
            /// 1 is odd, so it returns true. With fNow = 0.5 the sum 1.5 does not exceed 2, so it
            /// returns false.
            /// </summary>
            Boolean CalcPingPong(Single fNow, Single fLength, out Single fRet)
            {
                Single fAll = fLength * 2;
                fRet = Mathf.PingPong(fNow + fLength, fAll) - fLength;

                // Abs makes the test symmetric: fNow = -1.2 folds to -0.8 and also returns true.
                Boolean bWasPassed = (fAll < Mathf.Abs(fNow) + fLength);
                Boolean bIsTurnBack = (Int32)((Mathf.Abs(fNow) + fLength) / fAll) % 2 == 1;

                return bWasPassed ? bIsTurnBack : false;
            }
            /// <summary>
            /// Advances the offset by one step and folds each axis with a positive range back
            /// inside ±range. It then negates the direction on any axis that hit an end, so the
            /// next step moves inward. Example: range x = 1, offset 0.98 and step 0.05 give 1.03,
            /// which folds to 0.97, and the x step becomes -0.05.
            /// </summary>
            void CalcRandomPosNow(Int32 iNum)
            {
                if (listObjectData[iNum].randomPosDirection_ == Vector3.zero)
                    return;

                listObjectData[iNum].randomPosNow_ += listObjectData[iNum].randomPosDirection_;
                Single[] arrPos = new Single[3];
                Boolean[] arrIsTurnBack = new Boolean[3];
                for (Int32 i = 0; i < 3; i++)
                {
                    // Axes with range 0 or less keep the array default of 0, so the rebuilt offset
                    // pins them to zero.
                    if (listObjectData[iNum].randomPos[i] <= 0f)
                        continue;

                    if (CalcPingPong(listObjectData[iNum].randomPosNow_[i], listObjectData[iNum].randomPos[i], out arrPos[i]))
                        arrIsTurnBack[i] = true;
                }

                // Writing the folded values back keeps randomPosNow_ within ±range between steps
                // instead of letting it accumulate.
                listObjectData[iNum].randomPosNow_ = new Vector3(arrPos[0], arrPos[1], arrPos[2]);
                if (arrIsTurnBack.Contains(true))
                {
                    listObjectData[iNum].randomPosDirection_ = new Vector3(
                            arrIsTurnBack[0] ? -listObjectData[iNum].randomPosDirection_.x : listObjectData[iNum].randomPosDirection_.x,
                            arrIsTurnBack[1] ? -listObjectData[iNum].randomPosDirection_.y : listObjectData[iNum].randomPosDirection_.y,
                            arrIsTurnBack[2] ? -listObjectData[iNum].randomPosDirection_.z : listObjectData[iNum].randomPosDirection_.z);
                }
            }

            /// <summary>
            /// bCheck is indexed by maid slot. For every slot flagged false, each effect whose maid
            /// field equals that slot is deleted. The inner loop runs backwards because Delete
            /// removes from listObjectData and shifts later indices; Delete also adjusts
            /// iCurrentObject and refreshes the selection for each removal.
            /// </summary>
            public void OnUpdateMaid(Boolean[] bCheck)
            {
                for (Int32 i = 0; i < bCheck.Length; i++)
                {
                    if (!bCheck[i])
                    {
                        for (Int32 j = listObjectData.Count - 1; j >= 0; j--)
                        {
                            if (listObjectData[j].maid == i)
                                Delete(j);
                        }
                    }
                }
            }

            /// <summary>
            /// ATTACH_NAMES is indexed by the integer value of the entry's AttachPoint.
            /// </summary>
            public String GetAttachName()
            {
                if (listObjectData.Count == 0)
                    return String.Empty;
                else
                    return PngPlacement.ATTACH_NAMES[(Int32)listObjectData[iCurrentObject].attach];
            }
            /// <summary>
            /// Same lookup for any entry; an index at or past the end yields an empty string.
            /// </summary>
            public String GetAttachName(Int32 iTarget)
            {
                if (listObjectData.Count == 0 || iTarget >= listObjectData.Count)
                    return String.Empty;
                else
                    return PngPlacement.ATTACH_NAMES[(Int32)listObjectData[iTarget].attach];
            }
            public Boolean GetAttachValid()
            {
                if (listObjectData.Count == 0)
                    return false;
                else
                    return listObjectData[iCurrentObject].attach != AttachPoint.none;
            }
            public Boolean GetAttachValid(Int32 iTarget)
            {
                if (listObjectData.Count == 0 || iTarget >= listObjectData.Count)
                    return false;
                else
                    return listObjectData[iTarget].attach != AttachPoint.none;
            }
            public AttachPoint GetAttachPoint()
            {
                if (listObjectData.Count == 0)
                    return AttachPoint.none;
                else
                    return listObjectData[iCurrentObject].attach;
            }
            /// <summary>
            /// Rejects integers that are not defined in AttachPoint before casting, so the private
            /// overload only receives real enum members; the target is always the current entry.
            /// </summary>
            public void SetAttachPoint(Int32 iNum, Int32 iMaid)
            {
                if (listObjectData.Count == 0)
                    return;
                if (!Enum.IsDefined(typeof(AttachPoint), iNum))
                    return;

                SetAttachPoint((AttachPoint)iNum, iCurrentObject, iMaid);
            }
            /// <summary>
            /// Parents the target entry under the maid's attach object for the given point. If
            /// MaidMgr.IsValid rejects the maid, mm.RequestUpdate is called and nothing else
            /// changes. The attach field is written before the transform lookup, so when no
            /// transform comes back the entry keeps the new point while its parentObject is
            /// detached to the scene root. The maid index is stored only after a successful parent,
            /// and OnUpdateMaid matches on it.
            /// </summary>
            void SetAttachPoint(AttachPoint point, Int32 iTarget, Int32 iMaid)
            {
                Maid m_ = mm.GetMaid(iMaid);
                if (!MaidMgr.IsValid(m_))
                {
                    mm.RequestUpdate();
                    return;
                }

                listObjectData[iTarget].attach = point;
                Transform t = mm.GetAttachPoint(point, iMaid);
                if (t == null)
                {
                    listObjectData[iTarget].parentObject.transform.parent = null;
                    return;
                }

                // Lowering the enum value by one turns it into a listGoAttachParent index, so
                // point value 1 uses slot 0.
                Int32 i = (Int32)point - 1;	// null分マイナス
                // SetParent with worldPositionStays true keeps the object where it is in the
                // world, so the local Euler angles read next express its pose relative to the
                // attach object.
                listObjectData[iTarget].parentObject.transform.SetParent(mm.listGoAttachParent[iMaid][i].transform, true);
                // stopRotationVector is that local rotation minus the entry's own rotation
                // setting.
                listObjectData[iTarget].stopRotationVector = listObjectData[iTarget].parentObject.transform.localEulerAngles - listObjectData[iTarget].rotation;
                listObjectData[iTarget].maid = iMaid;
                return;
            }

            /// <summary>
            /// psRenderMode holds the ParticleSystemRenderMode integer; it is turned back into the
            /// GUI index before the display name is looked up.
            /// </summary>
            public String GetParticleRenderMode()
            {
                if (listObjectData.Count == 0)
                    return String.Empty;
                else
                    return PngPlacement.PARTICLE_RENDERMODE[ConvertRenderMode(listObjectData[iCurrentObject].psRenderMode, false)];
            }
            /// <summary>
            /// Maps between the GUI list index and the ParticleSystemRenderMode value. With bTo
            /// true, GUI 0, 1, 2 and 3 become Billboard (0), VerticalBillboard (3), Stretch (1) and
            /// Mesh (4); with bTo false the mapping is reversed. Any other value, including
            /// HorizontalBillboard (2), falls to 0. So Mesh goes 4 to 3 and back to 4, while 2 ends
            /// up as Billboard.
            /// </summary>
            Int32 ConvertRenderMode(Int32 iNum, Boolean bTo)
            {
                if (bTo)
                {
                    switch (iNum)
                    {
                        case 0: return 0;
                        case 1: return 3;
                        case 2: return 1;
                        case 3: return 4;
                        default: return 0;
                    }
                }
                else
                {
                    switch (iNum)
                    {
                        case 0: return 0;
                        case 3: return 1;
                        case 1: return 2;
                        case 4: return 3;
                        default: return 0;
                    }
                }
            }

            public Boolean GetIsParticleRenderMode_Stretch()
            {
                return GetIsParticleRenderMode_Stretch(iCurrentObject);
            }
            /// <summary>
            /// 1 is ParticleSystemRenderMode.Stretch; iNum has to be a valid index here.
            /// </summary>
            public Boolean GetIsParticleRenderMode_Stretch(Int32 iNum)
            {
                if (listObjectData.Count == 0)
                    return false;
                else
                    return listObjectData[iNum].psRenderMode == 1;
            }

            /// <summary>
            /// 4 is ParticleSystemRenderMode.Mesh.
            /// </summary>
            public Boolean GetIsParticleRenderMode_Mesh()
            {
                if (listObjectData.Count == 0)
                    return false;
                else
                    return listObjectData[iCurrentObject].psRenderMode == 4;
            }
            /// <summary>
            /// iNum is a GUI index and is converted to the enum value first. Switching to Mesh
            /// resets psRenderVal to 1 and rebuilds the quad on the axis psRenderBool selects.
            /// Switching to Stretch resets it to 0.1 and applies it as velocityScale. Both paths
            /// call GuiTmp.Reset after psRenderVal changes, and other modes keep psRenderVal as it
            /// was.
            /// </summary>
            public void SetParticleRenderMode(Int32 iNum)
            {
                if (listObjectData.Count == 0)
                    return;

                iNum = ConvertRenderMode(iNum, true);
                if (!Enum.IsDefined(typeof(ParticleSystemRenderMode), iNum))
                    return;

                listObjectData[iCurrentObject].psRenderMode = iNum;
                listObjectData[iCurrentObject].renderer.renderMode = (ParticleSystemRenderMode)iNum;
                if (listObjectData[iCurrentObject].renderer.renderMode == ParticleSystemRenderMode.Mesh)
                {
                    listObjectData[iCurrentObject].psRenderVal = 1f;
                    TransformMeshQuad(1f, listObjectData[iCurrentObject].psRenderBool);
                    GuiTmp.Reset(GuiMode.effect);
                }
                else if (listObjectData[iCurrentObject].renderer.renderMode == ParticleSystemRenderMode.Stretch)
                {
                    listObjectData[iCurrentObject].psRenderVal = 0.1f;
                    listObjectData[iCurrentObject].renderer.velocityScale = 0.1f;
                    GuiTmp.Reset(GuiMode.effect);
                }
            }

            public Single GetRenderVal()
            {
                if (listObjectData.Count == 0)
                    return 0f;
                else
                    return listObjectData[iCurrentObject].psRenderVal;
            }
            /// <summary>
            /// Negative values are clamped to 0. The value means quad size along one axis in Mesh
            /// mode and velocityScale in any other mode; for example, 2 in Mesh mode with
            /// psRenderBool true spans x from -1 to 1.
            /// </summary>
            public void SetRenderVal(Single f)
            {
                if (listObjectData.Count == 0)
                    return;
                if (f < 0f)
                    f = 0f;

                listObjectData[iCurrentObject].psRenderVal = f;

                if (listObjectData[iCurrentObject].renderer.renderMode == ParticleSystemRenderMode.Mesh)
                {
                    TransformMeshQuad(f, listObjectData[iCurrentObject].psRenderBool);
                }
                else
                {
                    listObjectData[iCurrentObject].renderer.velocityScale = f;
                }

            }

            public Boolean GetRenderBool()
            {
                if (listObjectData.Count == 0)
                    return false;
                else
                    return listObjectData[iCurrentObject].psRenderBool;
            }
            /// <summary>
            /// Only one axis is scaled at a time: the axis not chosen is first restored to size 1,
            /// then psRenderVal is applied to the chosen one. With psRenderVal 2 and b true, the
            /// quad ends up 2 wide on x and 1 high on y.
            /// </summary>
            public void SetRenderBool(Boolean b)
            {
                if (listObjectData.Count == 0)
                    return;

                listObjectData[iCurrentObject].psRenderBool = b;
                TransformMeshQuad(1f, !b);
                TransformMeshQuad(listObjectData[iCurrentObject].psRenderVal, b);
            }

            /// <summary>
            /// Resizes the current entry's particle mesh by rewriting vertex coordinates on one
            /// axis, centred on zero. For f = 2 on x, vertices 0 and 3 get x = -1 and the others x
            /// = 1. For f = 1 on y, even-index vertices get -0.5 and odd ones 0.5. It always works
            /// on iCurrentObject.
            /// </summary>
            void TransformMeshQuad(Single f, Boolean bX)
            {
                Mesh mTmp = listObjectData[iCurrentObject].renderer.mesh;
                Vector3[] v3Tmp = mTmp.vertices;

                if (bX)
                {
                    for (Int32 i = 0; i < v3Tmp.Length; i++)
                    {
                        if (i == 0 || i == 3)
                            v3Tmp[i].x = f / 2 * -1;
                        else
                            v3Tmp[i].x = f / 2;
                    }
                }
                else
                {
                    for (Int32 i = 0; i < v3Tmp.Length; i++)
                    {
                        v3Tmp[i].y = f / 2 * (i % 2 == 0 ? -1 : 1);
                    }
                }
                // Mesh.vertices returns a copy, so the edited array must be assigned back; bounds
                // are recalculated so culling uses the new size.
                mTmp.vertices = v3Tmp;
                mTmp.RecalculateBounds();
                listObjectData[iCurrentObject].renderer.mesh = mTmp;
            }

            public Texture2D GetThumb()
            {
                return GetThumb(iCurrentObject);
            }
            /// <summary>
            /// Returns null when there is no entry at iTarget.
            /// </summary>
            public Texture2D GetThumb(Int32 iTarget)
            {
                if (listObjectData.Count == 0 || iTarget >= listObjectData.Count)
                    return null;
                else
                    return listObjectData[iTarget].texThumb_;
            }




            /// <summary>
            /// Toggles dragging and reapplies it through ChangeCurrentObject, which stops dragging
            /// on every entry and restarts it only on the current one.
            /// </summary>
            public void ChangeDragState()
            {
                enableDrag = !enableDrag;
                ChangeCurrentObject();
            }

            public void Move(MoveDirection d, Single f)
            {
                Move(d, f, iCurrentObject);
            }
            /// <summary>
            /// Moves the entry's parentObject in world space along one axis: LR is x, UD is y, and
            /// any other direction is z. For example, UD with f = 0.1 raises it by 0.1, in world
            /// axes even when it is parented to an attach point.
            /// </summary>
            public void Move(MoveDirection d, Single f, Int32 iTarget)
            {
                if (listObjectData.Count == 0 || iTarget >= listObjectData.Count)
                    return;

                Vector3 v3 = Vector3.zero;
                if (d == MoveDirection.LR)
                {
                    v3 = new Vector3(f, 0f, 0f);
                }
                else if (d == MoveDirection.UD)
                {
                    v3 = new Vector3(0f, f, 0f);
                }
                else
                {
                    v3 = new Vector3(0f, 0f, f);
                }

                listObjectData[iTarget].parentObject.transform.position += v3;

            }


            /// <summary>
            /// Toggles enableClick and calls CreateCurrentObjectWaku or DeleteCurrentObjectWaku to
            /// match; nothing happens with an empty list.
            /// </summary>
            public void ChangeClickState()
            {
                if (listObjectData.Count == 0)
                    return;

                enableClick = !enableClick;
                if (enableClick)
                    CreateCurrentObjectWaku();
                else
                    DeleteCurrentObjectWaku();
            }

            /// <summary>
            /// Steps back with wrap-around: with three entries, index 0 goes to 2.
            /// </summary>
            public void SelectPrevParticle()
            {
                if (listObjectData.Count == 0)
                    return;

                if (--iCurrentObject < 0)
                    iCurrentObject = listObjectData.Count - 1;
                ChangeCurrentObject();
            }
            /// <summary>
            /// Steps forward with wrap-around: the last index goes to 0.
            /// </summary>
            public void SelectNextParticle()
            {
                if (listObjectData.Count == 0)
                    return;

                if (++iCurrentObject >= listObjectData.Count)
                    iCurrentObject = 0;
                ChangeCurrentObject();
            }
            /// <summary>
            /// Indices at or past the end are ignored. When click mode is on,
            /// CreateCurrentObjectWaku is called again for the new current entry before the common
            /// refresh runs.
            /// </summary>
            public void ChangeCurrentObject(Int32 iNewCurrent)
            {
                if (listObjectData.Count == 0 || listObjectData.Count <= iNewCurrent)
                    return;

                iCurrentObject = iNewCurrent;
                if (enableClick)
                    CreateCurrentObjectWaku();
                ChangeCurrentObject(); 
            }
            /// <summary>
            /// Common refresh after a selection or list change. With an empty list, drag and click
            /// modes are switched off. Otherwise iColorSelect goes back to 0, and dragging is
            /// stopped on every entry and started only on the current one if enabled. Then
            /// bChangeCurrent is set, the effect GUI is reset and CreateColorByLifeGradient is
            /// called.
            /// </summary>
            void ChangeCurrentObject()
            {
                if (listObjectData.Count == 0)
                {
                    enableDrag = false;
                    enableClick = false;
                }
                else
                {
                    iColorSelect = 0;
                    for (Int32 i = 0; i < listObjectData.Count; i++)
                    {
                        listObjectData[i].dragMgr.StopDrag();
                    }

                    if (enableDrag)
                    {
                        listObjectData[iCurrentObject].dragMgr.StartDrag();
                    }

                    bChangeCurrent = true;
                    GuiTmp.Reset(GuiMode.effect);
                    CreateColorByLifeGradient();
                }
            }

            public void SelectPrevImage()
            {
                im.SelectPrev(ImageMgr.SelectMode.effect);
            }
            public void SelectNextImage()
            {
                im.SelectNext(ImageMgr.SelectMode.effect);
            }

            /// <summary>
            /// Returns, in ascending index order, the entries whose visualizeObject renderer
            /// currently uses ShaderMgr.shaderSpectrum; it is empty when none match or no entries
            /// exist.
            /// </summary>
            public List<Int32> GetSelectList()
            {
                List<Int32> list = new List<Int32>();
                if (listObjectData.Count == 0)
                    return list;

                for (Int32 i = 0; i < listObjectData.Count; i++)
                {
                    if (listObjectData[i].visualizeObject.GetComponent<Renderer>().material.shader == ShaderMgr.shaderSpectrum)
                        list.Add(i);
                }
                return list;
            }
            /// <summary>
            /// Moves each listed entry one slot down or up, keeping their relative order.
            /// listTarget is sorted in place, so the caller's list changes. If a target already
            /// sits at the edge it would move toward, nothing moves. Down works from the highest
            /// index so neighbours shift as a block: targets {1, 2} among four entries swap 2 with
            /// 3, then 1 with 2, ending at 2 and 3. Up works the same way from the lowest index.
            /// </summary>
            public void Sort(List<Int32> listTarget, Boolean bDown = false)
            {
                if (listObjectData.Count == 0 || listTarget == null || listTarget.Count == 0)
                    return;

                listTarget.Sort();
                if (bDown)
                {
                    if (listTarget.Last() >= listObjectData.Count - 1)
                        return;

                    for (Int32 i = listTarget.Count - 1; i >= 0; i--)
                    {
                        ParticleObjectData tmp = listObjectData[listTarget[i] + 1];
                        listObjectData[listTarget[i] + 1] = listObjectData[listTarget[i]];
                        listObjectData[listTarget[i]] = tmp;
                    }
                }
                else
                {
                    if (listTarget[0] <= 0)
                        return;

                    for (Int32 i = 0; i < listTarget.Count; i++)
                    {
                        ParticleObjectData tmp = listObjectData[listTarget[i] - 1];
                        listObjectData[listTarget[i] - 1] = listObjectData[listTarget[i]];
                        listObjectData[listTarget[i]] = tmp;
                    }
                }
            }
            /// <summary>
            /// Reorders by world position on one axis and moves the selected entries as a block.
            /// Repeated calls alternate direction only when the returned flag is passed back as
            /// bAscending and xyz as xyzLastSorted.
            /// </summary>
            public Boolean Sort(List<Int32> listTarget, Boolean bAscending, XYZ xyz, XYZ xyzLastSorted)
            {
                if (listObjectData.Count == 0 || listTarget == null || listTarget.Count == 0)
                    return bAscending;

                List<ParticleObjectData> listSel = new List<ParticleObjectData>();
                List<ParticleObjectData> listNotSel = new List<ParticleObjectData>();
                for (Int32 i = 0; i < listObjectData.Count; i++)
                {
                    if (listTarget.Contains(i))
                        listSel.Add(listObjectData[i]);
                    else
                        listNotSel.Add(listObjectData[i]);
                }
                // Descending (-1) is chosen for a new axis or when bAscending is false; ascending
                // (1) is chosen only when the same axis is sorted again with bAscending true. The
                // comparer returns iPlusMinus when l is larger, so 1 sorts smallest first.
                Int32 iPlusMinus = xyz == xyzLastSorted ? (bAscending ? 1 : -1) : -1;
                listSel.Sort(delegate(ParticleObjectData l, ParticleObjectData r)
                {
                    Vector3 lPos = l.parentObject.transform.position, rPos = r.parentObject.transform.position;
                    if (xyz == XYZ.x)
                    {
                        if (lPos.x == rPos.x)
                            return 0;
                        if (lPos.x > rPos.x)
                            return iPlusMinus;
                        return -iPlusMinus;
                    }
                    else if (xyz == XYZ.y)
                    {
                        if (lPos.y == rPos.y)
                            return 0;
                        if (lPos.y > rPos.y)
                            return iPlusMinus;
                        return -iPlusMinus;
                    }
                    else
                    {
                        if (lPos.z == rPos.z)
                            return 0;
                        if (lPos.z > rPos.z)
                            return iPlusMinus;
                        return -iPlusMinus;
                    }
                });

                // Descending puts the sorted selection after the unselected entries and returns
                // true; ascending puts it in front and returns false. Three calls on x therefore
                // give descending at the end, ascending at the front, then descending at the end
                // again. Unselected entries keep their order, but List.Sort is not stable, so
                // selected entries at equal positions may swap.
                listObjectData.Clear();
                if (iPlusMinus == -1)
                {
                    bAscending = true;
                    listNotSel.AddRange(listSel);
                    listObjectData = listNotSel;
                }
                else
                {
                    bAscending = false;
                    listSel.AddRange(listNotSel);
                    listObjectData = listSel;
                }
                return bAscending;
            }

            /// <summary>
            /// Fetches each entry's texture again by pngName. Entries whose image is gone have
            /// every owned object destroyed and are removed, walking backwards so removal skips
            /// nothing; the rest get their thumbnail refreshed. The selection then restarts at 0,
            /// or at -1 when nothing is left, before the common refresh.
            /// </summary>
            public void OnImageMgrReload()
            {
                for (Int32 i = listObjectData.Count - 1; i >= 0; i--)
                {
                    listObjectData[i].renderer.material.mainTexture = im.GetTexture(listObjectData[i].pngName);
                    if (listObjectData[i].renderer.material.mainTexture == null)
                    {
                        if (listObjectData[i].parentObject != null)
                            UnityEngine.GameObject.Destroy(listObjectData[i].parentObject);
                        if (listObjectData[i].visualizeObject != null)
                            UnityEngine.GameObject.Destroy(listObjectData[i].visualizeObject);
                        if (listObjectData[i].arrowDirectionObject_ != null)
                            UnityEngine.GameObject.Destroy(listObjectData[i].arrowDirectionObject_);
                        if (listObjectData[i].arrowGravityObject_ != null)
                            UnityEngine.GameObject.Destroy(listObjectData[i].arrowGravityObject_);

                        listObjectData[i].dragMgr.DeleteObject();
                        listObjectData.RemoveAt(i);
                    }
                    else
                    {
                        listObjectData[i].texThumb_ = im.GetTexture(listObjectData[i].pngName);
                    }
                }

                if (listObjectData.Count == 0)
                    iCurrentObject = -1;
                else
                    iCurrentObject = 0;

                ChangeCurrentObject();
            }

            /// <summary>
            /// Returns the index that was current before the deletion, not the new current one.
            /// </summary>
            public Int32 Delete()
            {
                Int32 iTmp = iCurrentObject;
                Delete(iCurrentObject);
                return iTmp;
            }
            /// <summary>
            /// Negative or out-of-range indices are ignored. Every object the entry owns is
            /// destroyed before it leaves the list.
            /// </summary>
            public void Delete(Int32 iNum)
            {
                if (listObjectData.Count == 0 || iNum < 0 || iNum >= listObjectData.Count)
                    return;

                if (listObjectData[iNum].parentObject != null)
                    UnityEngine.GameObject.Destroy(listObjectData[iNum].parentObject);
                if (listObjectData[iNum].visualizeObject != null)
                    UnityEngine.GameObject.Destroy(listObjectData[iNum].visualizeObject);
                if (listObjectData[iNum].arrowDirectionObject_ != null)
                    UnityEngine.GameObject.Destroy(listObjectData[iNum].arrowDirectionObject_);
                if (listObjectData[iNum].arrowGravityObject_ != null)
                    UnityEngine.GameObject.Destroy(listObjectData[iNum].arrowGravityObject_);

                listObjectData[iNum].dragMgr.DeleteObject();
                listObjectData.RemoveAt(iNum);

                // Keeps the selection on the same object when an earlier entry is removed: with
                // current 2, deleting 1 gives 1. Deleting the current entry moves to the previous
                // one, and deleting index 0 while it is current falls back to 0 if entries remain.
                // Deleting the last entry leaves -1. The decrement runs only when iNum <=
                // iCurrentObject.
                if (iNum <= iCurrentObject && --iCurrentObject < 0 && listObjectData.Count > 0)
                    iCurrentObject = 0;

                ChangeCurrentObject();

                // With no entries left, DeleteCurrentObjectWaku is called; otherwise
                // CreateCurrentObjectWaku is called again only when goCurrentWaku is set.
                if (listObjectData.Count == 0)
                {
                    DeleteCurrentObjectWaku();
                }
                else if (goCurrentWaku != null)
                {
                    CreateCurrentObjectWaku();
                }
            }

            /// <summary>
            /// Destroys every entry's objects, clears the list, resets the selection to -1 and
            /// destroys goCurrentWaku. The final refresh then switches drag and click off because
            /// the list is empty.
            /// </summary>
            public void DeleteAll()
            {
                for (Int32 i = listObjectData.Count - 1; i >= 0; i--)
                {
                    if (listObjectData[i].parentObject != null)
                        UnityEngine.GameObject.Destroy(listObjectData[i].parentObject);
                    if (listObjectData[i].visualizeObject != null)
                        UnityEngine.GameObject.Destroy(listObjectData[i].visualizeObject);
                    if (listObjectData[i].arrowDirectionObject_ != null)
                        UnityEngine.GameObject.Destroy(listObjectData[i].arrowDirectionObject_);
                    if (listObjectData[i].arrowGravityObject_ != null)
                        UnityEngine.GameObject.Destroy(listObjectData[i].arrowGravityObject_);

                    listObjectData[i].dragMgr.DeleteObject();
                }
                listObjectData.Clear();
                iCurrentObject = -1;

                if (goCurrentWaku != null)
                {
                    UnityEngine.GameObject.Destroy(goCurrentWaku);
                }

                ChangeCurrentObject();
            }

            /// <summary>
            /// On a scene load, every effect is removed, both modes are switched off, and sGuid and
            /// sName are cleared to empty strings.
            /// </summary>
            public void OnLevelWasLoaded()
            {
                DeleteAll();
                enableDrag = false;
                enableClick = false;

                sGuid = String.Empty;
                sName = String.Empty;
            }
        }
    }
}
