// Stand-in for the XNA Framework 3.1: the "screen" is text. Nothing is rasterised; each draw call
// is recorded, and after each input line the last frame drawn is printed to standard output.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework
{
    internal static class TextScreen
    {
        static List<string> building = new List<string>();
        static List<string> lastFrame = new List<string>();
        static List<string> sounds = new List<string>();
        static Dictionary<string, int> soundCounts = new Dictionary<string, int>();
        static int frameNumber;

        /// <summary>Forgets everything, for a new run of a game.</summary>
        internal static void Reset()
        {
            building.Clear(); lastFrame.Clear(); sounds.Clear(); soundCounts.Clear(); frameNumber = 0;
        }

        internal static void BeginFrame() { building.Clear(); }

        internal static void EndFrame()
        {
            List<string> swap = lastFrame; lastFrame = building; building = swap;
            frameNumber++;
        }

        static string F(float f) { return f.ToString("0.##", CultureInfo.InvariantCulture); }
        static string C(Color c) { return c.R + "," + c.G + "," + c.B + "," + c.A; }

        internal static void Sprite(string asset, float x, float y, Color color)
        {
            building.Add("sprite " + (asset ?? "(texture)") + " at " + F(x) + "," + F(y) + " colour " + C(color));
        }

        internal static void Text(string text, float x, float y, Color color)
        {
            building.Add("text \"" + (text ?? "").Replace("\r", "").Replace("\n", "\\n") + "\" at " + F(x) + "," + F(y) + " colour " + C(color));
        }

        internal static void Mesh(string model, Vector3 eye)
        {
            building.Add("model " + (model ?? "(model)") + " eye " + F(eye.X) + "," + F(eye.Y) + "," + F(eye.Z));
        }

        /// <summary>A sound effect or song started; printed once, with a count, at the next print.</summary>
        internal static void Sound(string kind, string name)
        {
            string key = kind + " " + name;
            if (!soundCounts.ContainsKey(key)) { soundCounts[key] = 0; sounds.Add(key); }
            soundCounts[key]++;
        }

        internal static void Print(TextWriter output)
        {
            output.WriteLine("== frame " + frameNumber);
            foreach (string line in lastFrame)
                output.WriteLine(line);
            foreach (string key in sounds)
                output.WriteLine(key + " x" + soundCounts[key]);
            sounds.Clear();
            soundCounts.Clear();
            output.Flush();
        }
    }
}
