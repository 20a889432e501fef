using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace PngPlacement.Tests
{
    /// <summary>A game folder in a temporary directory, and the start program run in it.</summary>
    public sealed class GameFolder : IDisposable
    {
        public const string PLUGIN = "Sybaris\\UnityInjector\\Config\\PngPlacement";
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "pngplacement-" + Guid.NewGuid().ToString("N"));
        static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;

        public GameFolder() { Directory.CreateDirectory(ImageDir); }

        public string PluginDir { get { return Path.Combine(Dir, PLUGIN); } }
        public string ImageDir { get { return Path.Combine(PluginDir, "img"); } }
        public static string Data(string name) { return Path.Combine(Path.Combine(Bin, "data"), name); }

        /// <summary>Copies a test image into the plug-in's image folder as name ("sub/a.png").</summary>
        public GameFolder Image(string data, string name = null)
        {
            string dest = Path.Combine(ImageDir, (name ?? data).Replace('/', Path.DirectorySeparatorChar));
            Directory.CreateDirectory(Path.GetDirectoryName(dest));
            File.Copy(Data(data), dest, true);
            return this;
        }

        /// <summary>Runs the start program on the script and returns what it printed.</summary>
        public string Run(params string[] script)
        {
            string file = Path.Combine(Dir, "script.txt");
            File.WriteAllText(file, string.Join("\n", script) + "\n", new UTF8Encoding(false));
            ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + Path.Combine(Bin, "PngPlacement.Example.exe") + "\" script.txt")
            {
                WorkingDirectory = Dir,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                StandardOutputEncoding = Encoding.UTF8,
            };
            using (Process p = Process.Start(psi))
            {
                var err = p.StandardError.ReadToEndAsync();
                var read = p.StandardOutput.ReadToEndAsync();
                // A script that hangs the game fails instead of hanging the tests.
                if (!p.WaitForExit(60000)) p.Kill();
                p.WaitForExit();
                string output = read.Result;
                Assert.True(p.ExitCode == 0 && err.Result == string.Empty, output + err.Result);
                Assert.DoesNotContain("\n! ", "\n" + output);
                return output;
            }
        }

        public void Dispose() { try { Directory.Delete(Dir, true); } catch (IOException) { } }

        /// <summary>The lines of the nth print (counted from 1) that a window or objects command made.</summary>
        public static string[] Print(string output, int n)
        {
            string[] parts = Regex.Split(output, "^--- ", RegexOptions.Multiline).Where(s => s.Length > 0).ToArray();
            return parts[n - 1].Split('\n').Skip(1).Where(l => l.Length > 0).ToArray();
        }

        /// <summary>The object line of a scene print whose path is exactly path.</summary>
        public static string Object(string[] print, string path)
        {
            return print.Single(l => l.StartsWith(path + " "));
        }

        /// <summary>A vector field such as pos=(1, 2, 3) of a scene print line.</summary>
        public static float[] Vec(string line, string field)
        {
            Match m = Regex.Match(line, " " + field + @"=\(([^)]*)\)");
            Assert.True(m.Success, field + " in " + line);
            return m.Groups[1].Value.Split(',').Select(s => float.Parse(s.Trim(), CultureInfo.InvariantCulture)).ToArray();
        }

        /// <summary>The first control line of a window print whose text starts with text.</summary>
        public static string Control(string[] print, string text)
        {
            return print.First(l => l.Contains(" \"" + text));
        }

        public static string Field(string line, string field)
        {
            Match m = Regex.Match(line, " " + field + @"=(\S+)");
            Assert.True(m.Success, field + " in " + line);
            return m.Groups[1].Value;
        }
    }
}
