/*
 * Keeps loaded images as parallel lists of textures, file names, thumbnails, effect-validity flags
 * and APNG objects, all addressed by the same index. It also holds two cursors, one for the png
 * selection and one for the effect selection, where -1 means nothing is selected. Getters take an
 * index, a file name matched without regard to case, or a SelectMode that picks a cursor, and all
 * of them check bounds. When the image list is empty, most getters also reset both cursors.
 * SelectNext and SelectPrev move a cursor with wraparound, filtering by the current folder in
 * folder mode and by the validity flag for effects.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using CM3D2.PngPlacement.Plugin.PNG;
using UnityEngine;
using Color = UnityEngine.Color;
using UnityInjector;
using UnityInjector.Attributes;

namespace CM3D2.PngPlacement.Plugin
{
	public partial class PngPlacement : PluginBase
	{
		private partial class ImageMgr
		{
			/// <summary>
			/// The selection loops index listImageFilename and listValidEffect with positions
			/// bounded by listImage.Count, so these lists must hold at least as many entries as
			/// listImage, in the same order.
			/// </summary>
			private List<Texture2D> listImage { get; set; }
			private List<string> listImageFilename { get; set; }
			private List<Texture2D> listImageThumb { get; set; }
			private List<bool> listValidEffect { get; set; }
			/// <summary>
			/// An entry is null when the image at that index is not an APNG, which is what IsAPNG
			/// tests.
			/// </summary>
			private List<APNG> listAPNG { get; set; }

			/// <summary>
			/// Both cursors start at -1 and return to -1 whenever a getter or selector finds
			/// listImage or listAPNG empty.
			/// </summary>
			public int iPngSel { get; private set; }
			public int iEffectSel { get; private set; }

			/// <summary>
			/// These are static, so every ImageMgr instance shares them.
			/// </summary>
			public static Texture2D texWaku { get; private set; }
			public static Texture2D texAlign { get; private set; }

			public List<string> listFolder { get; set; }
			/// <summary>
			/// When true, stepping only visits files whose name lies in sCurrentFolder, as tested
			/// in SelectNext and SelectPrev.
			/// </summary>
			public bool isFolderMode { get; set; }
			public string sCurrentFolder { get; set; }

			public ImageMgr()
			{
				listImage           = new List<Texture2D>();
				listImageFilename   = new List<string>();
				listImageThumb      = new List<Texture2D>();
				listValidEffect     = new List<bool>();
				listAPNG            = new List<APNG>();
				listFolder          = new List<string>();
				// "\root" is a marker that is compared literally. It selects files whose stored
				// name has no backslash, while any other value is used as a name prefix.
				sCurrentFolder      = @"\root";

				iPngSel             = -1;
				iEffectSel          = -1;

				// Init runs last, after every list exists, so it can fill them.
				Init();
			}

			// 全削除してから読み込みをやり直し
			public void Reload()
			{
				DeleteAll();
				Init();
			}

			// 前回選択したAPNGを返す
			public APNG GetAPNG()
			{
				return GetAPNG(iPngSel);
			}

			// 前回選択したAPNGを返す
			public APNG GetAPNG(SelectMode selmode)
			{
				// Any SelectMode other than png or effect falls back to the png cursor, as in the
				// other selmode overloads.
				switch (selmode) {
					case SelectMode.png   : return GetAPNG(iPngSel);
					case SelectMode.effect: return GetAPNG(iEffectSel);
				}
				return GetAPNG(iPngSel);
			}

			// 指定したファイル名のAPNGを返す
			public APNG GetAPNG(string sFilename)
			{
				for (int i = 0; i < listImageFilename.Count; i++) {
					// The first case-insensitive match wins, so with duplicate names later entries
					// are never returned.
					if (String.Compare(listImageFilename[i], sFilename, true) == 0) {
						return GetAPNG(i);
					}
				}
				return null;
			}

			// 指定した番号のAPNGを返す
			public APNG GetAPNG(int iNum)
			{
				// Returns null for an empty list, an out-of-range index, or a stored null, which
				// marks a still image.
				if (listAPNG.Count == 0) {
					iPngSel     = -1;
					iEffectSel  = -1;
					return null;
				} else if (iNum < 0 || listAPNG.Count <= iNum) return null;

				return listAPNG[iNum];
			}

			// 指定した番号がAPNGファイルならtrueを返す
			public bool IsAPNG()
			{
				return IsAPNG(iPngSel);
			}

			// 指定した番号がAPNGファイルならtrueを返す
			public bool IsAPNG(int iNum)
			{
				if (listAPNG.Count == 0) {
					return false;
				} else if (iNum < 0 || listAPNG.Count <= iNum) return false;

				return (listAPNG[iNum] != null);
			}

			// 前回選択した画像の参照を返す
			public Texture2D GetTexture()
			{
				return GetTexture(iPngSel);
			}

			// 指定したselmodeの前回選択した画像の参照を返す
			public Texture2D GetTexture(SelectMode selmode)
			{
				switch (selmode) {
					case SelectMode.png   : return GetTexture(iPngSel);
					case SelectMode.effect: return GetTexture(iEffectSel);
				}
				return GetTexture(iPngSel);
			}

			// 指定したファイル名の画像の参照を返す
			public Texture2D GetTexture(string sFilename)
			{
				for (int i = 0; i < listImageFilename.Count; i++) {
					if (String.Compare(listImageFilename[i], sFilename, true) == 0) {
						return GetTexture(i);
					}
				}
				return null;
			}

			// 指定した番号の画像の参照を返す
			public Texture2D GetTexture(int iNum)
			{
				// The bounds check here uses listImage, not listAPNG, so the two getters can
				// disagree if the lists differ in length.
				if (listImage.Count == 0) {
					iPngSel     = -1;
					iEffectSel  = -1;
					return null;
				} else if (iNum < 0 || listImage.Count <= iNum) return null;

				return listImage[iNum];
			}

			// 前回選択した画像のクローンを返す
			public Texture2D GetTextureClone()
			{
				return GetTextureClone(iPngSel);
			}

			// 指定したselmodeの前回選択した画像のクローンを返す
			public Texture2D GetTextureClone(SelectMode selmode)
			{
				switch (selmode) {
					case SelectMode.png   : return GetTextureClone(iPngSel);
					case SelectMode.effect: return GetTextureClone(iEffectSel);
				}
				return GetTextureClone(iPngSel);
			}

			// 指定したファイル名の画像のクローンを返す
			public Texture2D GetTextureClone(string sFilename)
			{
				for (int i = 0; i < listImageFilename.Count; i++) {
					if (String.Compare(listImageFilename[i], sFilename, true) == 0) {
						return GetTextureClone(i);
					}
				}
				return null;
			}

			// 指定した番号の画像のクローンを返す
			public Texture2D GetTextureClone(int iNum)
			{
				if (listImage.Count == 0) {
					iPngSel     = -1;
					iEffectSel  = -1;
					return null;
				} else if (iNum < 0 || listImage.Count <= iNum) return null;

				// The copy is a separate texture built from width and height only, with pixels
				// copied through Color32 and uploaded by Apply. The caller can change or destroy
				// it without touching the stored image.
				Texture2D temp = new Texture2D(listImage[iNum].width, listImage[iNum].height);
				Color32[] colors = listImage[iNum].GetPixels32();
				temp.SetPixels32(colors);
				temp.Apply();

				return temp;
			}

			// 前回選択した画像のファイル名を返す
			public string GetTextureFilename()
			{
				return GetTextureFilename(iPngSel);
			}

			// 指定したselmodeの前回選択した画像のファイル名を返す
			public string GetTextureFilename(SelectMode selmode)
			{
				switch (selmode) {
					case SelectMode.png   : return GetTextureFilename(iPngSel);
					case SelectMode.effect: return GetTextureFilename(iEffectSel);
				}
				return GetTextureFilename(iPngSel);
			}

			// 指定した番号の画像のファイル名を返す
			public string GetTextureFilename(int iNum)
			{
				if (listImage.Count == 0) {
					iPngSel     = -1;
					iEffectSel  = -1;
					// Unlike the other getters, a miss here yields String.Empty rather than null.
					return String.Empty;
				} else if (iNum < 0 || listImage.Count <= iNum) return String.Empty;

				return listImageFilename[iNum];
			}

			// 前回選択した画像サムネイルの参照を返す
			public Texture2D GetThumb()
			{
				return GetThumb(iPngSel);
			}

			// 指定したselmodeの前回選択した画像サムネイルの参照を返す
			public Texture2D GetThumb(SelectMode selmode)
			{
				switch (selmode) {
					case SelectMode.png   : return GetThumb(iPngSel);
					case SelectMode.effect: return GetThumb(iEffectSel);
				}
				return GetThumb(iPngSel);
			}

			// 指定した番号の画像サムネイルの参照を返す
			public Texture2D GetThumb(int iNum)
			{
				if (listImage.Count == 0) {
					iPngSel     = -1;
					iEffectSel  = -1;
					return null;
				} else if (iNum < 0 || listImage.Count <= iNum) return null;

				// A missing thumbnail falls back to the full-size image, so callers get null only
				// for a bad index.
				if (listImageThumb[iNum] == null) return listImage[iNum];
				return listImageThumb[iNum];
			}

			// 指定したフォルダを設定する
			public void SetFolder(int iNum)
			{
				// Out-of-range indices are ignored, which leaves the current folder unchanged.
				if (iNum < 0 || iNum >= listFolder.Count) return;
				sCurrentFolder = listFolder[iNum];
			}

			// 選択番号を次に
			public void SelectNext(SelectMode selmode)
			{
				// Without folder mode, png stepping just wraps: with 3 images, cursor 2 goes to 0,
				// and -1 goes to 0.
				if (listImage.Count == 0) {
					iPngSel     = -1;
					iEffectSel  = -1;
				} else
				switch (selmode) {
					case SelectMode.png:
						if (isFolderMode) {
							// A cursor of -1 is first set to 0, so the search begins at index 1
							// and index 0 is checked last. Example with "a.png", "sub\b.png",
							// "c.png" in root: from 0 it rejects 1 (it has a backslash) and stops
							// at 2.
							if (iPngSel < 0) iPngSel = 0;
							int iTemp = iPngSel;
							while (true) {
								if (++iPngSel >= listImage.Count) iPngSel = 0;
								if (sCurrentFolder == @"\root") {
									if (!listImageFilename[iPngSel].Contains(@"\")) {
										break;
									}
								} else {
									// This is a case-sensitive prefix test, unlike the
									// case-insensitive name lookups above.
									if (listImageFilename[iPngSel].StartsWith(sCurrentFolder)) {
										break;
									}
								}
								// The start index is checked once after a full lap. If it also
								// fails, the cursor becomes -1, which means no file matched.
								if (iTemp == iPngSel) {
									iPngSel = -1;
									break;
								}
							}
						} else {
							if (++iPngSel >= listImage.Count) iPngSel = 0;
						}
						break;
					case SelectMode.effect:
						// In both branches the effect cursor also needs listValidEffect to be true
						// at that index, not just a folder match.
						if (iEffectSel < 0) iEffectSel = 0;
						int iTemp2 = iEffectSel;
						if (isFolderMode) {
							while (true) {
								if (++iEffectSel >= listImage.Count) iEffectSel = 0;
								if (sCurrentFolder == @"\root") {
									if (!listImageFilename[iEffectSel].Contains(@"\") && listValidEffect[iEffectSel]) {
										break;
									}
								} else {
									if (listImageFilename[iEffectSel].StartsWith(sCurrentFolder) && listValidEffect[iEffectSel]) {
										break;
									}
								}
								if (iTemp2 == iEffectSel) {
									iEffectSel = -1;
									break;
								}
							}
						} else {
							// Without folder mode this skips invalid entries. If no entry is
							// valid, it returns to the start and sets -1.
							while (true) {
								if (++iEffectSel >= listImage.Count) iEffectSel = 0;
								if (listValidEffect[iEffectSel]) {
									break;
								}
								if (iTemp2 == iEffectSel) {
									iEffectSel = -1;
									break;
								}
							}
						}
						break;
				}
			}

			// 選択番号を前に
			public void SelectPrev(SelectMode selmode)
			{
				// This mirrors SelectNext, but moving down wraps to Count-1. With 3 images, cursor
				// 0 goes to 2.
				if (listImage.Count == 0) {
					iPngSel     = -1;
					iEffectSel  = -1;
				} else
				switch (selmode) {
					case SelectMode.png:
						if (isFolderMode) {
							// As in SelectNext, -1 becomes 0 first, so the backward search begins
							// at the last index.
							if (iPngSel < 0) iPngSel = 0;
							int iTemp = iPngSel;
							while (true) {
								if (--iPngSel < 0) iPngSel = listImage.Count - 1;
								if (sCurrentFolder == @"\root") {
									if (!listImageFilename[iPngSel].Contains(@"\")) {
										break;
									}
								} else {
									if (listImageFilename[iPngSel].StartsWith(sCurrentFolder)) {
										break;
									}
								}
								if (iTemp == iPngSel) {
									iPngSel = -1;
									break;
								}
							}
						} else {
							if (--iPngSel < 0) iPngSel = listImage.Count - 1;
						}
						break;
					case SelectMode.effect:
						// The effect cursor is normalised before the branch, so both loops share
						// the same start value iTemp2.
						if (iEffectSel < 0) iEffectSel = 0;
						int iTemp2 = iEffectSel;
						if (isFolderMode) {
							while (true) {
								if (--iEffectSel < 0) iEffectSel = listImage.Count - 1;
								if (sCurrentFolder == @"\root") {
									if (!listImageFilename[iEffectSel].Contains(@"\") && listValidEffect[iEffectSel]) {
										break;
									}
								} else {
									if (listImageFilename[iEffectSel].StartsWith(sCurrentFolder) && listValidEffect[iEffectSel]) {
										break;
									}
								}
								if (iTemp2 == iEffectSel) {
									iEffectSel = -1;
									break;
								}
							}
						} else {
							while (true) {
								if (--iEffectSel < 0) iEffectSel = listImage.Count - 1;
								if (listValidEffect[iEffectSel]) {
									break;
								}
								if (iTemp2 == iEffectSel) {
									iEffectSel = -1;
									break;
								}
							}
						}
						break;
				}
			}
		}

		private partial class EffectMgr
		{
			private partial class LoadData
			{
				public int          maid { get; set; }
				public Color32      color { get; set; }
				public Color32      color2 { get; set; }
				public Color32      colormid { get; set; }
				public float        colormidpos { get; set; }
				public ColorMode    colormode { get; set; }
				public bool         israndomepos { get; set; }
				public Vector3      randompos { get; set; }
				public float        randomposvel { get; set; }

				/// <summary>
				/// Properties not assigned here keep their language defaults: maid 0, colormode
				/// normal (the first ColorMode member), israndomepos false, randompos zero,
				/// colormidpos 0.
				/// </summary>
				public LoadData()
				{
					enable                      = true;
					name                        = String.Empty;
					scalel                      = 0.1f;
					scaleh                      = 0.1f;
					spread                      = 0.1f;
					angle                       = 10f;
					speedl                      = 1.0f;
					speedh                      = 1.0f;
					life                        = 1.0f;
					emissionrate                = 10f;
					emittimer1                  = 1f;
					emittimer2                  = 1f;
					renderval                   = 0.1f;
					rq                          = 3200;
					// Color.white is a UnityEngine.Color that converts implicitly to the Color32
					// property type.
					color                       = Color.white;
					color2                      = Color.white;
					colormid                    = Color.white;
					randomposvel                = 1f;
				}
			}

			/// <summary>
			/// normal is the first member and so the default value of any unset ColorMode.
			/// </summary>
			public enum   ColorMode { normal, time, random1, random2, random3 }
		}
	}
}
