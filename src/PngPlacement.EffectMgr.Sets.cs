/*
 * Runs the per-frame particle behaviour for every enabled entry in listObjectData, and saves,
 * renames, lists, loads and deletes whole effect sets in the xml store under "root//effectsets".
 * LateUpdate handles each entry's emit timing and random gravity, then reads its particles, sets
 * up the ones seen for the first time and advances the rest in speed, size, rotation and colour.
 * SaveSet writes one string dictionary per entry under sGuid, and LoadSet reads that shape back
 * into LoadData and rebuilds each entry through Create. sGuid and sName tie save, rename, load and
 * delete together, and LoadAllSets refreshes the index lists afterwards. ChaseMultipleObjectSet
 * has to run before ChaseMultipleObject, because it records the offsets the second method replays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityInjector;
using UnityInjector.Attributes;

namespace CM3D2.PngPlacement.Plugin
{
	public partial class PngPlacement : PluginBase
	{
		partial class EffectMgr
		{
			public void LateUpdate()
			{
				// Entries are visited from last to first, and each one is processed on its own.
				for (int n = listObjectData.Count - 1; n >= 0; n--)
				{
					if (!listObjectData[n].enable)
					{
						continue;
					}
					// One deltaTime reading is used for every timer, gravity and life step of this
					// entry.
					float deltaTime = Time.deltaTime;
					switch (listObjectData[n].emitMode)
					{
						// Mode 1 emits bursts: when the countdown runs out, SetEmitTimerNow1
						// restarts it and a truncated random count between a tenth of emissionRate
						// and emissionRate is emitted. For example, a rate of 25 gives 2 to 25
						// particles, and a rate of 5 can give 0, which is raised to 1.
						case 1:
							{
								listObjectData[n].emitTimerNow1_ -= deltaTime;
								if (listObjectData[n].emitTimerNow1_ <= 0f)
								{
									SetEmitTimerNow1(n);
									int emitCount = (int)UnityEngine.Random.Range(listObjectData[n].emissionRate / 10f, listObjectData[n].emissionRate);
									if (emitCount < 1)
									{
										emitCount = 1;
									}
									listObjectData[n].particleSystem.Emit(emitCount);
								}
							}
							break;
						// Mode 2 alternates between phases. While emitTimerNow1_ is positive the
						// system waits; when it runs out, it is pinned at 0 so the else branch
						// runs next frame, timer 2 is set and the system plays. When timer 2 runs
						// out in turn, timer 1 is set again and the system stops.
						case 2:
							{
								if (listObjectData[n].emitTimerNow1_ > 0f)
								{
									listObjectData[n].emitTimerNow1_ -= deltaTime;
									if (listObjectData[n].emitTimerNow1_ <= 0f)
									{
										listObjectData[n].emitTimerNow1_ = 0f;
										SetEmitTimerNow2(n);
										listObjectData[n].particleSystem.Play();
									}
								}
								else
								{
									listObjectData[n].emitTimerNow2_ -= deltaTime;
									if (listObjectData[n].emitTimerNow2_ <= 0f)
									{
										listObjectData[n].emitTimerNow2_ = 0f;
										SetEmitTimerNow1(n);
										listObjectData[n].particleSystem.Stop();
									}
								}
							}
							break;
					}

					// gravityRandomParam_ holds the target, the previous value, the duration (0.5
					// to 2 s) and the elapsed time, in that order. Once the elapsed time reaches
					// the duration, a new target is drawn from gravityL to gravityH.
					if (listObjectData[n].isGravityRandom)
					{
						if (listObjectData[n].gravityRandomParam_[2] <= listObjectData[n].gravityRandomParam_[3])
						{
							listObjectData[n].gravityRandomParam_[1] = listObjectData[n].gravityRandomParam_[0];
							listObjectData[n].gravityRandomParam_[2] = UnityEngine.Random.Range(0.5f, 2f);
							listObjectData[n].gravityRandomParam_[3] = 0f;
							listObjectData[n].gravityRandomParam_[0] = UnityEngine.Random.Range(listObjectData[n].gravityL, listObjectData[n].gravityH);
						}
						listObjectData[n].gravityRandomParam_[3] += deltaTime;
						// The blend factor is 1 + log10(elapsed/duration). With a duration of 1 s
						// it is 0 at 0.1 s, about 0.7 at 0.5 s and 1 at 1 s. Before a tenth of the
						// duration it is negative, so gravity moves away from the target before
						// easing in.
						listObjectData[n].gravityCurrent_ = listObjectData[n].gravityRandomParam_[1] + (listObjectData[n].gravityRandomParam_[0] - listObjectData[n].gravityRandomParam_[1]) * (1f + Mathf.Log(listObjectData[n].gravityRandomParam_[3] / listObjectData[n].gravityRandomParam_[2], 10f));
					}
					Vector3 gravityDelta = listObjectData[n].gravityDirection_ * listObjectData[n].gravityCurrent_ * (deltaTime * 10f);
					// The buffer is sized to the live count, and GetParticles returns how many it
					// actually filled; only that many are written back.
					ParticleSystem.Particle[] array = new ParticleSystem.Particle[listObjectData[n].particleSystem.particleCount];
					int particles = listObjectData[n].particleSystem.GetParticles(array);
					Transform transform = listObjectData[n].parentObject.transform;
					if (listObjectData[n].isRandomPos)
					{
						CalcRandomPosNow(n);
					}
					for (int i = 0; i < particles; i++)
					{
						// A size of zero is taken to mean a particle not yet set up here. A
						// particle that shrinks to zero later is killed at the end of the loop, so
						// it never gets set up twice.
						if (array[i].size == 0f)
						{
							if (listObjectData[n].isScaleRandom)
								array[i].size = UnityEngine.Random.Range(listObjectData[n].scaleL, listObjectData[n].scaleH);
							else
								array[i].size = listObjectData[n].scaleL;
							// randomValue keeps the base size, which the scale-by-life and
							// scale-by-speed steps below start from.
							array[i].randomValue = array[i].size;
							if (listObjectData[n].particleRotation != 0)
							{
								// The integer Random.Range excludes its upper bound. So the
								// one-way mode gives steps from 1 to particleRotation-1, and the
								// two-way mode gives -r to r-1, with 0 replaced by -1 or 1 so that
								// every particle spins.
								if (listObjectData[n].particleRotationMode)
									array[i].rotation = UnityEngine.Random.Range(1, listObjectData[n].particleRotation);
								else
								{
									int range = UnityEngine.Random.Range(-listObjectData[n].particleRotation, listObjectData[n].particleRotation);
									if (range == 0)
										array[i].rotation = UnityEngine.Random.Range(0, 2) == 0 ? -1 : 1;
									else
										array[i].rotation = range;
								}
							}
							// startLifetime stores 1000 plus the spin step, and the rotation step
							// further down reads it back by subtracting 1000.
							array[i].startLifetime = 1000f + array[i].rotation;
							// The up axis is turned by a random angle about forward, which gives
							// an outward direction in the emitter's plane. Sphere mode turns it
							// again about up, so it can point anywhere.
							Vector3 spreadDirection = Quaternion.AngleAxis(UnityEngine.Random.Range(0f, 360f), transform.forward) * transform.up;
							if (listObjectData[n].spreadShapeSphere)
							{
								Vector3 sphereDirection = Quaternion.AngleAxis(UnityEngine.Random.Range(0f, 360f), transform.up) * spreadDirection;
								array[i].position = transform.position + sphereDirection * UnityEngine.Random.Range(listObjectData[n].spreadInner, listObjectData[n].spread);
							}
							else
							{
								array[i].position = transform.position + spreadDirection * UnityEngine.Random.Range(listObjectData[n].spreadInner, listObjectData[n].spread);
							}
							if (listObjectData[n].isRandomPos)
							{
								array[i].position += listObjectData[n].randomPosNow_;
							}

							// The direction is turned by 90 minus a random 0 to angle degrees,
							// about the axis at right angles to both it and forward. A 90° turn
							// lays it along the forward line, and smaller turns tilt it back
							// toward the outward spread direction.
							Vector3 emitDirection = Quaternion.AngleAxis(90f - UnityEngine.Random.Range(0f, listObjectData[n].angle), Vector3.Cross(spreadDirection, transform.forward)) * spreadDirection;

							if (listObjectData[n].isSpeedRandom)
								array[i].velocity = emitDirection.normalized * UnityEngine.Random.Range(listObjectData[n].speedL, listObjectData[n].speedH);
							else
								array[i].velocity = emitDirection.normalized * listObjectData[n].speedL;

							// Each channel is drawn separately between color and color2. The
							// integer range excludes the color2 value unless both ends are equal.
							if (listObjectData[n].colorMode == ColorMode.random1 || listObjectData[n].colorMode == ColorMode.random2)
							{
								byte r = (byte) UnityEngine.Random.Range((int)listObjectData[n].color.r, (int)listObjectData[n].color2.r);
								byte g = (byte) UnityEngine.Random.Range((int)listObjectData[n].color.g, (int)listObjectData[n].color2.g);
								byte b = (byte) UnityEngine.Random.Range((int)listObjectData[n].color.b, (int)listObjectData[n].color2.b);
								byte alpha = (byte) UnityEngine.Random.Range((int)listObjectData[n].color.a, (int)listObjectData[n].color2.a);
								array[i].color = new Color32(r, g, b, alpha);
							}
							else if (listObjectData[n].colorMode == ColorMode.random3)
							{
								// On a coin flip, the particle gets either one full channel on
								// black, or one empty channel on white, and it is always opaque.
								if (UnityEngine.Random.Range(0, 2) == 0)
								{
									byte[] rgb = new byte[3] { 0, 0, 0 };
									rgb[UnityEngine.Random.Range(0, 3)] = 255;
									array[i].color = new Color32(rgb[0], rgb[1], rgb[2], 255);
								}
								else
								{
									byte[] rgb = new byte[3] { 255, 255, 255 };
									rgb[UnityEngine.Random.Range(0, 3)] = 0;
									array[i].color = new Color32(rgb[0], rgb[1], rgb[2], 255);
								}
							}

							// For stretched rendering, the start point is moved ahead along the
							// velocity by psRenderVal.
							if (GetIsParticleRenderMode_Stretch(n))
								array[i].position += array[i].velocity * listObjectData[n].psRenderVal;
						}
						// Gravity is added to every particle each frame, new or old.
						array[i].velocity += gravityDelta;
						// Particle lifetime counts down, so lifeRatio falls toward 0 as the
						// particle ages, and it equals 1 while the remaining lifetime equals life.
						float lifeRatio = array[i].lifetime / listObjectData[n].life;
						if (listObjectData[n].speedOverLife != 0)
						{
							// The guard keeps both ratios below 1, so logNow is never 0. Because
							// the next ratio is nearer to 1, logNext/logNow lies between 0 and 1.
							if (array[i].lifetime + deltaTime < listObjectData[n].life)
							{
								float logNow = Mathf.Log(lifeRatio, 10f);
								float logNext = Mathf.Log((array[i].lifetime + deltaTime) / listObjectData[n].life, 10f);
								// Values from 1 to 100 map to divisors from 100 down to 1 and
								// speed the particle up, and values from -1 to -100 map to -100
								// down to -1 and slow it down. For example, 100 adds almost the
								// whole fraction of the velocity each frame, while -51 takes off a
								// fiftieth of it.
								int speedDivisor = (listObjectData[n].speedOverLife > 0) ? (101 - listObjectData[n].speedOverLife) : (-101 - listObjectData[n].speedOverLife);
								array[i].velocity += array[i].velocity * (logNext / logNow / speedDivisor);
							}
						}
						if (listObjectData[n].scaleByLifeOrSpeed != 0 && array[i].size > 0)
						{
							float scaleRate = Mathf.Abs(listObjectData[n].scaleByLifeOrSpeed / 100f);
							if (listObjectData[n].isScaleByLife)
							{
								// Over its life the size moves from its base toward 0.5 when the
								// value is positive, or toward 0 when it is negative, weighted by
								// |value|/100. For example, with a base of 0.2, a value of 50 and
								// a lifeRatio of 0.5: the delta is 0.3×0.5=0.15, so the size is
								// 0.2+0.15×0.5=0.275.
								float sizeDelta = (((listObjectData[n].scaleByLifeOrSpeed > 0) ? 0.5f : 0f) - array[i].randomValue) * (1f - lifeRatio);
								float newSize = array[i].randomValue + sizeDelta * scaleRate;
								array[i].size = newSize;
							} else
							{
								// By speed, a speed above 1 grows the size, with per reaching 1 at
								// speed 10 and no cap, and a speed below 1 shrinks it. The sign of
								// the value is applied directly. For example, with a base of 0.2
								// and a value of 100, a speed of 10 gives 0.5 and a speed of 0.5
								// gives 0.1.
								float magnitude = array[i].velocity.magnitude;
								if (magnitude != 0f)
								{
									if (magnitude > 1f)
									{
										float per = (magnitude - 1f) / 9f;
										array[i].size = array[i].randomValue + ((listObjectData[n].scaleByLifeOrSpeed > 0) ? 0.5f - array[i].randomValue : array[i].randomValue) * (listObjectData[n].scaleByLifeOrSpeed / 100f) * per;
									}
									else if (magnitude < 1f)
									{
										float per = 1f - magnitude;
										array[i].size = array[i].randomValue - ((listObjectData[n].scaleByLifeOrSpeed > 0) ? array[i].randomValue : 0.5f - array[i].randomValue) * (listObjectData[n].scaleByLifeOrSpeed / 100f) * per;
									}
								}
							}
							// Tiny sizes are snapped to 0. This stops further scaling and kills
							// the particle below.
							if (array[i].size < 0.001f)
							{
								array[i].size = 0f;
							}
						}
						// The stored spin step is added each frame, except on a frame where
						// lifeRatio is exactly 1.
						if (listObjectData[n].particleRotation != 0 && lifeRatio != 1f)
						{
							array[i].rotation += array[i].startLifetime - 1000f;
						}

						// Normal mode sets the colour again each frame, and time mode reads the
						// gradient by the fraction of life already used. random1 keeps its birth
						// colour, and the other modes keep their birth RGB but take alpha from the
						// gradient.
						if (listObjectData[n].colorMode == ColorMode.normal)
						{
							array[i].color = listObjectData[n].color;
						}
						else
						{
							if (listObjectData[n].colorMode == ColorMode.time)
							{
								array[i].color = listObjectData[n].gradient_.Evaluate(1f - lifeRatio);
							}
							else if (listObjectData[n].colorMode != ColorMode.random1)
							{
								array[i].color = new Color32(array[i].color.r, array[i].color.g, array[i].color.b, (byte)(listObjectData[n].gradient_.Evaluate(1f - lifeRatio).a * 255));
							}
						}

						// A lifetime of zero makes the system drop this particle.
						if (array[i].size <= 0f)
						{
							array[i].lifetime = 0f;
						}
					}
					listObjectData[n].particleSystem.SetParticles(array, particles);
				}
			}

			/// <summary>
			/// Returns the index of the entry whose visualizeObject was clicked, or -1 when nothing
			/// was clicked or nothing matches.
			/// </summary>
			public int GetClickObject()
			{
				GameObject go = PngPlacement.GetClickObject();
				return IndexOf(go);
			}

			public int IndexOf(GameObject go)
			{
				if (go != null)
				{
					for (int i = 0; i < listObjectData.Count; ++i)
					{
						if (listObjectData[i].visualizeObject == go)
							return i;
					}
				}
				return -1;
			}

			public bool CanSaveSet()
			{
				return listObjectData.Count == 0 ? false : true;
			}

			/// <summary>
			/// A rename keeps the current guid. Otherwise sGuid is cleared, so SaveSet makes a new
			/// set instead of overwriting the loaded one.
			/// </summary>
			public void SaveSetNew(string _sName, bool bRename = false)
			{
				if (bRename) { ChangeName(_sName); return; }
				sGuid = string.Empty;
				sName = _sName;
				SaveSet();
			}

			/// <summary>
			/// An empty list returns false and leaves the store unchanged. A missing name falls
			/// back to the entry count; for example, three entries give "3". A missing guid is made
			/// as 32 hex digits with no hyphens.
			/// </summary>
			public bool SaveSet()
			{
				if (listObjectData.Count == 0) return false;

				if (sName == string.Empty)
				{
					sName = listObjectData.Count.ToString();
				}
				if (sGuid == string.Empty)
				{
					sGuid = Guid.NewGuid().ToString("N");
				}

				List<Dictionary<string, string>> list = new List<Dictionary<string, string>>();
				for (int i = 0; i < listObjectData.Count; ++i)
				{
					list.Add(new Dictionary<string, string>());
					list[i].Add("enable", listObjectData[i].enable.ToString());
					list[i].Add("name", listObjectData[i].pngName);
					// Unattached entries store their world position, while attached ones store the
					// position local to their parent. LoadSet passes "pos" on to Create unchanged.
					if (listObjectData[i].attach == AttachPoint.none)
					{
						list[i].Add("pos", listObjectData[i].parentObject.transform.position.x.ToString() + "," + listObjectData[i].parentObject.transform.position.y.ToString() + "," + listObjectData[i].parentObject.transform.position.z.ToString());
					}
					else
					{
						list[i].Add("pos", listObjectData[i].parentObject.transform.localPosition.x.ToString() + "," + listObjectData[i].parentObject.transform.localPosition.y.ToString() + "," + listObjectData[i].parentObject.transform.localPosition.z.ToString());
					}
					// Vectors and colours are written as comma-joined components, which the Helper
					// converters read back.
					list[i].Add("rotation", listObjectData[i].rotation.x.ToString() + "," + listObjectData[i].rotation.y.ToString() + "," + listObjectData[i].rotation.z.ToString());
					list[i].Add("stoprotationv", listObjectData[i].stopRotationVector.x.ToString() + "," + listObjectData[i].stopRotationVector.y.ToString() + "," + listObjectData[i].stopRotationVector.z.ToString());
					list[i].Add("scalel", listObjectData[i].scaleL.ToString());
					list[i].Add("scaleh", listObjectData[i].scaleH.ToString());
					list[i].Add("scalerandom", listObjectData[i].isScaleRandom.ToString());
					list[i].Add("spread", listObjectData[i].spread.ToString());
					list[i].Add("spreadinner", listObjectData[i].spreadInner.ToString());
					list[i].Add("spreadshape", listObjectData[i].spreadShapeSphere.ToString());
					list[i].Add("angle", listObjectData[i].angle.ToString());
					list[i].Add("particlerotation", listObjectData[i].particleRotation.ToString());
					list[i].Add("particlerotationmode", listObjectData[i].particleRotationMode.ToString());
					list[i].Add("speedl", listObjectData[i].speedL.ToString());
					list[i].Add("speedh", listObjectData[i].speedH.ToString());
					list[i].Add("speedrandom", listObjectData[i].isSpeedRandom.ToString());
					list[i].Add("gravityl", listObjectData[i].gravityL.ToString());
					list[i].Add("gravityh", listObjectData[i].gravityH.ToString());
					list[i].Add("gravityrandom", listObjectData[i].isGravityRandom.ToString());
					list[i].Add("gravityrotation", listObjectData[i].gravityRotation.x.ToString() + "," + listObjectData[i].gravityRotation.y.ToString() + "," + listObjectData[i].gravityRotation.z.ToString());
					list[i].Add("life", listObjectData[i].life.ToString());
					list[i].Add("emissionrate", listObjectData[i].emissionRate.ToString());
					list[i].Add("emitmode", listObjectData[i].emitMode.ToString());
					list[i].Add("emittimer1", listObjectData[i].emitTimer1.ToString());
					list[i].Add("emittimer2", listObjectData[i].emitTimer2.ToString());
					list[i].Add("rendermode", listObjectData[i].psRenderMode.ToString());
					list[i].Add("renderbool", listObjectData[i].psRenderBool.ToString());
					list[i].Add("renderval", listObjectData[i].psRenderVal.ToString());
					list[i].Add("speedoverlife", listObjectData[i].speedOverLife.ToString());
					list[i].Add("scaleby", listObjectData[i].scaleByLifeOrSpeed.ToString());
					list[i].Add("isscaleby", listObjectData[i].isScaleByLife.ToString());
					list[i].Add("rq", listObjectData[i].renderQueue.ToString());
					// Enums are stored as integers, and LoadSet accepts only defined values.
					list[i].Add("attach", ((int)listObjectData[i].attach).ToString());
					list[i].Add("maid", listObjectData[i].maid.ToString());
					list[i].Add("color", listObjectData[i].color.r.ToString() + "," + listObjectData[i].color.g.ToString() + "," + listObjectData[i].color.b.ToString() + "," + listObjectData[i].color.a.ToString());
					list[i].Add("color2", listObjectData[i].color2.r.ToString() + "," + listObjectData[i].color2.g.ToString() + "," + listObjectData[i].color2.b.ToString() + "," + listObjectData[i].color2.a.ToString());
					list[i].Add("colormid", listObjectData[i].colorMid.r.ToString() + "," + listObjectData[i].colorMid.g.ToString() + "," + listObjectData[i].colorMid.b.ToString() + "," + listObjectData[i].colorMid.a.ToString());
					list[i].Add("colormidpos", listObjectData[i].colorMidPos.ToString());
					list[i].Add("colormode", ((int)listObjectData[i].colorMode).ToString());
					list[i].Add("israndomepos", listObjectData[i].isRandomPos.ToString());
					list[i].Add("randompos", listObjectData[i].randomPos.x.ToString() + "," + listObjectData[i].randomPos.y.ToString() + "," + listObjectData[i].randomPos.z.ToString());
					list[i].Add("randomposvel", listObjectData[i].randomPosVelocity.ToString());
				}
				// The set is written under sGuid. Saving and then calling LoadAllSets keeps the
				// name lists in step with the file.
				xml.SetItemSet("root//effectsets", sGuid, sName, list);

				xml.Save();
				LoadAllSets();

				return true;
			}

			/// <summary>
			/// The name is changed under the current sGuid, so it only affects a set that was
			/// already saved or loaded.
			/// </summary>
			public void ChangeName(string _sName)
			{
				xml.SetVal("root//effectsets", sGuid, "name", _sName);
				xml.Save();
				LoadAllSets();
				sName = _sName;
			}

			/// <summary>
			/// listGuid and listName are rebuilt as parallel lists in store order, so one index
			/// selects both a guid and its name.
			/// </summary>
			public void LoadAllSets()
			{
				List<KeyValuePair<string, string>> list = xml.GetAllItemSets("root//effectsets");
				listGuid.Clear();
				listName.Clear();
				for (int i = 0; i < list.Count; ++i)
				{
					listGuid.Add(list[i].Key);
					listName.Add(list[i].Value);
				}
			}

			/// <summary>
			/// The scene is cleared first, and drag and click are turned off. Each key is optional,
			/// so a missing or unparseable value leaves that LoadData field at its default.
			/// </summary>
			public void LoadSet(string _sGuid)
			{
				DeleteAll();
				enableDrag = false;
				enableClick = false;
				string setname;
				List<Dictionary<string, string>> list = xml.GetItemSet("root//effectsets", _sGuid, out setname);
				sName = setname;
				for (int i = 0; i < list.Count; ++i)
				{
					LoadData dat = new LoadData();

					string val;
					bool bVal;
					int nVal;
					float fVal;
					if (list[i].TryGetValue("enable", out val))
					{
						if (bool.TryParse(val, out bVal)) dat.enable = bVal;
					}
					if (list[i].TryGetValue("name", out val)) dat.name = val;
					else dat.name = listObjectData.Count.ToString();
					if (list[i].TryGetValue("pos", out val))
					{
						dat.pos = Helper.ConvertStringToVector3(val);
					}
					if (list[i].TryGetValue("rotation", out val))
					{
						dat.rotation = Helper.ConvertStringToVector3(val);
					}
					if (list[i].TryGetValue("stoprotationv", out val))
					{
						dat.stoprotationv = Helper.ConvertStringToVector3(val);
					}
					if (list[i].TryGetValue("scalel", out val))
					{
						if (float.TryParse(val, out fVal)) dat.scalel = fVal;
					}
					if (list[i].TryGetValue("scaleh", out val))
					{
						if (float.TryParse(val, out fVal)) dat.scaleh = fVal;
					}
					if (list[i].TryGetValue("scalerandom", out val))
					{
						if (bool.TryParse(val, out bVal)) dat.scalerandom = bVal;
					}
					if (list[i].TryGetValue("spread", out val))
					{
						if (float.TryParse(val, out fVal)) dat.spread = fVal;
					}
					if (list[i].TryGetValue("spreadinner", out val))
					{
						if (float.TryParse(val, out fVal)) dat.spreadinner = fVal;
					}
					if (list[i].TryGetValue("spreadshape", out val))
					{
						if (bool.TryParse(val, out bVal)) dat.spreadshape = bVal;
					}
					if (list[i].TryGetValue("angle", out val))
					{
						if (float.TryParse(val, out fVal)) dat.angle = fVal;
					}
					if (list[i].TryGetValue("particlerotation", out val))
					{
						if (int.TryParse(val, out nVal)) dat.particlerotation = nVal;
					}
					if (list[i].TryGetValue("particlerotationmode", out val))
					{
						if (bool.TryParse(val, out bVal)) dat.particlerotationmode = bVal;
					}
					if (list[i].TryGetValue("speedl", out val))
					{
						if (float.TryParse(val, out fVal)) dat.speedl = fVal;
					}
					if (list[i].TryGetValue("speedh", out val))
					{
						if (float.TryParse(val, out fVal)) dat.speedh = fVal;
					}
					if (list[i].TryGetValue("speedrandom", out val))
					{
						if (bool.TryParse(val, out bVal)) dat.speedrandom = bVal;
					}
					if (list[i].TryGetValue("gravityl", out val))
					{
						if (float.TryParse(val, out fVal)) dat.gravityl = fVal;
					}
					if (list[i].TryGetValue("gravityh", out val))
					{
						if (float.TryParse(val, out fVal)) dat.gravityh = fVal;
					}
					if (list[i].TryGetValue("gravityrandom", out val))
					{
						if (bool.TryParse(val, out bVal)) dat.gravityrandom = bVal;
					}
					if (list[i].TryGetValue("gravityrotation", out val))
					{
						dat.gravityrotation = Helper.ConvertStringToVector3(val);
					}
					if (list[i].TryGetValue("life", out val))
					{
						if (float.TryParse(val, out fVal)) dat.life = fVal;
					}
					if (list[i].TryGetValue("emissionrate", out val))
					{
						if (float.TryParse(val, out fVal)) dat.emissionrate = fVal;
					}
					if (list[i].TryGetValue("emitmode", out val))
					{
						if (int.TryParse(val, out nVal)) dat.emitmode = nVal;
					}
					if (list[i].TryGetValue("emittimer1", out val))
					{
						if (float.TryParse(val, out fVal)) dat.emittimer1 = fVal;
					}
					if (list[i].TryGetValue("emittimer2", out val))
					{
						if (float.TryParse(val, out fVal)) dat.emittimer2 = fVal;
					}
					if (list[i].TryGetValue("rendermode", out val))
					{
						if (int.TryParse(val, out nVal)) dat.rendermode = nVal;
					}
					if (list[i].TryGetValue("renderbool", out val))
					{
						if (bool.TryParse(val, out bVal)) dat.renderbool = bVal;
					}
					if (list[i].TryGetValue("renderval", out val))
					{
						if (float.TryParse(val, out fVal)) dat.renderval = fVal;
					}
					if (list[i].TryGetValue("speedoverlife", out val))
					{
						if (int.TryParse(val, out nVal)) dat.speedoverlife = nVal;
					}
					if (list[i].TryGetValue("scaleby", out val))
					{
						if (int.TryParse(val, out nVal)) dat.scaleby = nVal;
					}
					if (list[i].TryGetValue("isscaleby", out val))
					{
						if (bool.TryParse(val, out bVal)) dat.isscaleby = bVal;
					}
					if (list[i].TryGetValue("rq", out val))
					{
						if (int.TryParse(val, out nVal)) dat.rq = nVal;
					}
					if (list[i].TryGetValue("attach", out val))
					{
						if (int.TryParse(val, out nVal))
						{
							if (Enum.IsDefined(typeof(AttachPoint), nVal)) dat.attach = (AttachPoint)nVal;
						}
					}
					if (list[i].TryGetValue("maid", out val))
					{
						if (int.TryParse(val, out nVal)) dat.maid = nVal;
					}
					if (list[i].TryGetValue("color", out val))
					{
						dat.color = Helper.ConvertStringToColor32(val);
					}
					if (list[i].TryGetValue("color2", out val))
					{
						dat.color2 = Helper.ConvertStringToColor32(val);
					}
					if (list[i].TryGetValue("colormid", out val))
					{
						dat.colormid = Helper.ConvertStringToColor32(val);
					}
					if (list[i].TryGetValue("colormidpos", out val))
					{
						if (float.TryParse(val, out fVal)) dat.colormidpos = fVal;
					}
					if (list[i].TryGetValue("colormode", out val))
					{
						// An undefined colour mode falls back to 0, whereas an undefined attach
						// point above leaves the field at its default.
						if (int.TryParse(val, out nVal)) dat.colormode = (ColorMode)(Enum.IsDefined(typeof(ColorMode), nVal) ? nVal : 0);
					}
					if (list[i].TryGetValue("israndomepos", out val))
					{
						if (bool.TryParse(val, out bVal)) dat.israndomepos = bVal;
					}
					if (list[i].TryGetValue("randompos", out val))
					{
						dat.randompos = Helper.ConvertStringToVector3(val);
					}
					if (list[i].TryGetValue("randomposvel", out val))
					{
						if (float.TryParse(val, out fVal)) dat.randomposvel = fVal;
					}

					Create(dat);
				}
				// The first entry becomes current, or -1 when nothing was created, before
				// ChangeCurrentObject runs.
				if (listObjectData.Count == 0)
					iCurrentObject = -1;
				else
					iCurrentObject = 0;
				ChangeCurrentObject();
			}

			public void OnLoadSet(int iNum)
			{
				// Indexes outside listGuid are ignored. Setting sGuid before loading means the
				// next SaveSet overwrites this set.
				if (iNum < 0 || iNum >= listGuid.Count) return;

				sGuid = listGuid[iNum];
				LoadSet(sGuid);
			}

			/// <summary>
			/// Nothing is deleted without a current guid. Afterwards the guid and name are cleared,
			/// so the next save creates a new set.
			/// </summary>
			public void DeleteSet()
			{
				if (sGuid == string.Empty) return;
				xml.DeleteItemSet("root//effectsets", sGuid);
				xml.Save();
				LoadAllSets();
				sGuid = string.Empty;
				sName = string.Empty;
			}

			/// <summary>
			/// Returns the entry's world position, or the zero vector when the list is empty or the
			/// index is past its end.
			/// </summary>
			public Vector3 GetPosition(int iTarget)
			{
				if (listObjectData.Count == 0 || iTarget >= listObjectData.Count) return Vector3.zero;
				return listObjectData[iTarget].parentObject.transform.position;
			}

			/// <summary>
			/// Records the offset of each other selected entry from the current one, in selection
			/// order. This needs the current entry to be in a selection of at least two; otherwise
			/// the offsets stay empty and ChaseMultipleObject does nothing.
			/// </summary>
			public void ChaseMultipleObjectSet(List<int> listSelected)
			{
				if (listObjectData.Count == 0) return;

				listChaseMultipleObjectDistance.Clear();

				if (listSelected == null || !listSelected.Contains(iCurrentObject) || listSelected.Count < 2) return;

				Vector3 moveto = listObjectData[iCurrentObject].parentObject.transform.position;
				for (int i = 0; i < listSelected.Count; ++i)
				{
					if (listSelected[i] == iCurrentObject) continue;
					listChaseMultipleObjectDistance.Add(listObjectData[listSelected[i]].parentObject.transform.position - moveto);
				}
			}

			/// <summary>
			/// Must be given the same selection, in the same order, as ChaseMultipleObjectSet,
			/// because c walks the offsets by position. For example, with selection [2,0,5] and
			/// current entry 0, entry 2 gets the first offset and entry 5 the second.
			/// </summary>
			public void ChaseMultipleObject(List<int> listSelected)
			{
				if (listObjectData.Count == 0 || listChaseMultipleObjectDistance.Count < 1) return;

				Vector3 moveto = listObjectData[iCurrentObject].parentObject.transform.position;
				int c = 0;
				for (int i = 0; i < listSelected.Count; ++i)
				{
					if (listSelected[i] == iCurrentObject) continue;
					listObjectData[listSelected[i]].parentObject.transform.position = moveto + listChaseMultipleObjectDistance[c++];
				}
			}
		}
	}
}
