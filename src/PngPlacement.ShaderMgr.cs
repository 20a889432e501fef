/*
 * Builds, once when ShaderMgr is first used, three index-aligned arrays: shader objects, their
 * lookup names and their menu display labels. Seven custom shaders are loaded from an embedded
 * asset bundle, then any built-in shaders from a fixed list that Shader.Find resolves are
 * appended. The spectrum shader is loaded from the same bundle but kept outside the arrays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;
using UnityInjector;
using UnityInjector.Attributes;

namespace CM3D2.PngPlacement.Plugin
{
    public partial class PngPlacement : PluginBase
    {
        private static partial class ShaderMgr
        {
            static ShaderMgr()
            {
                // The lists l, n and d must keep the same length and order, because index i in
                // each refers to the same shader; the first seven entries of n and d follow the
                // LoadAsset calls below.
                List<Shader> l = new List<Shader>();
                {
                    AssetBundle ab = AssetBundle.LoadFromMemory(Properties.Resources.produce);
                    // An asset that is missing or is not a Shader becomes null through 'as', but
                    // it is still added so the indices stay aligned.
                    l.Add(ab.LoadAsset("unlite") as Shader);
                    l.Add(ab.LoadAsset("lite") as Shader);
                    l.Add(ab.LoadAsset("unlitez") as Shader);
                    l.Add(ab.LoadAsset("litez") as Shader);
                    l.Add(ab.LoadAsset("unlite3d") as Shader);
                    l.Add(ab.LoadAsset("lite3d") as Shader);
                    l.Add(ab.LoadAsset("lite3d2") as Shader);
                    ShaderMgr.shaderSpectrum = ab.LoadAsset("spectrumanime") as Shader;
                    // Passing false frees the bundle's data while the shaders already loaded from
                    // it stay usable.
                    ab.Unload(false);
                    ab = null;
                }
                List<string> n = new List<string>
                {
                    "unlite",
                    "lite",
                    "unlitez",
                    "litez",
                    "unlite3d",
                    "lite3d",
                    "lite3d2"
                };
                List<string> d = new List<string>
                {
                    "unlite",
                    "lite",
                    "unlitez  - 貫通可",
                    "litez    - 貫通可",
                    "unlite3d - 立体用",
                    "lite3d   - 立体用",
                    "lite3d2  - 立体用 自己発光"
                };
                string[] builtInShaderNames = new string[]
                {
                    "CM3D2/Man",
                    "CM3D2/Mosaic",
                    "CM3D2/Lighted",
                    "CM3D2/Lighted_Trans",
                    "CM3D2/Toony_Lighted",
                    "CM3D2/Toony_Lighted_Outline",
                    "CM3D2/Toony_Lighted_Outline_Trans",
                    "CM3D2/Toony_Lighted_Trans",
                    "CM3D2/Toony_Lighted_Trans_NoZ",
                    "CM3D2/Toony_Lighted_Hair",
                    "CM3D2/Toony_Lighted_Hair_Outline",
                    "Unlit/Texture",
                    "Unlit/Transparent",
                    "Diffuse",
                    "Transparent/Diffuse",
                    "CM3D2_Debug/Debug_CM3D2_Normal2Color",
                };
                for (int i = 0; i < builtInShaderNames.Length; ++i)
                {
                    Shader s = Shader.Find(builtInShaderNames[i]);
                    // A shader that is not found is skipped in all three lists together, so the
                    // arrays can hold fewer than 23 entries.
                    if (s != null)
                    {
                        l.Add(s);
                        n.Add(builtInShaderNames[i]);
                        // The label drops the prefix, so "CM3D2/Toony_Lighted" shows as
                        // "Toony_Lighted", and names without it, such as "Diffuse", are unchanged.
                        d.Add(builtInShaderNames[i].Replace("CM3D2/", string.Empty));
                    }
                }
                ShaderMgr.names = n.ToArray();
                ShaderMgr.displays = d.ToArray();
                ShaderMgr.shaders = l.ToArray();
            }
        }
    }
}
