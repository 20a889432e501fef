using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using UnityEngine;
using UnityInjector;

namespace CM3D2.PngPlacement.Plugin
{
    public partial class PngPlacement : PluginBase
    {
        private partial class MaidMgr
        {
            /// <summary>
            /// The game's maids that can carry objects, in the game's order. The lists below run
            /// parallel to it once OnUpdateMaid has run.
            /// </summary>
            private List<Maid> listMaid = new List<Maid>();
            private List<string> listMaidGuid = new List<string>();
            /// <summary>Per maid, one parent object per attach point, at index (int)point - 1.</summary>
            public List<GameObject[]> listGoAttachParent = new List<GameObject[]>();
            private List<Transform[]> listTrsAttachParent = new List<Transform[]>();
            private List<Quaternion> listHeadRotation = new List<Quaternion>();
            private bool bRequest;

            public int iCurrent { get; private set; }
            /// <summary>The current maid's name, or empty when there is none.</summary>
            public string sCurrent
            {
                get
                {
                    Maid m = GetMaid();
                    return m == null ? string.Empty : m.Param.status.name;
                }
            }

            public int GetCount() { return listMaid.Count; }
            public Maid GetMaid() { return GetMaid(iCurrent); }
            public Maid GetMaid(int iMaid)
            {
                if (iMaid < 0 || iMaid >= listMaid.Count) return null;
                return listMaid[iMaid];
            }

            /// <summary>Asks for the maid lists to be rebuilt on the next frame.</summary>
            public void RequestUpdate() { bRequest = true; }

            /// <summary>
            /// Reads the game's valid maids into listMaid. True when a rebuild was requested or the
            /// maids changed, so OnUpdateMaid has to run.
            /// </summary>
            public bool UpdateMaidList()
            {
                List<Maid> list = GameMain.Instance.LoadedMaids.FindAll(IsValid);
                if (!bRequest && list.SequenceEqual(listMaid)) return false;
                bRequest = false;
                listMaid = list;
                if (iCurrent >= listMaid.Count) iCurrent = 0;
                return true;
            }

            public void SelectPrev()
            {
                if (listMaid.Count == 0) return;
                if (--iCurrent < 0) iCurrent = listMaid.Count - 1;
            }
            public void SelectNext()
            {
                if (listMaid.Count == 0) return;
                if (++iCurrent >= listMaid.Count) iCurrent = 0;
            }

            /// <summary>An object's maid becomes current; -1, an object on no maid, changes nothing.</summary>
            public void ChangeCurrent(int iMaid)
            {
                if (iMaid >= 0 && iMaid < listMaid.Count) iCurrent = iMaid;
            }

            /// <summary>
            /// The parent object for point on a maid, made the first time it is asked for. It hangs
            /// from the first bone that point's ATTACH_NAMES entry names, between the entry's bones,
            /// so it moves with the maid. Its world scale is 0.1, which the scale setters allow for.
            /// </summary>
            public Transform GetAttachPoint(AttachPoint point, int iMaid)
            {
                Maid m = GetMaid(iMaid);
                if (point == AttachPoint.none || !IsValid(m) || iMaid >= listGoAttachParent.Count) return null;
                int i = (int)point - 1;
                if (listGoAttachParent[iMaid][i] == null)
                {
                    string[] names = ATTACH_NAMES[(int)point].Split('&');
                    List<Transform> bones = pm.GetChildTransform(m.body0.transform).FindAll(t => names.Contains(t.name));
                    if (bones.Count == 0) return null;
                    Vector3 pos = Vector3.zero;
                    foreach (Transform t in bones) pos += t.position;
                    GameObject go = new GameObject(PLUGIN_NAME + "_" + point);
                    go.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
                    go.transform.position = pos * (1f / bones.Count);
                    go.transform.rotation = bones[0].rotation;
                    go.transform.SetParent(bones[0], true);
                    listGoAttachParent[iMaid][i] = go;
                    listTrsAttachParent[iMaid][i] = go.transform;
                }
                return listTrsAttachParent[iMaid][i];
            }
        }

        private partial class XmlMgr
        {
            private static readonly string FILE_NAME = "PngPlacement.xml";
            private XmlDocument xmldoc;
            private bool bModify;
            private string sFile;

