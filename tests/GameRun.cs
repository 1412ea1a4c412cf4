using System;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using PenyFarthingRacer;
using Xunit;

// The game reads Console.In, writes Console.Out and shares the storage folder: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Racer.Tests
{
    /// <summary>
    /// Starts the game as `dotnet run --project src` does, fed input lines, and keeps what the
    /// text screen printed.
    /// </summary>
    class GameRun
    {
        /// <summary>The splash plays out, start is pressed on pad 1, the main menu settles.</summary>
        public const string ToMainMenu = "420\n1.Start\n60\n";

        public static readonly string StorageRoot =
            Path.Combine(Path.GetTempPath(), "racer-tests-" + Guid.NewGuid().ToString("N"));

        static GameRun()
        {
            Environment.SetEnvironmentVariable("XNA_STORAGE_ROOT", StorageRoot);
        }

        public RacerGame Game;
        public string Output;

        public GameRun(string input)
        {
            TextReader oldIn = Console.In;
            TextWriter oldOut = Console.Out;
            StringWriter output = new StringWriter();
            try
            {
                Console.SetIn(new StringReader(input));
                Console.SetOut(output);
                Game = new RacerGame();
                Game.Run();
            }
            finally
            {
                Console.SetIn(oldIn);
                Console.SetOut(oldOut);
            }
            Output = output.ToString();
        }

        public ScreenManager Screens
        {
            get { return Game.Components.OfType<ScreenManager>().Single(); }
        }

        /// <summary>The last frame printed (from its "== frame" line on).</summary>
        public string LastFrame
        {
            get { return Output.Substring(Output.LastIndexOf("== frame")); }
        }

        /// <summary>The printed frames, in order.</summary>
        public string[] Frames
        {
            get { return Output.Split(new[] { "== frame" }, StringSplitOptions.RemoveEmptyEntries); }
        }

        /// <summary>Runs the segments as one input and gives the frame printed after the last line
        /// of each (null if the game had ended before it).</summary>
        public static string[] FramesAt(out GameRun run, params string[] segments)
        {
            run = new GameRun(string.Concat(segments));
            string[] frames = run.Frames;
            string[] ends = new string[segments.Length];
            int line = 0;
            for (int i = 0; i < segments.Length; i++)
            {
                line += segments[i].Count(c => c == '\n');
                ends[i] = line <= frames.Length ? frames[line - 1] : null;
            }
            return ends;
        }

        /// <summary>FramesAt with the game paid for (the trial's limits lifted) for that run only.</summary>
        public static string[] PaidFramesAt(out GameRun run, params string[] segments)
        {
            Guide.SimulateTrialMode = false;
            try
            {
                return FramesAt(out run, segments);
            }
            finally
            {
                Guide.SimulateTrialMode = true;
            }
        }

        /// <summary>Removes the saved hot laps, so a run starts from the default board.</summary>
        public static void ClearSaves()
        {
            if (Directory.Exists(StorageRoot))
                Directory.Delete(StorageRoot, true);
        }
    }
}
