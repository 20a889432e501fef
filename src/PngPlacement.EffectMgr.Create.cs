/*
 * Builds particle effects and edits the settings of whichever one is current. The public Create()
 * takes the image chosen for effects and a spot above the current maid's head, and Duplicate
 * copies the current effect. Both fill a LoadData record and pass it to the private Create, which
 * makes the Unity objects, adds a ParticleObjectData to listObjectData and points iCurrentObject
 * at it. Most other public methods read or write listObjectData[iCurrentObject] and do nothing, or
 * return a default, when the list is empty. Colour changes rebuild that effect's gradient and its
 * preview texture at once. The arrow visibility flags are shared with later calls to Create.
 */
using System;
using UnityEngine;
using UnityInjector;

namespace CM3D2.PngPlacement.Plugin
{
    public partial class PngPlacement : PluginBase
    {
        private partial class EffectMgr
        {
            /// <summary>
            /// Places an effect of the image chosen in the PS panel 0.3 above the current maid's head,
            /// with the defaults of a new LoadData, and makes it current.
            /// </summary>
            public void Create()
            {
                Maid maid = mm.GetMaid();
                if (!MaidMgr.IsValid(maid))
                {
                    // The head position below needs a valid maid; RequestUpdate sets the flag that
                    // makes MaidMgr.UpdateMaidList rebuild its lists even when the game's maids
                    // look unchanged.
                    mm.RequestUpdate();
                    return;
                }
                LoadData data = new LoadData();
                data.name = im.GetTextureFilename(ImageMgr.SelectMode.effect);
                data.pos = maid.body0.trsHead.position + new Vector3(0f, 0.3f, 0f);
                // -1 ties the effect to no maid; MaidMgr.ChangeCurrent ignores -1, so making this
                // effect current leaves the current maid as it is.
                data.maid = -1;
                // 0.5 puts the middle colour key halfway through a particle's life.
                data.colormidpos = 0.5f;
                // ChangeCurrentObject runs only when an effect was built; on failure the list and
                // current index are untouched.
                if (Create(data)) ChangeCurrentObject();
            }

