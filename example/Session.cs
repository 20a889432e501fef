/*
 * Drives the plug-in from a script of text commands. The constructor builds a scene with a camera
 * and two maids, adds every concrete PluginBase subclass from the plug-in's assembly to one loader
 * object, and runs a first frame. RunScript passes each line to Run, which splits it into words
 * with Split and dispatches it through Execute. Input commands set Player's mouse position,
 * buttons or keys and then advance Engine by whole frames, so the plug-in sees each press and
 * release in separate frames. Target turns words into screen points taken from literal
 * coordinates, the controls in Gui.LastFrame, or a scene object's position.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.StandIn;
using UnityInjector;

namespace PngPlacement.Example
{
    /// <summary>
    /// Does the loader's and the player's part around the plug-in: sets up a scene with the main
    /// camera and two maids, adds the plug-in as UnityInjector does, and turns typed commands into
    /// frames of keyboard and mouse input. Runs in the current folder, the game folder.
    /// </summary>
    public class Session
    {
        /// <summary>The plug-in's folder under the game folder; it keeps its images in "img".</summary>
        public static readonly string PLUGIN_DIRECTRY = "Sybaris\\UnityInjector\\Config\\PngPlacement";
        /// <summary>
        /// Receives echo text, error reports and the window and scene prints.
        /// </summary>
        readonly TextWriter output;
        readonly GameMain game;
        readonly Camera camera;

        public Session(TextWriter output)
        {
            this.output = output;
            GameObject goGame = new GameObject("GameMain");
            UnityEngine.Object.DontDestroyOnLoad(goGame);
            game = goGame.AddComponent<GameMain>();
            GameObject goCamera = new GameObject("Main Camera");
            UnityEngine.Object.DontDestroyOnLoad(goCamera);
            camera = goCamera.AddComponent<Camera>();
            game.MainCamera = goCamera.AddComponent<CameraMain>();
            // The camera stands 1.6 up and 2.5 back and looks straight ahead at head height, with
            // the maids at x -0.5 and 0.5 on the floor.
            goCamera.transform.position = new Vector3(0f, 1.6f, -2.5f);
            goCamera.transform.LookAt(new Vector3(0f, 1.6f, 0f));
            game.LoadMaid("Maid A", "maid-a", new Vector3(-0.5f, 0f, 0f));
            game.LoadMaid("Maid B", "maid-b", new Vector3(0.5f, 0f, 0f));

            // The loader puts each plug-in class of its assemblies on one object that outlives scenes.
            GameObject loader = new GameObject("UnityInjector");
            UnityEngine.Object.DontDestroyOnLoad(loader);
            // Abstract PluginBase subclasses are skipped, and every concrete one becomes a
            // component of the single loader object.
            foreach (Type t in typeof(CM3D2.PngPlacement.Plugin.PngPlacement).Assembly.GetTypes())
                if (t.IsSubclassOf(typeof(PluginBase)) && !t.IsAbstract) loader.AddComponent(t);
            Engine.Frame();
        }

        public void RunScript(TextReader input)
        {
            // Reads until ReadLine returns null at the end of the file or of standard input.
            string line;
            while ((line = input.ReadLine()) != null) Run(line);
        }

        /// <summary>Runs one command line; an unknown or malformed one is reported, not thrown.</summary>
        public void Run(string line)
        {
            List<string> a = Split(line);
            // A line is skipped when it is blank or its first word starts with '#', even if that
            // word was quoted.
            if (a.Count == 0 || a[0].StartsWith("#")) return;
            try
            {
                // Any exception from parsing or indexing, such as a missing argument, is printed
                // as "! line: message", and the script goes on with the next line.
                Execute(a);
            }
            catch (Exception e)
            {
                output.WriteLine("! " + line + ": " + e.Message);
            }
        }

        void Execute(List<string> a)
        {
            switch (a[0])
            {
                case "frames": Frames(a.Count > 1 ? int.Parse(a[1]) : 1); break;
                case "key": Player.Key(a[1]); Frames(1); break;
                case "click": Click(0, Target(a, 1)); break;
                case "rclick": Click(1, Target(a, 1)); break;
                case "hold":
                    // The last word is the frame count, so it is dropped before Target reads the
                    // target words. For "hold OK 10" the button is down for 10 frames and up in
                    // one more.
                    Player.mouse = Target(a.Take(a.Count - 1).ToList(), 1);
                    Player.Press(0);
                    Frames(int.Parse(a[a.Count - 1]));
                    Player.Release(0);
                    Frames(1);
                    break;
                case "drag": Drag(a); break;
                case "type":
                    // Sends one character per frame, turning the two characters \b into a
                    // backspace. Paste instead sends the whole text in one frame.
                    foreach (char c in string.Join(" ", a.Skip(1).ToArray()).Replace("\\b", "\b")) { Player.Type(c.ToString()); Frames(1); }
                    break;
                case "paste": Player.Type(string.Join(" ", a.Skip(1).ToArray()).Replace("\\b", "\b")); Frames(1); break;
                case "scroll":
                    // As with hold, the last word is the amount, parsed with the invariant
                    // culture.
                    Player.mouse = Target(a.Take(a.Count - 1).ToList(), 1);
                    Player.Scroll(Float(a[a.Count - 1]));
                    Frames(1);
                    break;
                case "scene": Engine.LoadLevel(int.Parse(a[1])); Frames(1); break;
                case "maid": Maid(a); break;
                case "camera":
                    // move adds an offset, at sets the position and look turns toward a point. Any
                    // other word throws, and the throw is reported by Run.
                    if (a[1] == "move") camera.transform.position += Vec(a[2]);
                    else if (a[1] == "at") camera.transform.position = Vec(a[2]);
                    else if (a[1] == "look") camera.transform.LookAt(Vec(a[2]));
                    else throw new ArgumentException("camera move|at|look x,y,z");
                    Frames(1);
                    break;
                case "gizmo":
                    foreach (GameObject go in Engine.AllObjects())
                        if (go.GetComponent<GizmoRender>() != null) go.GetComponent<GizmoRender>().Turn(Vec(a[2]));
                    Frames(1);
                    break;
                case "put":
                    // put SOURCE NAME copies a file into the plug-in's img folder, creating
                    // folders as needed and overwriting an existing file.
                    string dest = ImagePath(a[2]);
                    Directory.CreateDirectory(Path.GetDirectoryName(dest));
                    File.Copy(a[1], dest, true);
                    break;
                case "delete": File.Delete(ImagePath(a[1])); break;
                case "window": PrintWindow(a.Count > 1 ? a[1] : null); break;
                case "objects": PrintScene(a.Count > 1 ? a[1] : null); break;
                case "echo": output.WriteLine(string.Join(" ", a.Skip(1).ToArray())); break;
                default: throw new ArgumentException("unknown command");
            }
        }

        /// <summary>
        /// A count of zero or less runs no frame.
        /// </summary>
        static void Frames(int n) { for (int i = 0; i < n; i++) Engine.Frame(); }

        /// <summary>
        /// A click takes two frames: press in the first and release in the second.
        /// </summary>
        static void Click(int button, Vector2 at)
        {
            Player.mouse = at;
            Player.Press(button);
            Frames(1);
            Player.Release(button);
            Frames(1);
        }

        /// <summary>drag TARGET to X,Y [FRAMES] or drag TARGET by DX,DY [FRAMES]: press, move in steps, release.</summary>
        static void Drag(List<string> a)
        {
            // "to" is looked for first; the words before it name the target.
            int i = a.IndexOf("to") >= 0 ? a.IndexOf("to") : a.IndexOf("by");
            Vector2 from = Target(a.Take(i).ToList(), 1);
            // Appending ",0" lets a single number parse as X with Y 0.
            Vector3 v = Vec(a[i + 1] + ",0");
            Vector2 to = a[i] == "to" ? new Vector2(v.x, v.y) : new Vector2(from.x + v.x, from.y + v.y);
            // Without a step count the move takes 5 frames.
            int steps = a.Count > i + 2 ? int.Parse(a[i + 2]) : 5;
            Player.mouse = from;
            Player.Press(0);
            Frames(1);
            for (int s = 1; s <= steps; s++)
            {
                // Linear steps: from (100,100) to (200,150) in 5 steps the mouse goes to
                // (120,110), (140,120) and so on, and ends exactly on the target.
                Player.mouse = new Vector2(from.x + (to.x - from.x) * s / steps, from.y + (to.y - from.y) * s / steps);
                Frames(1);
            }
            Player.Release(0);
            Frames(1);
        }

        void Maid(List<string> a)
        {
            // The index counts into GameMain.LoadedMaids; a bad index throws and is reported.
            Maid m = game.LoadedMaids[int.Parse(a[1])];
            switch (a[2])
            {
                case "move": m.transform.position += Vec(a[3]); break;
                case "turn": m.transform.Rotate(new Vector3(0f, Float(a[3]), 0f)); break;
                case "leave": game.UnloadMaid(m); break;
                default: throw new ArgumentException("maid N move x,y,z|turn deg|leave");
            }
            Frames(1);
        }

        static string ImagePath(string name)
        {
            // Slashes in the name become the platform separator, and the path is relative to the
            // game folder. On Windows "a/b.png" becomes the plug-in folder's img\a\b.png.
            return Path.Combine(Path.Combine(PLUGIN_DIRECTRY, "img"), name.Replace('/', Path.DirectorySeparatorChar));
        }

        /// <summary>
        /// Where a command points: @X,Y is a screen point from the top-left corner, #N the control of
        /// that number in the window print, TEXT [N] the Nth control showing TEXT, after TEXT [N]
        /// the control drawn next after that one (afterK TEXT the Kth after it), and
        /// object NAME the screen point of the first object whose path holds NAME.
        /// </summary>
        static Vector2 Target(List<string> a, int i)
        {
            if (a[i].StartsWith("@"))
            {
                // The ",0" suffix lets Vec accept the X,Y pair.
                Vector3 p = Vec(a[i].Substring(1) + ",0");
                return new Vector2(p.x, p.y);
            }
            if (a[i] == "object")
            {
                // First throws when no object path holds the name.
                GameObject go = Engine.AllObjects().First(o => ObjectPath(o).Contains(a[i + 1]));
                return ScreenPoint(go.transform.position);
            }
            GuiControl c;
            // A bare "after" means one control on and "after3" means three; a non-zero value makes
            // i step past that word.
            int after = a[i].StartsWith("after") ? (a[i] == "after" ? 1 : int.Parse(a[i].Substring(5))) : 0;
            if (after > 0) i++;
            // "#" followed by a digit indexes Gui.LastFrame directly. Any other word starting with
            // "#" is matched as text.
            if (a[i].StartsWith("#") && a[i].Length > 1 && char.IsDigit(a[i][1])) c = Gui.LastFrame[int.Parse(a[i].Substring(1))];
            else
            {
                // An all-digit word after the text picks the Nth match, 1 by default. Window
                // entries never match, so "OK 2" means the second OK control.
                int n = a.Count > i + 1 && a[i + 1].All(char.IsDigit) ? int.Parse(a[i + 1]) : 1;
                c = Gui.LastFrame.Where(k => k.Text == a[i] && k.Kind != "Window").Skip(n - 1).First();
            }
            // Counts forward in drawing order from the control that was found.
            if (after > 0) c = Gui.LastFrame[Gui.LastFrame.IndexOf(c) + after];
            // The point is the centre of the control's rect.
            return new Vector2(c.Rect.x + c.Rect.width / 2, c.Rect.y + c.Rect.height / 2);
        }

        static Vector2 ScreenPoint(Vector3 world)
        {
            Vector3 s = Camera.main.WorldToScreenPoint(world);
            // WorldToScreenPoint counts y up from the bottom; flipping it gives the same top-left
            // origin as @X,Y and the GUI rects. With a height of 720 and s.y of 200 the result is
            // 520.
            return new Vector2(s.x, Screen.height - s.y);
        }

        void PrintWindow(string filter)
        {
            output.WriteLine("--- window, frame " + Engine.FrameCount);
            for (int i = 0; i < Gui.LastFrame.Count; i++)
            {
                GuiControl c = Gui.LastFrame[i];
                // The filter keeps controls whose window name equals it or contains it.
                if (filter != null && c.Window != filter && !c.Window.Contains(filter)) continue;
                StringBuilder sb = new StringBuilder();
                // Windows print flush, and their controls print two spaces further in.
                sb.Append("#").Append(i).Append(c.Kind == "Window" ? " " : "   ").Append(c.Kind);
                if (c.Text != null) sb.Append(" \"").Append(c.Text).Append("\"");
                if (c.Value != null) sb.Append(" ").Append(c.Value);
                sb.Append(" ").Append(c.Rect);
                if (!c.Enabled) sb.Append(" disabled");
                // A tint is printed only when the RGB channels are not all white; alpha is
                // ignored.
                if (c.Color.r != 1f || c.Color.g != 1f || c.Color.b != 1f) sb.Append(" tint=").Append((Color32)c.Color);
                output.WriteLine(sb.ToString());
            }
        }

        static string ObjectPath(GameObject go)
        {
            // The path joins the names from the root with "/", as in "Maid A/head".
            return go.transform.parent == null ? go.name : ObjectPath(go.transform.parent.gameObject) + "/" + go.name;
        }

        void PrintScene(string filter)
        {
            output.WriteLine("--- scene " + Engine.Level + ", frame " + Engine.FrameCount);
            foreach (GameObject go in Engine.AllObjects())
            {
                string path = ObjectPath(go);
                if (filter != null && !path.Contains(filter)) continue;
                Transform t = go.transform;
                StringBuilder sb = new StringBuilder(path);
                sb.Append(go.activeInHierarchy ? " active" : " inactive");
                sb.Append(" pos=").Append(t.position).Append(" rot=").Append(t.eulerAngles).Append(" scale=").Append(t.localScale);
                if (go.layer != 0) sb.Append(" layer=").Append(go.layer);
                Vector3 s = Camera.main.WorldToScreenPoint(t.position);
                // A screen point is printed only for positions in front of the camera, where z is
                // positive.
                if (s.z > 0) sb.Append(" screen=").Append(new Vector2(s.x, Screen.height - s.y));
                Renderer r = go.GetComponent<Renderer>();
                if (r != null && r.material != null)
                {
                    Material m = r.material;
                    sb.Append(" shader=").Append(m.shader == null ? "(none)" : m.shader.name);
                    sb.Append(" tex=").Append(m.mainTexture == null ? "(none)" : m.mainTexture.name);
                    sb.Append(" color=").Append((Color32)m.color).Append(" rq=").Append(m.renderQueue);
                    if (m.HasProperty("_Emission")) sb.Append(" emission=").Append((Color32)m.GetColor("_Emission"));
                    Texture sub = m.GetTexture("_SubTex");
                    if (sub != null) sb.Append(" sub=").Append(sub.name);
                }
                MeshFilter mf = go.GetComponent<MeshFilter>();
                // A mesh without a name prints as "(own)", followed by its vertex count.
                if (mf != null && mf.mesh != null) sb.Append(" mesh=").Append(mf.mesh.name ?? "(own)").Append("/").Append(mf.mesh.vertices.Length);
                ParticleSystem ps = go.GetComponent<ParticleSystem>();
                if (ps != null)
                {
                    ParticleSystemRenderer psr = go.GetComponent<ParticleSystemRenderer>();
                    ParticleSystem.Particle[] p = new ParticleSystem.Particle[ps.particleCount];
                    ps.GetParticles(p);
                    Vector3 centre = Vector3.zero;
                    // The centre is the mean particle position; with no particles the loop does
                    // nothing and it stays zero.
                    foreach (ParticleSystem.Particle q in p) centre += q.position * (1f / p.Length);
                    sb.Append(" particles=").Append(p.Length).Append(" centre=").Append(centre).Append(ps.isPlaying ? " playing" : " stopped").Append(" mode=").Append(psr.renderMode);
                    if (psr.renderMode == ParticleSystemRenderMode.Stretch) sb.Append(" stretch=").Append(psr.velocityScale.ToString("F3"));
                    if (psr.renderMode == ParticleSystemRenderMode.Mesh)
                    {
                        Vector3[] v = psr.mesh.vertices;
                        sb.Append(" quad=").Append((v.Max(q => q.x) - v.Min(q => q.x)).ToString("F3")).Append("x").Append((v.Max(q => q.y) - v.Min(q => q.y)).ToString("F3"));
                    }
                    // The first and last particles are described only when at least one exists.
                    if (p.Length > 0) sb.Append(" first=").Append(Describe(p[0])).Append(" last=").Append(Describe(p[p.Length - 1]));
                }
                output.WriteLine(sb.ToString());
            }
        }

        static string Describe(ParticleSystem.Particle p)
        {
            return "[size " + p.size.ToString("F3") + " color " + p.color + " velocity " + p.velocity + " pos " + p.position + " rotation " + p.rotation.ToString("F0") + "]";
        }

        /// <summary>
        /// The invariant culture makes "0.5" parse the same whatever the system locale.
        /// </summary>
        static float Float(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

        static Vector3 Vec(string s)
        {
            float[] f = s.Split(',').Select(Float).ToArray();
            // Takes two or three comma-separated parts with z defaulting to 0. A single part
            // throws.
            return new Vector3(f[0], f[1], f.Length > 2 ? f[2] : 0f);
        }

        /// <summary>Words split at spaces; "quoted text" stays one word.</summary>
        static List<string> Split(string line)
        {
            List<string> words = new List<string>();
            StringBuilder w = null;
            bool quoted = false;
            foreach (char c in line.Trim())
            {
                // A quote toggles quoting and starts a word, so "" yields an empty word and ab"c
                // d" yields "abc d".
                if (c == '"') { quoted = !quoted; if (w == null) w = new StringBuilder(); continue; }
                // Only the space character separates words; tabs stay inside a word.
                if (c == ' ' && !quoted) { if (w != null) words.Add(w.ToString()); w = null; continue; }
                (w = w ?? new StringBuilder()).Append(c);
            }
            if (w != null) words.Add(w.ToString());
            return words;
        }
    }
}
