/*
 * Parses comma-separated strings into Unity vectors and colors with fixed fallbacks, and scales
 * pixel sizes to the current screen width. XmlMgr reads, replaces and removes elements marked by a
 * "guid" attribute under a parent node that it finds by XPath in its shared xmldoc. Each child
 * element of such an entry becomes one dictionary mapping attribute name to value, in document
 * order. SetItemSet and DeleteItemSet set bModify to mark the document as changed. ShaderMgr holds
 * shader name, display and Shader arrays that can only be set inside that class.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using UnityInjector;

namespace CM3D2.PngPlacement.Plugin
{
    public partial class PngPlacement : PluginBase
    {
        static class Helper
        {
            /// <summary>
            /// Returns Vector3.zero unless there are exactly three parts and each parses as a float
            /// in the current culture; for example "1,2.5,3" gives (1, 2.5, 3), while "1,2" or
            /// "1,x,3" give zero.
            /// </summary>
            public static Vector3 ConvertStringToVector3(string s)
            {
                string[] components = s.Split(',');
                if (components.Length == 3)
                {
                    float[] values = new float[3];
                    bool isError = false;
                    for (int i = 0; i < 3; i++)
                    {
                        if (!Single.TryParse(components[i], out values[i]))
                            isError = true;
                    }
                    if(!isError)
                        return new Vector3(values[0], values[1], values[2]);
                }

                return Vector3.zero;
            }
            /// <summary>
            /// Needs exactly four parts, each a whole number from 0 to 255. For example
            /// "255,0,0,128" gives a half-transparent red, while "300,0,0,255" fails and returns
            /// white, which converts implicitly to (255,255,255,255).
            /// </summary>
            public static Color32 ConvertStringToColor32(string s)
            {
                string[] components = s.Split(',');
                if (components.Length == 4)
                {
                    byte[] values = new byte[4];
                    bool isError = false;
                    for (int i = 0; i < 4; i++)
                    {
                        if (!Byte.TryParse(components[i], out values[i]))
                            isError = true;
                    }
                    if (!isError)
                        return new Color32(values[0], values[1], values[2], values[3]);
                }
                return Color.white;
            }

            /// <summary>
            /// The scale is 1 at a width of 1280 and moves 0.6 per unit of width ratio, and the
            /// cast truncates. At width 1920 the scale is 1 + 0.5 × 0.6 = 1.3, so GetPix(10)
            /// returns 13; at width 640 it is 0.7, giving 7.
            /// </summary>
            public static int GetPix(int i)
            {
                float fScreenScale = 1f + ((UnityEngine.Screen.width / 1280f) - 1f) * 0.6f;
                return (int)(fScreenScale * i);
            }
        }

        private partial class XmlMgr
        {
            /// <summary>
            /// Uses the first child of the parent with a matching guid. sName takes its "name"
            /// attribute, and each of its children yields one dictionary. On a null document, blank
            /// arguments, a missing parent or no match, it returns an empty list and an empty name.
            /// </summary>
            public List<Dictionary<string, string>> GetItemSet(string sParentNode, string sGuid, out string sName)
            {
                List<Dictionary<string, string>> listDic = new List<Dictionary<string, string>>();
                sName = String.Empty;

                if (xmldoc == null || String.IsNullOrEmpty(sParentNode) || String.IsNullOrEmpty(sGuid))
                    return listDic;

                XmlNode parentNode = xmldoc.SelectSingleNode(sParentNode);
                if (parentNode == null)
                    return listDic;

                XmlNodeList nodeList = parentNode.ChildNodes;
                if (nodeList.Count == 0)
                    return listDic;

                for (int i = 0; i < nodeList.Count; i++)
                {
                    if (nodeList[i].Attributes["guid"] != null && nodeList[i].Attributes["guid"].Value == sGuid)
                    {
                        // 名前を取得
                        if (nodeList[i].Attributes["name"] != null)
                            sName = nodeList[i].Attributes["name"].Value;

                        // 項目を取得
                        for (int j = 0; j < nodeList[i].ChildNodes.Count; j++)
                        {
                            // One dictionary is added for each j before it is filled, so
                            // listDic[j] always refers to the dictionary for child j.
                            listDic.Add(new Dictionary<string, string>());
                            foreach (XmlAttribute attr in nodeList[i].ChildNodes[j].Attributes)
                            {
                                listDic[j].Add(attr.Name, attr.Value);
                            }
                        }
                        break;
                    }
                }

                return listDic;
            }
            /// <summary>
            /// Replaces the items of the entry with this guid, or appends a new "itemset" entry. It
            /// does nothing unless the document exists, all strings are non-empty and the list is
            /// not null.
            /// </summary>
            public void SetItemSet(string sParentNode, string sGuid, string sName, List<Dictionary<string, string>> listItemSet)
            {
                if (xmldoc == null || String.IsNullOrEmpty(sParentNode) || String.IsNullOrEmpty(sGuid) || String.IsNullOrEmpty(sName) || listItemSet == null)
                    return;

                XmlNode parentNode = xmldoc.SelectSingleNode(sParentNode);
                if (parentNode == null)
                {
                    // 親ノードがない場合：指定された親ノードかその親ノードをツリー生成
                    string[] nodeNames = sParentNode.Split(new string[] { "//" }, StringSplitOptions.None);
                    if (nodeNames.Length < 2)
                        return;
                    if (nodeNames[0] != "root")
                        return;

                    string strNode = "root";
                    XmlNode curr = xmldoc.SelectSingleNode(strNode);
                    if (curr == null)
                        return;

                    for (int i = 1; i < nodeNames.Length; i++)
                    {
                        strNode = strNode + "//" + nodeNames[i];
                        if (xmldoc.SelectSingleNode(strNode) == null)
                        {
                            XmlNode node = xmldoc.CreateElement(nodeNames[i]);
                            curr.AppendChild(node);
                        }
                        // Moves down to the node just found or created, so the next level is
                        // appended beneath it.
                        curr = xmldoc.SelectSingleNode(strNode);
                    }


                    parentNode = xmldoc.SelectSingleNode(sParentNode);
                }

                XmlNodeList nodeList = parentNode.ChildNodes;
                XmlElement newNode = null;

                for (int i = 0; i < nodeList.Count; i++)
                {
                    if (nodeList[i].Attributes["guid"] != null && nodeList[i].Attributes["guid"].Value == sGuid)
                    {
                        newNode = (XmlElement)nodeList[i];

                        // ノード更新
                        XmlNodeList nodeItemList = nodeList[i].ChildNodes;
                        // Removes children from last to first because the child list is live;
                        // removing from the front would shift the remaining indices and skip
                        // nodes.
                        for (int j = nodeItemList.Count - 1; j >= 0; j--)
                        {
                            nodeList[i].RemoveChild(nodeItemList[j]);
                        }

                        break;
                    }
                }

                if (newNode == null)
                {
                    // ノード作成
                    newNode = xmldoc.CreateElement("itemset");
                    newNode.SetAttribute("guid", sGuid);

                    parentNode.AppendChild(newNode);
                }

                // 共通のアトリビュート
                newNode.SetAttribute("name", sName);

                // 固有のアトリビュート
                for (int i = 0; i < listItemSet.Count; i++)
                {
                    // Each dictionary becomes one "item" child, with one attribute for each key
                    // and value.
                    XmlElement item = xmldoc.CreateElement("item");
                    foreach (KeyValuePair<string, string> kvp in listItemSet[i])
                    {
                        item.SetAttribute(kvp.Key, kvp.Value);
                    }
                    newNode.AppendChild(item);
                }

                // Set only after the tree has been changed, so the document is marked as modified.
                bModify = true;
            }

            /// <summary>
            /// Removes children of the parent whose guid matches. bModify is set whenever the
            /// parent exists, even if nothing matched.
            /// </summary>
            public void DeleteItemSet(string sParentNode, string sGuid)
            {
                if (xmldoc == null || String.IsNullOrEmpty(sParentNode) || String.IsNullOrEmpty(sGuid))
                    return;

                XmlNode parentNode = xmldoc.SelectSingleNode(sParentNode);
                if (parentNode == null)
                    return;

                XmlNodeList nodeList = parentNode.ChildNodes;

                for (int i = 0; i < nodeList.Count; i++)
                {
                    if (nodeList[i].Attributes["guid"] != null && nodeList[i].Attributes["guid"].Value == sGuid)
                    {
                        parentNode.RemoveChild(nodeList[i]);
                    }
                }

                bModify = true;
            }
        }

        private static partial class ShaderMgr
        {

            /// <summary>
            /// Can only be set inside ShaderMgr, unlike shaderSpectrum, which any code in the
            /// plugin can assign.
            /// </summary>
            public static string[] names { get; private set; }
            public static string[] displays { get; private set; }
            public static Shader[] shaders { get; private set; }
            public static Shader shaderSpectrum { get; set; }
        }
    }
}