            /// <summary>
            /// Builds one effect from a record and makes it the current index: the emitter, the
            /// handle the user clicks and drags, the direction and gravity arrows, and every setting.
            /// False, and nothing made, when no maid is valid or the image is gone.
            /// </summary>
            private bool Create(LoadData dat)
            {
                // Checked again because Duplicate calls this directly; both false returns come
                // before any GameObject exists, so nothing needs cleaning up.
                Maid maid = mm.GetMaid();
                if (!MaidMgr.IsValid(maid))
                {
                    mm.RequestUpdate();
                    return false;
                }
                Texture2D tex = im.GetTexture(dat.name);
                if (tex == null) return false;
                // ShaderMgr.GetShaderByName returns null for a name not in names; here the first
                // listed shader is used for the particles and the handle.
                Shader shader = ShaderMgr.GetShaderByName(ShaderMgr.names[0]);

                GameObject goParent = new GameObject(dat.name);
                goParent.transform.position = dat.pos;
                ParticleSystem ps = goParent.AddComponent<ParticleSystem>();
                // LateUpdate sets up each particle it finds at size 0, so particles are born at 0.
                ps.startSize = 0f;
                ps.startLifetime = dat.life;
                ps.emissionRate = dat.emissionrate;
                // Any emit mode other than 0 starts with the system stopped, so only mode 0 is
                // left emitting at emissionRate from creation.
                if (dat.emitmode != 0) ps.Stop();
                ParticleSystemRenderer psr = goParent.GetComponent<ParticleSystemRenderer>();
                // renderer.material hands back this renderer's own material instance, so the
                // texture and render queue below change only this effect.
                psr.material = new Material(shader);
                psr.material.mainTexture = tex;
                psr.material.renderQueue = dat.rq;
                psr.renderMode = (ParticleSystemRenderMode)dat.rendermode;
                // Every effect has its own quad, which the Mesh render mode resizes.
                psr.mesh = UnityEngine.Object.Instantiate(meshQuad);
                // velocityScale only affects stretched billboards; in Mesh mode renderval goes to
                // TransformMeshQuad further down instead.
                if (psr.renderMode != ParticleSystemRenderMode.Mesh) psr.velocityScale = dat.renderval;

                // The handle: Unity's sphere primitive is 1 across, so the 0.05 scale makes it
                // 0.05 across, and parenting without keeping world pose centres it on the emitter.
                GameObject goVisualize = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                goVisualize.name = PLUGIN_NAME + "_Effect";
                goVisualize.layer = 31;
                goVisualize.transform.SetParent(goParent.transform, false);
                goVisualize.transform.localScale = new Vector3(0.05f, 0.05f, 0.05f);
                goVisualize.GetComponent<Renderer>().material = new Material(shader);
                goVisualize.GetComponent<Renderer>().material.mainTexture = tex;

                // The direction arrow points along the emitter's forward axis, where particles leave
                // at angle 0.
                GameObject goDirection = CreateArrow(texArrowYellow);
                goDirection.transform.SetParent(goParent.transform, false);
                goDirection.transform.localEulerAngles = new Vector3(90f, 0f, 0f);
                // Follows the flag SetShowArrowDirection stores, so a new effect matches the
                // arrows already on screen.
                goDirection.SetActive(isShowArrowDirection);
                // The gravity arrow is not a child of goParent; it stays under goArrow at dat.pos
                // in world space, so deactivating the effect in SetEnable leaves this arrow as it
                // is.
                GameObject goGravity = CreateArrow(texArrowGreen);
                goGravity.transform.position = dat.pos;
                // 180° about X turns the arrow's up axis from +Y to -Y, so with gravityrotation
                // (0,0,0) both the arrow and gravityDirection_ below point straight down; the
                // saved rotation is added on top.
                goGravity.transform.eulerAngles = new Vector3(180f, 0f, 0f) + dat.gravityrotation;
                goGravity.SetActive(isShowArrowGravity);

                // attach starts as none even when the record has a point; the record's point is
                // applied below through SetAttachPoint once the entry is in the list.
                // gravityDirection_ is read from the arrow after its rotation, and gravityCurrent_
                // starts at the low gravity value.
                var pod = new ParticleObjectData
                {
                    parentObject = goParent,
                    dragMgr = new DragMgr(goParent),
                    enable = dat.enable,
                    maid = dat.maid,
                    texThumb_ = tex,
                    pngName = dat.name,
                    visualizeObject = goVisualize,
                    particleSystem = ps,
                    renderer = psr,
                    color = dat.color,
                    color2 = dat.color2,
                    colorMid = dat.colormid,
                    colorMidPos = dat.colormidpos,
                    colorMode = dat.colormode,
                    spread = dat.spread,
                    spreadInner = dat.spreadinner,
                    spreadShapeSphere = dat.spreadshape,
                    angle = dat.angle,
                    particleRotationMode = dat.particlerotationmode,
                    particleRotation = dat.particlerotation,
                    rotation = dat.rotation,
                    stopRotationVector = dat.stoprotationv,
                    scaleL = dat.scalel,
                    scaleH = dat.scaleh,
                    isScaleRandom = dat.scalerandom,
                    speedL = dat.speedl,
                    speedH = dat.speedh,
                    isSpeedRandom = dat.speedrandom,
                    gravityL = dat.gravityl,
                    gravityH = dat.gravityh,
                    isGravityRandom = dat.gravityrandom,
                    gravityRotation = dat.gravityrotation,
                    life = dat.life,
                    emissionRate = dat.emissionrate,
                    emitTimer1 = dat.emittimer1,
                    emitTimer2 = dat.emittimer2,
                    emitMode = dat.emitmode,
                    renderQueue = dat.rq,
                    psRenderMode = dat.rendermode,
                    psRenderBool = dat.renderbool,
                    psRenderVal = dat.renderval,
                    speedOverLife = dat.speedoverlife,
                    scaleByLifeOrSpeed = dat.scaleby,
                    isScaleByLife = dat.isscaleby,
                    attach = AttachPoint.none,
                    isRandomPos = dat.israndomepos,
                    randomPos = dat.randompos,
                    randomPosVelocity = dat.randomposvel,
                    arrowDirectionObject_ = goDirection,
                    arrowGravityObject_ = goGravity,
                    gravityDirection_ = goGravity.transform.up,
                    gravityRandomParam_ = new float[4],
                    gravityCurrent_ = dat.gravityl,
                };
                // The entry has to be added and made current first: the calls below take
                // iCurrentObject, and CreateColorByLifeGradient works on
                // listObjectData[iCurrentObject], so running them earlier would change another
                // effect.
                listObjectData.Add(pod);
                iCurrentObject = listObjectData.Count - 1;
                SetEmitTimerNow1(iCurrentObject);
                SetEmitTimerNow2(iCurrentObject);
                CalcRandomPosDirection(iCurrentObject);
                if (psr.renderMode == ParticleSystemRenderMode.Mesh)
                {
                    // Mesh mode only, with the new effect current: first with size 1 and the
                    // inverse of renderbool, then with the saved renderval and renderbool.
                    TransformMeshQuad(1f, !dat.renderbool);
                    TransformMeshQuad(dat.renderval, dat.renderbool);
                }
                CreateColorByLifeGradient();
                // Activation comes after every setting; a disabled record is still built fully and
                // then deactivated, which hides the handle and direction arrow with it.
                goParent.SetActive(dat.enable);
                if (dat.attach != AttachPoint.none)
                {
                    // As for images: a saved position of an attached effect is local to its point.
                    goParent.transform.position = Vector3.zero;
                    // World pose is zeroed before SetAttachPoint and the local position applied
                    // after it, so dat.pos ends up relative to the point on maid dat.maid.
                    goParent.transform.eulerAngles = Vector3.zero;
                    SetAttachPoint(dat.attach, iCurrentObject, dat.maid);
                    goParent.transform.localPosition = dat.pos;
                    // Written again after SetAttachPoint, so the effect ends with the record's
                    // value whatever that call left in the field.
                    pod.stopRotationVector = dat.stoprotationv;
                }
                return true;
            }

