/*
 * Runs the plugin's Unity lifecycle and its on-screen windows. Start reads the key and APNG-cache
 * settings from XmlMgr, creates the shared managers, loads saved sets, and builds the textures, UV
 * table and meshes used for drawing. Start must run first, because OnGUI and OnLevelWasLoaded use
 * the static managers it creates. OnLevelWasLoaded closes the GUI, resets the managers and writes
 * the config when the cache flag has changed. OnGUI sizes the main window, the align window and
 * the combo window, and keeps them on screen. It also swallows clicks and wheel input over them so
 * the scene behind them does not react.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityInjector;
using UnityInjector.Attributes;

namespace CM3D2.PngPlacement.Plugin
{
    [PluginFilter("CM3D2x64"), PluginVersion("0.7.0.1"), PluginFilter("CM3D2x86"), PluginFilter("CM3D2VRx64"), PluginName("CM3D2 PngPlacement")]
    [PluginFilter("CM3D2OHx64"), PluginFilter("CM3D2OHx86"), PluginFilter("CM3D2OHVRx64")]
    public partial class PngPlacement : PluginBase
    {
        #region Constant
        private static readonly string PLUGIN_NAME = "CM3D2 PngPlacement";
        private static readonly string PLUGIN_VERSION = " v0.7.0.1";
        /// <summary>
        /// The three IDs are passed to GUI.Window for the main, combo and align windows, and they
        /// must differ because Unity tells windows apart by ID.
        /// </summary>
        private static readonly int WINDOW_ID = 798956785;
        private static readonly int WINDOW_ID2 = 798956786;
        private static readonly int WINDOW_ID3 = 798956787;
        /// <summary>
        /// The width is counted in font-size units: the file mode is 12 units, the normal mode 24
        /// and the effect extension 36. With a font size of 14 these are 168, 336 and 504 pixels.
        /// </summary>
        private static readonly int GUI_WIDTH = 12;
        private static readonly string PLUGIN_DIRECTRY = "Sybaris\\UnityInjector\\Config\\PngPlacement";
        /// <summary>
        /// Each entry joins two names with '&amp;'. There are ten entries, which matches
        /// ATTACHPOINT_NUM.
        /// </summary>
        private static readonly string[] ATTACH_NAMES = new string[]{ "skeleton&kosi", "accnip_R&accnip_L", "accheso_R&accheso_L", "accshippo_R&accshippo_L", "accashi_R&accashi_L", 
                                               "slot_megane&hairrear", "camera_eye&face", "k_head&Bip01 Head", "momo_R&momo_L", "skirt&_IK_anchor" };
        private static readonly string[] PARTICLE_RENDERMODE = new string[]{ "Billboard", "Vertical Billboard", "Stretched Billboard", "Mesh" };
        private static readonly string[] PARTICLE_COLORMODE = new string[]{ "None", "Color", "Color By Speed", "Color By Life" };
        private static readonly int ATTACHPOINT_NUM = 10;
        #endregion
        /// <summary>
        /// Filled in Start with four white pixels at alpha 32.
        /// </summary>
        private static Texture2D texWhiteAlpha;
        private static bool bLastDragIsParticle = false;
        /// <summary>
        /// Set in Start from the config, and it falls back to "p" when the stored value is empty.
        /// </summary>
        private static string sShowKey;
        /// <summary>
        /// isCacheAPNG is the current runtime setting and isCacheAPNG_file is the value last read
        /// from or written to the config. When the two differ at a scene load, the config is saved.
        /// </summary>
        private static bool isCacheAPNG;
        private static bool isCacheAPNG_file;
        private static bool isUpdateAPNGCache;

        /// <summary>
        /// These managers are null until Start creates them.
        /// </summary>
        private static EffectMgr em;
        private static PlacementMgr pm;
        private static ImageMgr im;
        private static XmlMgr xml;
        private static MaidMgr mm;
        private static AlignMgr am;
        private static ComboBox combo;
        private bool isShowNowSceen;
        private static GuiMode guimode;

        /// <summary>
        /// Holds the last screen size seen by OnGUI. A change re-applies the window size and
        /// re-shows the align window.
        /// </summary>
        private Vector2 v2ScreenSize;

        public void Awake()
        {
            // Keeps the plugin object alive across scene loads, so OnLevelWasLoaded runs on it and
            // its fields survive.
            GameObject.DontDestroyOnLoad(this);
        }

        public void Start()
        {
            // Makes the first OnGUI pass treat the mode as just changed, so the wide-window clamp
            // can run.
            isChangeGuiMode = true;
            guimode = GuiMode.png;
            saveLoadMode = SaveLoadMode.png;

            // XmlMgr is created first because the settings below are read from it before any other
            // manager exists.
            PngPlacement.xml = new XmlMgr();
            string keyshow = xml.GetString("root//config//keyshow");
            if (keyshow == string.Empty) sShowKey = "p"; else sShowKey = keyshow;
            isCacheAPNG_file = xml.GetBool("root//config//iscacheapng");
            // Both flags start equal, so nothing is saved unless the setting is toggled during
            // play.
            isCacheAPNG = PngPlacement.isCacheAPNG_file;
            combo = new ComboBox();
            pm = new PlacementMgr();
            em = new EffectMgr();
            im = new ImageMgr();
            mm = new MaidMgr();
            // AlignMgr receives the same ComboBox instance that is stored in combo.
            am = new AlignMgr(combo);
            // Sets saved in earlier sessions are listed from the start.
            pm.LoadAllSets();
            em.LoadAllSets();

            // A 1x1 white texture at alpha 128.
            texBorder = new Texture2D(1, 1);
            texBorder.SetPixels32(new UnityEngine.Color32[1] { new UnityEngine.Color32(255, 255, 255, 128) });
            texBorder.Apply();
            texWhiteAlpha = new Texture2D(2, 2);
            Color32[] c32 = new UnityEngine.Color32[4];
            for (int i = 0; i < 4; i++)
            {
                c32[i] = new UnityEngine.Color32(255, 255, 255, 32);
            }
            texWhiteAlpha.SetPixels32(c32);
            texWhiteAlpha.Apply();

            // Matches any single character that is not a digit, '.' or '-'.
            reFloat = new System.Text.RegularExpressions.Regex(@"[^0-9\.\-]");

            // There are 24 UV entries in groups of four, and each group covers one sixth of the
            // texture's width with V running from 0 to 1. For example, indices 0–3 span U 0 to
            // 1/6, indices 8, 9, 4 and 5 span 1/6 to 1/3, and indices 7, 6, 11 and 10 span 5/6 to
            // 1.
            v2SquareUV[0].x = 0.0f;
            v2SquareUV[0].y = 0.0f;
            v2SquareUV[1].x = 0.166666672f;
            v2SquareUV[1].y = 0.0f;
            v2SquareUV[2].x = 0.0f;
            v2SquareUV[2].y = 1f;
            v2SquareUV[3].x = 0.166666672f;
            v2SquareUV[3].y = 1f;
            v2SquareUV[8].x = 0.166666672f;
            v2SquareUV[8].y = 0.0f;
            v2SquareUV[9].x = 0.33333334f;
            v2SquareUV[9].y = 0.0f;
            v2SquareUV[4].x = 0.166666672f;
            v2SquareUV[4].y = 1f;
            v2SquareUV[5].x = 0.33333334f;
            v2SquareUV[5].y = 1f;
            v2SquareUV[20].x = 0.33333334f;
            v2SquareUV[20].y = 0.0f;
            v2SquareUV[22].x = 0.5f;
            v2SquareUV[22].y = 0.0f;
            v2SquareUV[23].x = 0.33333334f;
            v2SquareUV[23].y = 1f;
            v2SquareUV[21].x = 0.5f;
            v2SquareUV[21].y = 1f;
            v2SquareUV[16].x = 0.5f;
            v2SquareUV[16].y = 0.0f;
            v2SquareUV[18].x = 0.6666667f;
            v2SquareUV[18].y = 0.0f;
            v2SquareUV[19].x = 0.5f;
            v2SquareUV[19].y = 1f;
            v2SquareUV[17].x = 0.6666667f;
            v2SquareUV[17].y = 1f;
            v2SquareUV[12].x = 0.6666667f;
            v2SquareUV[12].y = 0.0f;
            v2SquareUV[14].x = 0.8333333f;
            v2SquareUV[14].y = 0.0f;
            v2SquareUV[15].x = 0.6666667f;
            v2SquareUV[15].y = 1f;
            v2SquareUV[13].x = 0.8333333f;
            v2SquareUV[13].y = 1f;
            v2SquareUV[7].x = 0.8333333f;
            v2SquareUV[7].y = 0.0f;
            v2SquareUV[6].x = 1f;
            v2SquareUV[6].y = 0.0f;
            v2SquareUV[11].x = 0.8333333f;
            v2SquareUV[11].y = 1f;
            v2SquareUV[10].x = 1f;
            v2SquareUV[10].y = 1f;

            // Builds a reduced cylinder from Unity's primitive. It keeps source vertices 0–39,
            // moves source vertices 42–47 into slots 40–45, and takes only the first 120 triangle
            // indices.
            GameObject go_cylinder = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            Mesh cylinderMesh = go_cylinder.GetComponent<MeshFilter>().mesh;
            Vector3[] v3Cylinder = cylinderMesh.vertices;
            Vector2[] v2Cylinder = cylinderMesh.uv;
            int[] iCylinder = cylinderMesh.triangles;
            Vector3[] v3MyCylinder = new Vector3[46];
            Vector2[] v2MyCylinder = new Vector2[v3MyCylinder.Length];
            int[] iMyCylinder = new int[120];
            for (int i = 0; i < 40; i++)
            {
                v3MyCylinder[i] = v3Cylinder[i];
            }
            for (int i = 40; i < 46; i++)
            {
                v3MyCylinder[i] = v3Cylinder[i + 2];
            }
            float x = 0.05f;
            float y = 0;
            // The first 20 vertices get U = 0.05, 0.10 … 1.0 at V = 0. At i = 19, U restarts at
            // 0.05 and V becomes 1 for the next 20 vertices.
            for (int i = 0; i < 40; i++)
            {
                v2MyCylinder[i] = new Vector2(x, y);
                x += 0.05f;
                if (i == 19)
                {
                    x = 0.05f;
                    y = 1;
                }
            }
            // Slot 42 is not assigned, so it keeps the default (0, 0).
            v2MyCylinder[40] = new Vector2(0.5f, 0);
            v2MyCylinder[41] = new Vector2(0.5f, 1);
            v2MyCylinder[43] = new Vector2(0.05f, 1);
            v2MyCylinder[44] = new Vector2(0.05f, 0);
            v2MyCylinder[45] = new Vector2(0, 1);
            for (int i = 0; i < iMyCylinder.Length; i++)
            {
                // Indices above 40 are lowered by 2 to follow the compacted vertex array. For
                // example, source index 45 becomes 43, and slot 43 holds source vertex 45.
                iMyCylinder[i] = iCylinder[i] > 40 ? iCylinder[i] - 2 : iCylinder[i];
            }

            meshMyCylinder = new Mesh();
            meshMyCylinder.vertices = v3MyCylinder;
            meshMyCylinder.uv = v2MyCylinder;
            meshMyCylinder.triangles = iMyCylinder;
            // Normals and bounds are recomputed from the new vertices and triangles rather than
            // copied from the primitive.
            meshMyCylinder.RecalculateNormals();
            meshMyCylinder.RecalculateBounds();

            // The template primitive is destroyed only after its arrays have been copied into
            // meshMyCylinder.
            UnityEngine.Object.Destroy(go_cylinder);

            texArrowYellow = new Texture2D(1, 1);
            texArrowYellow.SetPixels32(new UnityEngine.Color32[1] { new UnityEngine.Color32(255, 255, 0, 128) });
            texArrowYellow.Apply();
            texArrowGreen = new Texture2D(1, 1);
            texArrowGreen.SetPixels32(new UnityEngine.Color32[1] { new UnityEngine.Color32(0, 255, 0, 128) });
            texArrowGreen.Apply();

            GameObject go_quad = GameObject.CreatePrimitive(PrimitiveType.Quad);
            // The mesh is instantiated so the copy outlives the quad object that is destroyed
            // next.
            meshQuad = MonoBehaviour.Instantiate(go_quad.GetComponent<MeshFilter>().mesh);
            UnityEngine.Object.Destroy(go_quad);
        }

        /// <summary>
        /// Runs on every scene load. It hides the GUI, returns to png mode, lets each manager
        /// reset, replaces the combo box and closes the name-input and confirm states.
        /// </summary>
        public void OnLevelWasLoaded(int level)
        {
            bGui = false;
            isShowNowSceen = false;
            guimode = GuiMode.png;
            pm.OnLevelWasLoaded();
            em.OnLevelWasLoaded();
            mm.OnLevelWasLoaded();
            combo = new ComboBox();
            bNameInput = false;
            bConfirm = false;
            if (isCacheAPNG_file != isCacheAPNG)
            {
                SaveMyConfig();
                // Updating the saved flag after writing stops the next scene load from saving
                // again.
                isCacheAPNG_file = isCacheAPNG;
            }
        }
        
        public void OnGUI()
        {
            if (bGui)
            {
                // GUIMgr is initialised once, on the first pass in which the GUI is shown.
                if (!GUIMgr.init) GUIMgr.Init();
                // Cleared on every pass and set again below when any mouse button was pressed this
                // frame.
                bResetMouseInput = false;
                GUIStyle s = new GUIStyle("box");
                s.fontSize = GUIMgr.fontSize;
                s.alignment = TextAnchor.UpperRight;
                // GUIの大きさ更新
                float fw = 0;
                if (guimode == GuiMode.file) fw = s.fontSize * GUI_WIDTH;
                else if (guimode == GuiMode.effect && em.isExtensionWindow)
                {
                    fw = s.fontSize * GUI_WIDTH * 3;
                    // Only on the frame after a mode change, the window is pulled left so the
                    // wider extension window fits. For example, with a screen 1920 wide and fw =
                    // 504, any x above 1416 becomes 1416.
                    if (isChangeGuiMode)
                    {
                        if (rectGui.x > Screen.width - fw)
                            rectGui.x = Screen.width - fw;
                    }
                }
                else fw = s.fontSize * GUI_WIDTH * 2;
                isChangeGuiMode = false;
                // A width below 1 means the window has never been placed, so it starts at the
                // top-right corner.
                if (rectGui.width < 1)
                {
                    rectGui.Set(Screen.width - fw, 0, fw, fGuiHeight);
                }
                // The size follows fGuiHeight and fw while the position is kept.
                if (fGuiHeight != rectGui.height || fw != rectGui.width)
                {
                    rectGui.Set(rectGui.x, rectGui.y, fw, fGuiHeight);
                }
                if (v2ScreenSize != new Vector2(Screen.width, Screen.height))
                {
                    v2ScreenSize = new Vector2(Screen.width, Screen.height);
                    rectGui.Set(rectGui.x, rectGui.y, fw, fGuiHeight);

                    if (am.show)
                    {
                        am.Show(true, s.fontSize);
                    }
                }
                // A window dragged until less than 10% of it is visible is snapped back inside the
                // screen, and the else-if chain fixes only one edge per frame. For example, with
                // width 336, an x below -302.4 is reset to 0.
                if (rectGui.x < -rectGui.width * 0.9f)
                {
                    rectGui.x = 0.0f;
                }
                else if (rectGui.x > v2ScreenSize.x - rectGui.width * 0.1f)
                {
                    rectGui.x = v2ScreenSize.x - rectGui.width;
                }
                else if (rectGui.y < -rectGui.height * 0.9f)
                {
                    rectGui.y = 0.0f;
                }
                else if (rectGui.y > v2ScreenSize.y - rectGui.height * 0.1f)
                {
                    rectGui.y = v2ScreenSize.y - rectGui.height;
                }
                // GUI表示
                rectGui = GUI.Window(WINDOW_ID, rectGui, GuiFunc, PLUGIN_NAME + PLUGIN_VERSION, s);
                
                if (am.show)
                {
                    am.rect = GUI.Window(WINDOW_ID3, am.rect, am.GuiFunc, string.Empty, s);
                    // The align window's height is forced to match am.fGuiHeight, and the window
                    // gets the same 10% edge rule as the main window.
                    if (am.fGuiHeight != am.rect.height)
                        am.rect = new Rect(am.rect.x, am.rect.y, am.rect.width, am.fGuiHeight);
                    if (am.rect.x < -am.rect.width * 0.9f)
                    {
                        am.rect = new Rect(0f, am.rect.y, am.rect.width, am.rect.height);
                    }
                    else if (am.rect.x > v2ScreenSize.x - am.rect.width * 0.1f)
                    {
                        am.rect = new Rect(v2ScreenSize.x - am.rect.width, am.rect.y, am.rect.width, am.rect.height);
                    }
                    else if (am.rect.y < -am.rect.height * 0.9f)
                    {
                        am.rect = new Rect(am.rect.x, 0f, am.rect.width, am.rect.height);
                    }
                    else if (am.rect.y > v2ScreenSize.y - am.rect.height * 0.1f)
                    {
                        am.rect = new Rect(am.rect.x, v2ScreenSize.y - am.rect.height, am.rect.width, am.rect.height);
                    }
                }

                // Unlike the other two windows, the combo window is not clamped to the screen.
                if (combo.show)
                {
                    combo.rect = GUI.Window(WINDOW_ID2, combo.rect, combo.GuiFunc, string.Empty, s);
                }

                List<Rect> listRect = new List<Rect>();
                listRect.Add(rectGui);
                if (am.show)
                {
                    listRect.Add(am.rect);
                }
                if (combo.show)
                {
                    listRect.Add(combo.rect);
                }

                // GUIのクリック時、下のレイヤーにも反応するとウザイので、
                // ３ボタンいずれかが押されている且つマウスがGUIの上に居る場合、入力情報をリセットする。
                if (GetAnyMouseButtonDown()) bResetMouseInput = true;
                // Only a left click or wheel movement is swallowed, and only over the main or
                // align window. ResetInputAxes clears the input state for the rest of the frame.
                if ((Input.GetMouseButtonDown(0) || Input.GetAxis("Mouse ScrollWheel") != 0) && IsMouseOnRects())
                {
                    Input.ResetInputAxes();
                }
            }
            else if (am.show)
            {
                // Hiding the plugin GUI also hides the align window.
                am.Show(false);
            }
        }

        /// <summary>
        /// Input.mousePosition counts y from the bottom while GUI rects count from the top, so y is
        /// flipped before the test. The combo window is not checked.
        /// </summary>
        private bool IsMouseOnRects()
        {
            if (bGui)
            {
                if (rectGui.Contains(new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y)))
                {
                    return true;
                }
                else
                {
                    if (am.show && am.rect.Contains(new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y)))
                    {
                        return true;
                    }
                }

            }
            return false;
        }

        private static bool GetAnyMouseButtonDown()
        {
            return Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1) || Input.GetMouseButtonDown(2);
        }
        #region BOARD

        #region variable
        // GUI設定
        static bool bGui = false;
        /// <summary>
        /// Because this field is static, the window position survives scene loads.
        /// </summary>
        static private Rect rectGui;
        private float fGuiHeight;
        static private bool bResetMouseInput = false;
        private bool bNameInput;
        private bool bConfirm;
        private SaveLoadMode saveLoadMode;
        // 描画用、確認用
        private string[] sInfomation;
        private Action[] actionConfirm;
        // 板ポリ描画用
        static private Texture2D texBorder;
        /// <summary>
        /// Filled in Start.
        /// </summary>
        static Vector2[] v2SquareUV = new Vector2[24];
        static private Mesh meshMyCylinder;
        static private Mesh meshQuad;
        private bool isChangeGuiMode;
        static private Texture2D texArrowYellow;
        static private Texture2D texArrowGreen;
        static private GameObject goArrow;
        #endregion
        #region public関数
        #endregion
        #region private関数
        #region GUI関連

        /// <summary>
        /// Created in Start.
        /// </summary>
        private System.Text.RegularExpressions.Regex reFloat;
        #endregion
        
        #endregion
        #endregion
    }
}
