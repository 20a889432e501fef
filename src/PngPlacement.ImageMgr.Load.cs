using System;
using System.IO;
using CM3D2.PngPlacement.Plugin.PNG;
using UnityEngine;
using UnityInjector;

namespace CM3D2.PngPlacement.Plugin
{
    public partial class PngPlacement : PluginBase
    {
        private partial class ImageMgr
        {
            public enum SelectMode { png, effect }

            /// <summary>The images live in this folder under PLUGIN_DIRECTRY, subfolders included.</summary>
            private static readonly string IMAGE_DIRECTRY = "img";
            private static readonly int THUMB_SIZE = 128;

            /// <summary>
            /// Reads every PNG of the image folder. Names are relative to it with folders joined by
            /// '\', and listFolder gets "\root" and each subfolder as "sub\". A file that is not an
            /// image is left out. Animated files are decoded into frames, or read from their cache.
            /// </summary>
            private void Init()
            {
                string sDir = Path.Combine(PLUGIN_DIRECTRY, IMAGE_DIRECTRY);
                listFolder.Add(@"\root");
                if (Directory.Exists(sDir))
                {
                    string[] dirs = Directory.GetDirectories(sDir, "*", SearchOption.AllDirectories);
                    Array.Sort(dirs, StringComparer.Ordinal);
                    foreach (string dir in dirs) listFolder.Add(RelativeName(sDir, dir) + @"\");

                    string[] files = Directory.GetFiles(sDir, "*.png", SearchOption.AllDirectories);
                    Array.Sort(files, StringComparer.Ordinal);
                    foreach (string file in files)
                    {
                        byte[] data = File.ReadAllBytes(file);
                        Texture2D tex = new Texture2D(2, 2);
                        if (!tex.LoadImage(data)) continue;
                        string sName = RelativeName(sDir, file);
                        tex.name = sName;
                        APNG apng = APNG.IsAPNG(data) ? LoadAPNG(file, data) : null;
                        if (apng != null)
                        {
                            for (int i = 0; i < apng.texs.Length; i++) apng.texs[i].name = sName + "#" + i;
                        }
                        listImage.Add(tex);
                        listImageFilename.Add(sName);
                        listImageThumb.Add(MakeThumb(tex));
                        // A particle takes one still texture, so an animated image is not offered to effects.
                        listValidEffect.Add(apng == null);
                        listAPNG.Add(apng);
                    }
                }
                // A selection that no longer fits falls back to the first image the panel may use.
                if (iPngSel >= listImage.Count) iPngSel = -1;
                if (iPngSel < 0 && listImage.Count > 0) iPngSel = 0;
                if (iEffectSel >= listImage.Count || (iEffectSel >= 0 && !listValidEffect[iEffectSel])) iEffectSel = -1;
                if (iEffectSel < 0) iEffectSel = listValidEffect.IndexOf(true);

                if (texWaku == null)
                {
                    // The selection frame: a yellow border two pixels wide around a clear middle.
                    texWaku = new Texture2D(32, 32);
                    texWaku.name = "waku";
                    for (int y = 0; y < 32; y++)
                        for (int x = 0; x < 32; x++)
                            texWaku.SetPixel(x, y, (x < 2 || y < 2 || x > 29 || y > 29) ? new Color(1f, 1f, 0f, 1f) : new Color(0f, 0f, 0f, 0f));
                    texWaku.Apply();
                    // No art ships for the align shader's sub texture, so it is a blank placeholder.
                    texAlign = new Texture2D(1, 1);
                    texAlign.name = "align";
                }
            }

            public void DeleteAll()
            {
                listImage.Clear();
                listImageFilename.Clear();
                listImageThumb.Clear();
                listValidEffect.Clear();
                listAPNG.Clear();
                listFolder.Clear();
            }

            private static string RelativeName(string sDir, string sPath)
            {
                return sPath.Substring(sDir.Length + 1).Replace(Path.DirectorySeparatorChar, '\\');
            }

            /// <summary>
            /// With the APNG cache on, the frames are read from the .ppa file beside the image when
            /// there is one and PPA再構築 is off; otherwise they are decoded and the cache written.
            /// </summary>
            private static APNG LoadAPNG(string sFile, byte[] data)
            {
                string sCache = Path.ChangeExtension(sFile, ".ppa");
                if (isCacheAPNG && !isUpdateAPNGCache && File.Exists(sCache)) return APNG.LoadCache(sCache);
                APNG apng = new APNG(data);
                if (isCacheAPNG) apng.SaveCache(sCache);
                return apng;
            }

            /// <summary>A copy no larger than THUMB_SIZE on its longer side.</summary>
            private static Texture2D MakeThumb(Texture2D tex)
            {
                float f = Math.Min(1f, (float)THUMB_SIZE / Math.Max(tex.width, tex.height));
                int w = Math.Max(1, (int)(tex.width * f)), h = Math.Max(1, (int)(tex.height * f));
                Color32[] src = tex.GetPixels32();
                Color32[] dst = new Color32[w * h];
                for (int y = 0; y < h; y++)
                    for (int x = 0; x < w; x++)
                        dst[y * w + x] = src[(int)(y / f) * tex.width + (int)(x / f)];
                Texture2D thumb = new Texture2D(w, h);
                thumb.name = tex.name + " (thumb)";
                thumb.SetPixels32(dst);
                thumb.Apply();
                return thumb;
            }
        }
    }
}