            /// <summary>An arrow 0.1 long from its pivot along its up axis, kept under goArrow.</summary>
            private GameObject CreateArrow(Texture2D tex)
            {
                // One container, made on first use, holds every arrow of every effect.
                if (goArrow == null) goArrow = new GameObject(PLUGIN_NAME + "_Arrow");
                GameObject go = new GameObject(PLUGIN_NAME + "_Arrow");
                go.transform.SetParent(goArrow.transform, false);
                GameObject shaft = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
                shaft.transform.SetParent(go.transform, false);
                // Unity's cylinder primitive is 2 tall and 1 across: Y scale 0.05 makes it 0.1
                // tall, and lifting it by 0.05 puts its base on the pivot; X and Z make it 0.005
                // across.
                shaft.transform.localPosition = new Vector3(0f, 0.05f, 0f);
                shaft.transform.localScale = new Vector3(0.005f, 0.05f, 0.005f);
                // Each shaft gets its own material, so the yellow and green arrows keep separate
                // textures.
                shaft.GetComponent<Renderer>().material = new Material(ShaderMgr.GetShaderByName(ShaderMgr.names[0]));
                shaft.GetComponent<Renderer>().material.mainTexture = tex;
                return go;
            }

            /// <summary>The current effect takes the image now chosen in the PS panel.</summary>
            public void ChangeImage()
            {
                if (listObjectData.Count == 0) return;
                string sName = im.GetTextureFilename(ImageMgr.SelectMode.effect);
                Texture2D tex = im.GetTexture(sName);
                // A name with no loaded texture returns before anything changes, so the stored
                // name and texture stay in step.
                if (tex == null) return;
                ParticleObjectData d = listObjectData[iCurrentObject];
                d.pngName = sName;
                d.parentObject.name = sName;
                d.texThumb_ = tex;
                // The particles, the handle sphere and the thumbnail all show the image, so all
                // three are switched along with the names.
                d.renderer.material.mainTexture = tex;
                d.visualizeObject.GetComponent<Renderer>().material.mainTexture = tex;
            }

