/*
 * Defines the settings and runtime state of one particle effect, plus a flat record for effect
 * settings being loaded. ParticleObjectData extends BasicObject and holds two groups of values.
 * The first is the Unity objects the effect drives: the GameObject, ParticleSystem and renderer.
 * The second is the user-chosen emission, colour, scale, speed, gravity and attachment values,
 * followed by per-instance working values such as the arrow objects, gradient keys and current
 * timers. LoadData repeats most of those settings under lowercase, shortened names. Copying
 * between the two types happens outside this class.
 */
using System.Xml.Serialization;
using System.Drawing.Imaging;

using UnityEngine;
using UnityInjector;
using UnityInjector.Attributes;
using Object = UnityEngine.Object;


namespace CM3D2.PngPlacement.Plugin
{
    public partial class PngPlacement : PluginBase
    {
        partial class EffectMgr
        {
            //Effect
            class ParticleObjectData : BasicObject
            {
                //外部から使わない値
                private GameObject visualizeObject_;
                /// <summary>
                /// Private backing fields. The public properties below expose these for both
                /// reading and replacing, so any caller can swap the ParticleSystem or renderer at
                /// any time.
                /// </summary>
                private ParticleSystem particleSystem_;
                private ParticleSystemRenderer renderer_;

                //外部から使う値
                public GameObject visualizeObject { get { return visualizeObject_; } set { visualizeObject_ = value; } }
                public ParticleSystem particleSystem { get { return particleSystem_; } set { particleSystem_ = value; } }
                public ParticleSystemRenderer renderer { get { return renderer_; } set { renderer_ = value; } }
                public string pngName { get; set; }
                public Color32 color { get; set; }
                /// <summary>
                /// Newer values are plain auto-properties. After construction they hold their
                /// defaults: 0 for numbers, false for flags, and black with zero alpha for colours.
                /// </summary>
                public Color32 color2 { get; set; }         //ver0.3.0.0
                public Color32 colorMid { get; set; }       //ver0.6.0.0
                public float colorMidPos { get; set; }      //ver0.6.0.0
                public ColorMode colorMode { get; set; }    //ver0.3.0.0
                public float spread { get; set; }
                public float spreadInner { get; set; }      //ver0.2.0.7
                public bool spreadShapeSphere { get; set; } //ver0.2.0.7
                public float angle { get; set; }
                public bool particleRotationMode { get; set; }
                public int particleRotation { get; set; }
                public Vector3 rotation { get; set; }
                public Vector3 stopRotationVector { get;set; }
                /// <summary>
                /// Low and high values are stored alongside a separate random flag. Nothing here
                /// checks that the low value is at or below the high one. The speed and gravity
                /// pairs below follow the same pattern.
                /// </summary>
                public float scaleL { get; set; }
                public float scaleH { get; set; }
                public bool isScaleRandom { get; set; }
                public float speedL { get; set; }
                public float speedH { get; set; }
                public bool isSpeedRandom { get; set; }
                public float gravityL { get; set; }
                public float gravityH { get; set; }
                public bool isGravityRandom { get; set; }
                public Vector3 gravityRotation { get; set; }
                public float life { get; set; }
                public float emissionRate { get; set; }
                /// <summary>
                /// These configured timer values are separate properties from emitTimerNow1_ and
                /// emitTimerNow2_. This class does not link them, and both pairs start at 0.
                /// </summary>
                public float emitTimer1 { get; set; }
                public float emitTimer2 { get; set; }
                public int emitMode { get; set; }   // 0:永続, 1:自動削除
                public int renderQueue { get; set; } 
                public int psRenderMode { get; set; } // ver0.4.2.0 psRenderMode
                public bool psRenderBool { get; set; }
                public float psRenderVal { get; set; }
                /// <summary>
                /// This is an int, while isScaleByLife beside it is a bool. Both keep whatever
                /// values they are given, with no range check.
                /// </summary>
                public int speedOverLife { get; set; }  //ver0.2.0.7 dec
                public int scaleByLifeOrSpeed { get; set; }
                public bool isScaleByLife { get; set; }  //ver0.2.0.7 dec
                public AttachPoint attach { get; set; }

                //ver0.3.0.0
                public bool isRandomPos { get; set; }
                public Vector3 randomPos { get; set; }
                public float randomPosVelocity { get; set; }

                //矢印オブジェクト
                public GameObject arrowDirectionObject_ { get; set; }
                public GameObject arrowGravityObject_ { get; set; }
                public Vector3 gravityDirection_ { get; set; }
                public Gradient gradient_ { get; set; }

                public GradientColorKey[] gradientCK_ { get; set; }
                public GradientAlphaKey[] gradientAK_ { get; set; }

                //振動
                public float[] gravityRandomParam_ { get; set; }                    //ver0.0.1.0
                public float gravityCurrent_ { get; set; }

                /// <summary>
                /// Working counters kept per instance, apart from the saved settings above them.
                /// </summary>
                public float emitTimerNow1_ { get; set; }
                public float emitTimerNow2_ { get; set; }

                public Vector3 randomPosNow_ { get; set; }          //ver0.3.0.0
                public Vector3 randomPosDirection_ { get; set; }    //ver0.3.0.0

                /// <summary>
                /// Sets only two members. pngName becomes an empty string rather than null, so
                /// string operations on it work before a name is set. guid gets a fresh identifier.
                /// </summary>
                public ParticleObjectData()
                {
                    pngName = string.Empty;
                    // The "N" format gives 32 hex digits with no hyphens. Each new instance gets
                    // its own value.
                    guid = System.Guid.NewGuid().ToString("N");
                    
                }
            }
            //エフェクト読み込み用
            private partial class LoadData
            {
                /// <summary>
                /// The names map loosely onto ParticleObjectData. For example, spreadshape maps to
                /// spreadShapeSphere, stoprotationv to stopRotationVector, scaleby to
                /// scaleByLifeOrSpeed, and rq to renderQueue.
                /// </summary>
                public bool enable { get; set; }
                public string name { get; set; }
                public Vector3 pos { get; set; }
                public Vector3 rotation { get; set; }
                public Vector3 stoprotationv { get; set; }
                public float scalel { get; set; }
                public float scaleh { get; set; }
                public bool scalerandom { get; set; }
                public float spread { get; set; }
                public float spreadinner { get; set; }
                public bool spreadshape { get; set; }
                public float angle { get; set; }
                public int particlerotation { get; set; }
                public bool particlerotationmode { get; set; }
                public float speedl { get; set; }
                public float speedh { get; set; }
                public bool speedrandom { get; set; }
                public float gravityl { get; set; }
                public float gravityh { get; set; }
                public bool gravityrandom { get; set; }
                public Vector3 gravityrotation { get; set; }
                public float life { get; set; }
                public float emissionrate { get; set; }
                public int emitmode { get; set; }
                public float emittimer1 { get; set; }
                public float emittimer2 { get; set; }
                /// <summary>
                /// rendermode pairs with renderbool and renderval. These three mirror psRenderMode,
                /// psRenderBool and psRenderVal.
                /// </summary>
                public int rendermode { get; set; }     //ver0.4.4.0:上位数値は表示場所の優先度
                public bool renderbool { get; set; }
                public float renderval { get; set; }
                public int speedoverlife { get; set; }
                public int scaleby { get; set; }
                public bool isscaleby { get; set; }
                public int rq { get; set; }
                /// <summary>
                /// attach uses the same AttachPoint type as ParticleObjectData.attach, so it can be
                /// passed across without conversion.
                /// </summary>
                public AttachPoint attach { get; set; }
            }
        }
    }
}
