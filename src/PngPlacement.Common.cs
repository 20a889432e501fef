using System;
using System.Collections.Generic;
using UnityEngine;
using UnityInjector;

namespace CM3D2.PngPlacement.Plugin
{
    public partial class PngPlacement : PluginBase
    {
        private enum GuiMode { png, effect, file }
        private enum SaveLoadMode { png, effect }
        /// <summary>
        /// x, y and z are 0, 1 and 2: they index Vector3 and SELECTFILTER, and stand for the axis,
        /// for the align reference L/M/H and for the filter all/attached/not attached.
        /// </summary>
        private enum XYZ { x, y, z }
        private enum MoveDirection { LR, UD, FR }
        /// <summary>
        /// none is 0 and the others follow ATTACH_NAMES' indices, whose entries name their bones.
        /// </summary>
        private enum AttachPoint { none, nipple, navel, tail, foot, glasses, eye, head, thigh, skirt }

        public void Update()
        {
            if (Input.GetKeyDown(sShowKey)) bGui = !bGui;
            // Maids are brought up to date before anything this frame looks them up.
            if (mm.UpdateMaidList()) mm.OnUpdateMaid();

            // A click over one of the windows belongs to the GUI, not to the scene.
            bool bScene = !IsMouseOnRects();
            int iClickP = -1;
            int iClickE = -1;
            if (bScene && Input.GetMouseButtonDown(0))
            {
                iClickP = pm.IndexOf(GetClickObject());
                iClickE = em.GetClickObject();
            }
            pm.Update(iClickP);
            em.Update(iClickE);

            // AlignMgr sees a drag begin through DragMgr.drag, so it runs after pm and em.
            int iRClick = -1;
            bool isParticle = false;
            if (bScene && Input.GetMouseButtonDown(1))
            {
                GameObject go = GetClickObject();
                iRClick = pm.IndexOf(go);
                if (iRClick < 0)
                {
                    iRClick = em.IndexOf(go);
                    isParticle = iRClick >= 0;
                }
            }
            am.Update(iRClick, isParticle);
        }

        public void LateUpdate()
        {
            pm.LateUpdate();
            em.LateUpdate();
        }

        /// <summary>
        /// The placed boards and effect handles sit on layer 31; returns the one under the mouse, or
        /// null.
        /// </summary>
        private static GameObject GetClickObject()
        {
            RaycastHit hit;
            if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit, Mathf.Infinity, 1 << 31))
                return hit.collider.gameObject;
            return null;
        }

        /// <summary>
        /// Characters other than digits, '.' and '-' are dropped from text and the rest goes back in
        /// sFloat. True only when sFloat is a complete number from min to max; an unfinished one such as
        /// "-" or "1." is left in the field to be typed on.
        /// </summary>
        private bool TextToFloat(float min, float max, string text, out string sFloat, out float fValue)
        {
            sFloat = reFloat.Replace(text, string.Empty);
            if (sFloat.EndsWith(".") || !float.TryParse(sFloat, out fValue))
            {
                fValue = 0f;
                return false;
            }
            return fValue >= min && fValue <= max;
        }

        private void SaveMyConfig()
        {
            xml.SetString("root//config//keyshow", sShowKey);
            xml.SetString("root//config//iscacheapng", isCacheAPNG.ToString());
            xml.Save();
        }

        /// <summary>Sizes and styles shared by every window, made on the first GUI pass.</summary>
        private static class GUIMgr
        {
            public static bool init { get; private set; }
            /// <summary>0 until Init runs.</summary>
            public static int fontSize { get; private set; }
            public static int margin { get; private set; }
            public static int itemHeight { get; private set; }
            public static GUIStyle gsButton { get; private set; }
            public static GUIStyle gsLabel { get; private set; }
            public static GUIStyle gsToggle { get; private set; }
            public static GUIStyle gsText { get; private set; }

            public static void Init()
            {
                fontSize = Helper.GetPix(12);
                margin = Helper.GetPix(4);
                itemHeight = Helper.GetPix(20);
                gsButton = new GUIStyle("button");
                gsLabel = new GUIStyle("label");
                gsToggle = new GUIStyle("toggle");
                gsText = new GUIStyle("textField");
                gsButton.fontSize = gsLabel.fontSize = gsToggle.fontSize = gsText.fontSize = fontSize;
                init = true;
            }
        }

        /// <summary>
        /// The text of each numeric field between GUI passes. An empty buffer is refilled from the
        /// value it edits.
        /// </summary>
        private static class GuiTmp
        {
            public static string scale = string.Empty;
            public static string scaleZ = string.Empty;
            public static string apngSpeed = string.Empty;

            public static string renderval = string.Empty;
            public static string gravity = string.Empty;
            public static string gravityH = string.Empty;
            public static string spread = string.Empty;
            public static string spreadInner = string.Empty;
            public static string angle = string.Empty;
            public static string scaleL = string.Empty;
            public static string scaleH = string.Empty;
            public static string speed = string.Empty;
            public static string speedH = string.Empty;
            public static string life = string.Empty;
            public static string emission = string.Empty;
            public static string timer1 = string.Empty;
            public static string timer2 = string.Empty;
            public static string randomposx = string.Empty;
            public static string randomposy = string.Empty;
            public static string randomposz = string.Empty;
            public static string randomposvelocity = string.Empty;

            /// <summary>Empties one panel's buffers so they show the values of a newly chosen object.</summary>
            public static void Reset(GuiMode mode)
            {
                if (mode == GuiMode.png)
                {
                    scale = scaleZ = apngSpeed = string.Empty;
                }
                else if (mode == GuiMode.effect)
                {
                    renderval = gravity = gravityH = spread = spreadInner = angle = scaleL = scaleH = string.Empty;
                    speed = speedH = life = emission = timer1 = timer2 = string.Empty;
                    randomposx = randomposy = randomposz = randomposvelocity = string.Empty;
                }
            }
        }
    }
}