            /// <summary>A copy of the current effect with all its settings becomes current.</summary>
            public void Duplicate()
            {
                if (listObjectData.Count == 0) return;
                ParticleObjectData d = listObjectData[iCurrentObject];
                LoadData data = new LoadData();
                data.enable = d.enable;
                data.name = d.pngName;
                // An attached effect keeps a position local to its point, and Create applies pos
                // that way when attach is not none; an effect 0.02 above its point is copied as
                // (0, 0.02, 0).
                data.pos = d.attach == AttachPoint.none ? d.parentObject.transform.position : d.parentObject.transform.localPosition;
                data.rotation = d.rotation;
                data.stoprotationv = d.stopRotationVector;
                data.scalel = d.scaleL;
                data.scaleh = d.scaleH;
                data.scalerandom = d.isScaleRandom;
                data.spread = d.spread;
                data.spreadinner = d.spreadInner;
                data.spreadshape = d.spreadShapeSphere;
                data.angle = d.angle;
                data.particlerotation = d.particleRotation;
                data.particlerotationmode = d.particleRotationMode;
                data.speedl = d.speedL;
                data.speedh = d.speedH;
                data.speedrandom = d.isSpeedRandom;
                data.gravityl = d.gravityL;
                data.gravityh = d.gravityH;
                data.gravityrandom = d.isGravityRandom;
                data.gravityrotation = d.gravityRotation;
                data.life = d.life;
                data.emissionrate = d.emissionRate;
                data.emitmode = d.emitMode;
                data.emittimer1 = d.emitTimer1;
                data.emittimer2 = d.emitTimer2;
                data.rendermode = d.psRenderMode;
                data.renderbool = d.psRenderBool;
                data.renderval = d.psRenderVal;
                data.speedoverlife = d.speedOverLife;
                data.scaleby = d.scaleByLifeOrSpeed;
                data.isscaleby = d.isScaleByLife;
                data.rq = d.renderQueue;
                data.attach = d.attach;
                data.maid = d.maid;
                data.color = d.color;
                data.color2 = d.color2;
                data.colormid = d.colorMid;
                data.colormidpos = d.colorMidPos;
                data.colormode = d.colorMode;
                data.israndomepos = d.isRandomPos;
                data.randompos = d.randomPos;
                data.randomposvel = d.randomPosVelocity;
                // The copy gets the same image, place and maid, so it sits exactly over the
                // original until moved; the gradient, timers and random direction are rebuilt by
                // Create, not copied.
                if (Create(data)) ChangeCurrentObject();
            }

            public bool GetEnable()
            {
                // With no effects this gives false, the same as for a disabled effect.
                if (listObjectData.Count == 0) return false;
                return listObjectData[iCurrentObject].enable;
            }

            /// <summary>A disabled effect stops emitting and hides; the frame shows only while enabled and in click mode.</summary>
            public void SetEnable(bool b)
            {
                if (listObjectData.Count == 0) return;
                listObjectData[iCurrentObject].enable = b;
                // Deactivating the parent hides its children, the handle and the direction arrow;
                // the gravity arrow sits under goArrow and keeps its state.
                listObjectData[iCurrentObject].parentObject.SetActive(b);
                // The frame is rebuilt only when the effect is visible and click mode is on; every
                // other case removes it.
                if (b && enableClick) CreateCurrentObjectWaku();
                else DeleteCurrentObjectWaku();
            }