            /// <summary>Loads the plug-in's file, or starts a document with the config and set parents.</summary>
            public XmlMgr()
            {
                sFile = Path.Combine(PLUGIN_DIRECTRY, FILE_NAME);
                xmldoc = new XmlDocument();
                if (File.Exists(sFile))
                {
                    // Read through a file stream: as a URI the path's backslashes would be taken for folders.
                    using (FileStream fs = File.OpenRead(sFile)) xmldoc.Load(fs);
                    return;
                }
                XmlNode root = xmldoc.AppendChild(xmldoc.CreateElement("root"));
                root.AppendChild(xmldoc.CreateElement("config"));
                root.AppendChild(xmldoc.CreateElement("itemsets"));
                root.AppendChild(xmldoc.CreateElement("effectsets"));
                bModify = true;
            }

            /// <summary>The text of the element at sPath, or empty when there is none.</summary>
            public string GetString(string sPath)
            {
                XmlNode node = xmldoc.SelectSingleNode(sPath);
                return node == null ? string.Empty : node.InnerText;
            }

            public bool GetBool(string sPath)
            {
                bool b;
                return bool.TryParse(GetString(sPath), out b) && b;
            }

            /// <summary>Sets the text of the element at sPath, adding it under its parent when missing.</summary>
            public void SetString(string sPath, string sValue)
            {
                XmlNode node = xmldoc.SelectSingleNode(sPath);
                if (node == null)
                {
                    int i = sPath.LastIndexOf("//");
                    node = xmldoc.SelectSingleNode(sPath.Substring(0, i)).AppendChild(xmldoc.CreateElement(sPath.Substring(i + 2)));
                }
                if (node.InnerText == sValue) return;
                node.InnerText = sValue;
                bModify = true;
            }

            /// <summary>Sets one attribute of the set with sGuid under sParentNode.</summary>
            public void SetVal(string sParentNode, string sGuid, string sAttribute, string sValue)
            {
                XmlNode parentNode = xmldoc.SelectSingleNode(sParentNode);
                if (parentNode == null || String.IsNullOrEmpty(sGuid)) return;
                foreach (XmlNode node in parentNode.ChildNodes)
                {
                    if (node.Attributes["guid"] != null && node.Attributes["guid"].Value == sGuid)
                    {
                        ((XmlElement)node).SetAttribute(sAttribute, sValue);
                        bModify = true;
                    }
                }
            }

            /// <summary>Each set under sParentNode as guid and name, in file order.</summary>
            public List<KeyValuePair<string, string>> GetAllItemSets(string sParentNode)
            {
                List<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>();
                XmlNode parentNode = xmldoc.SelectSingleNode(sParentNode);
                if (parentNode == null) return list;
                foreach (XmlNode node in parentNode.ChildNodes)
                {
                    if (node.Attributes["guid"] == null) continue;
                    list.Add(new KeyValuePair<string, string>(node.Attributes["guid"].Value, node.Attributes["name"] == null ? string.Empty : node.Attributes["name"].Value));
                }
                return list;
            }

            /// <summary>Writes the file when the document changed since it was last written.</summary>
            public void Save()
            {
                if (!bModify) return;
                Directory.CreateDirectory(PLUGIN_DIRECTRY);
                xmldoc.Save(sFile);
                bModify = false;
            }
        }

        private static partial class ShaderMgr
        {
            /// <summary>The shader name for a display name, or empty when it is not one.</summary>
            public static string GetName(string display)
            {
                int i = Array.IndexOf(displays, display);
                return i < 0 ? string.Empty : names[i];
            }
            /// <summary>The display name for a shader name, or empty when it is not one.</summary>
            public static string GetDisplay(string name)
            {
                int i = Array.IndexOf(names, name);
                return i < 0 ? string.Empty : displays[i];
            }
            public static Shader GetShaderByName(string name)
            {
                int i = Array.IndexOf(names, name);
                return i < 0 ? null : shaders[i];
            }
            public static Shader GetShaderByDisplay(string display)
            {
                int i = Array.IndexOf(displays, display);
                return i < 0 ? null : shaders[i];
            }
        }
    }
}