            /// <summary>Selected in the align window shows as the spectrum shader on the handle.</summary>
            public void SetShaderAlign(int iTarget, bool bSet)
            {
                if (iTarget < 0 || iTarget >= listObjectData.Count) return;
                Renderer r = listObjectData[iTarget].visualizeObject.GetComponent<Renderer>();
                // A new material each call: the spectrum shader with texAlign as _SubTex marks
                // selection, and the first listed shader restores the normal look; mainTexture is
                // carried over so the image stays.
                Material mat = new Material(bSet ? ShaderMgr.shaderSpectrum : ShaderMgr.GetShaderByName(ShaderMgr.names[0]));
                mat.mainTexture = r.material.mainTexture;
                if (bSet) mat.SetTexture("_SubTex", ImageMgr.texAlign);
                r.material = mat;
            }

            public GameObject GetGameObject(int iTarget)
            {
                // Null for any index outside the list, -1 included.
                if (iTarget < 0 || iTarget >= listObjectData.Count) return null;
                return listObjectData[iTarget].parentObject;
            }

            private void CreateCurrentObjectWaku()
            {
                if (listObjectData.Count == 0) return;
                // At most one frame is kept; the old one is destroyed before a new plane is made.
                if (goCurrentWaku != null) UnityEngine.Object.Destroy(goCurrentWaku);
                goCurrentWaku = GameObject.CreatePrimitive(PrimitiveType.Plane);
                goCurrentWaku.GetComponent<Renderer>().material = new Material(ShaderMgr.GetShaderByName("unlite"));
                // Queue 5010 is above Unity's Overlay queue of 4000, so the frame draws after
                // anything in a lower queue.
                goCurrentWaku.GetComponent<Renderer>().material.renderQueue = 5010;
                goCurrentWaku.GetComponent<Renderer>().material.mainTexture = ImageMgr.texWaku;
                // Assigning parent keeps the plane's world placement; bChangeCurrent is then
                // raised for the code that reads it.
                goCurrentWaku.transform.parent = listObjectData[iCurrentObject].parentObject.transform;
                bChangeCurrent = true;
            }

            private void DeleteCurrentObjectWaku()
            {
                if (goCurrentWaku != null) UnityEngine.Object.Destroy(goCurrentWaku);
            }

            public ColorMode GetColorMode()
            {
                if (listObjectData.Count == 0) return ColorMode.normal;
                return listObjectData[iCurrentObject].colorMode;
            }

            /// <summary>random1 has only two colours, so a selected third one goes back to the first.</summary>
            public void SetColorMode(int iMode)
            {
                // Enum.IsDefined rejects any int that names no ColorMode member, leaving the mode
                // unchanged.
                if (listObjectData.Count == 0 || !Enum.IsDefined(typeof(ColorMode), iMode)) return;
                listObjectData[iCurrentObject].colorMode = (ColorMode)iMode;
                if (iMode == (int)ColorMode.random1 && iColorSelect > 1) iColorSelect = 0;
            }

            /// <summary>0 is the start colour, 1 the end colour and 2 the middle one.</summary>
            public Color32 GetColor(int iColor)
            {
                if (listObjectData.Count == 0) return default(Color32);
                ParticleObjectData d = listObjectData[iCurrentObject];
                // Any index other than 1 or 2, such as -1 or 3, reads the start colour.
                return iColor == 1 ? d.color2 : iColor == 2 ? d.colorMid : d.color;
            }

            public void SetColor(Color32 c, int iColor)
            {
                if (listObjectData.Count == 0) return;
                ParticleObjectData d = listObjectData[iCurrentObject];
                // Same mapping as GetColor; the gradient and preview are rebuilt at once so the
                // new colour shows.
                if (iColor == 1) d.color2 = c;
                else if (iColor == 2) d.colorMid = c;
                else d.color = c;
                CreateColorByLifeGradient();
            }

            public float GetColorMidPos()
            {
                if (listObjectData.Count == 0) return 0f;
                return listObjectData[iCurrentObject].colorMidPos;
            }

            public void SetColorMidPos(float f)
            {
                if (listObjectData.Count == 0) return;
                listObjectData[iCurrentObject].colorMidPos = f;
                CreateColorByLifeGradient();
            }

            /// <summary>
            /// The current effect's colour over life: start at 0, middle at colorMidPos and end at 1,
            /// kept in gradient_ for LateUpdate and drawn into texColorGradient for the GUI.
            /// </summary>
            public void CreateColorByLifeGradient()
            {
                if (listObjectData.Count == 0) return;
                ParticleObjectData d = listObjectData[iCurrentObject];
                // Color32 converts to Color for the colour keys; alpha needs its own keys from the
                // bytes, e.g. a = 128 gives 128 / 255, about 0.50.
                d.gradientCK_ = new GradientColorKey[]
                {
                    new GradientColorKey(d.color, 0f), new GradientColorKey(d.colorMid, d.colorMidPos), new GradientColorKey(d.color2, 1f)
                };
                d.gradientAK_ = new GradientAlphaKey[]
                {
                    new GradientAlphaKey(d.color.a / 255f, 0f), new GradientAlphaKey(d.colorMid.a / 255f, d.colorMidPos), new GradientAlphaKey(d.color2.a / 255f, 1f)
                };
                // A fresh Gradient for the current effect only; other effects keep the one built
                // when they were last current.
                d.gradient_ = new Gradient();
                d.gradient_.SetKeys(d.gradientCK_, d.gradientAK_);
                // Samples evenly from 0 to 1: with width 256, pixel 0 reads 0, pixel 255 reads 1
                // and pixel 128 reads about 0.502.
                for (int i = 0; i < texColorGradient.width; i++)
                {
                    texColorGradient.SetPixel(i, 0, d.gradient_.Evaluate(i / (float)(texColorGradient.width - 1)));
                }
                // Apply uploads the pixels; until then the GUI shows the old row.
                texColorGradient.Apply();
            }

            public float GetSpread()
            {
                if (listObjectData.Count == 0) return 0f;
                return listObjectData[iCurrentObject].spread;
            }

            /// <summary>The inner spread never exceeds the spread, so it follows a smaller one down.</summary>
            public void SetSpread(float f)
            {
                if (listObjectData.Count == 0) return;
                listObjectData[iCurrentObject].spread = f;
                // e.g. spread 30 with inner 20, then SetSpread(10), leaves inner at 10.
                if (listObjectData[iCurrentObject].spreadInner > f) listObjectData[iCurrentObject].spreadInner = f;
            }

            public float GetSpreadInner()
            {
                if (listObjectData.Count == 0) return 0f;
                return listObjectData[iCurrentObject].spreadInner;
            }

            public void SetSpreadInner(float f)
            {
                if (listObjectData.Count == 0) return;
                // Capped at the current spread: with spread 10, SetSpreadInner(15) stores 10.
                listObjectData[iCurrentObject].spreadInner = Mathf.Min(f, listObjectData[iCurrentObject].spread);
            }

            public bool GetIsSpreadSphere()
            {
                if (listObjectData.Count == 0) return false;
                return listObjectData[iCurrentObject].spreadShapeSphere;
            }

            public void SetIsSpreadSphere(bool b)
            {
                if (listObjectData.Count == 0) return;
                listObjectData[iCurrentObject].spreadShapeSphere = b;
            }

            public void SetShowArrowDirection(bool b)
            {
                // Stored for effects made later, since Create reads it, and applied to every
                // existing effect, not just the current one.
                isShowArrowDirection = b;
                foreach (ParticleObjectData d in listObjectData) d.arrowDirectionObject_.SetActive(b);
            }

            public void SetShowArrowGravity(bool b)
            {
                // Same as for the direction arrows; these arrows live under goArrow, so this is
                // the only switch that hides them.
                isShowArrowGravity = b;
                foreach (ParticleObjectData d in listObjectData) d.arrowGravityObject_.SetActive(b);
            }
        }
    }
}
