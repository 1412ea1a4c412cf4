using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework;
using PenyFarthingRacer;
using Xunit;

namespace Racer.Tests
{
    /// <summary>
    /// The rules the jobs rest on: the hot laps board, the finish line, the trial limits, the
    /// multiplayer join screen, menu moves, the save file and the height field.
    /// </summary>
    public class RuleTests
    {
        /// <summary>Main menu, Single Player, Time Trial, Lord Tumbledown, the trial box closed:
        /// the time trial track select with Tumbledown Park highlighted.</summary>
        const string ToTrackSelect = GameRun.ToMainMenu + "1.A\n60\n1.A\n60\n1.A\n60\n1.A\n30\n";

        /// <summary>Main menu, Multiplayer, pads 1 and 2 join and lock in, the trial box closed.</summary>
        const string ToMultiplayerTrackSelect =
            GameRun.ToMainMenu + "1.DPadDown\n1.A\n60\n1.A\n2.A\n1.A\n2.A\n60\n1.A\n20\n";

        const string BuyMessage = "You'll have to buy the full game to play this track";
        const string Highlighted = "colour 178,34,34,";

        /// <summary>The race HUD's lap, lap time and last lap text in a frame.</summary>
        static string Hud(string frame)
        {
            return Regex.Match(frame, "text \"(:  [^\"]*)\" at 1000,75 ").Groups[1].Value;
        }

        [Fact]
        public void HotLapsKeepFiveBestPerTrackWithNamesAndFormatThem()
        {
            // Each track's default record: its time in ms, as shown, and its holder.
            var defaults = new[] {
                Tuple.Create(84449, "01:24.449", "Lord Tumbledown"), Tuple.Create(84949, "01:24.949", "Lady Penny"),
                Tuple.Create(87049, "01:27.049", "Sweep"), Tuple.Create(84816, "01:24.816", "The Professor"),
                Tuple.Create(85882, "01:25.882", "Lady Penny"), Tuple.Create(75899, "01:15.899", "Lord Tumbledown") };
            HotLaps laps = new HotLaps();

            // All tracks first, so a track writing another's arrays shows on the boards.
            for (int track = 1; track <= 6; track++)
            {
                Assert.True(laps.submitTime(track, TimeSpan.FromMilliseconds(72000), "A")); // fifth to first
                Assert.True(laps.submitTime(track, TimeSpan.FromMilliseconds(70000), "B")); // to first
                Assert.True(laps.submitTime(track, TimeSpan.FromMilliseconds(74000), "C")); // to third
                Assert.True(laps.submitTime(track, TimeSpan.FromMilliseconds(71000), "D")); // to second
            }
            for (int track = 1; track <= 6; track++)
            {
                var d = defaults[track - 1];
                Assert.Equal(":  01:10.000\n:  01:11.000\n:  01:12.000\n:  01:14.000\n:  " + d.Item2 + "\n",
                             laps.getScoreBoardTimes(track));
                Assert.Equal("- B\n- D\n- A\n- C\n- " + d.Item3 + "\n", laps.getScoreBoardNames(track));

                // A tie with fifth place is refused; a faster time takes its place, fifth drops off.
                Assert.False(laps.submitTime(track, TimeSpan.FromMilliseconds(d.Item1), "Tie"));
                Assert.True(laps.submitTime(track, TimeSpan.FromMilliseconds(73000), "E"));
            }
            for (int track = 1; track <= 6; track++)
            {
                Assert.Equal(":  01:10.000\n:  01:11.000\n:  01:12.000\n:  01:13.000\n:  01:14.000\n",
                             laps.getScoreBoardTimes(track));
                Assert.Equal("- B\n- D\n- A\n- E\n- C\n", laps.getScoreBoardNames(track));
                Assert.Equal(":   01:10.000", laps.getRecord(track));
            }

            // Unknown tracks are refused; the record of a fresh board shows the default's fraction.
            Assert.False(laps.submitTime(0, TimeSpan.FromMilliseconds(1000), "X"));
            Assert.False(laps.submitTime(7, TimeSpan.FromMilliseconds(1000), "X"));
            Assert.Equal(":   01:24.449", new HotLaps().getRecord(1));
        }

        [Fact]
        public void FinishLineStartsTheClockBackwardsClearsItForwardsCompletesALap()
        {
            const string FullLock = "1.RightTrigger=0.5 1.LeftStickX=1 30\n";
            const string WideCircle = "1.RightTrigger=1 1.LeftStickX=0.3 60\n";
            GameRun run;
            string[] f = GameRun.FramesAt(out run,
                ToTrackSelect + "1.A\n200\n1.RightTrigger=1 150\n60\n",   // over the line forwards
                FullLock + FullLock + FullLock,                          // U-turn, not back yet
                FullLock,                                                // back over the line
                FullLock + FullLock,                                     // a second later
                FullLock,                                                // forwards over it again
                string.Concat(Enumerable.Repeat(WideCircle, 11)));       // round and over it forwards

            // The HUD: lap, lap time, last lap. Tumbledown Park; the clock starts and runs.
            Assert.Equal(":  1\\n:  00:00.033\\n:  00:00.000", Hud(f[0]));
            Assert.Equal(":  1\\n:  00:01.583\\n:  00:00.000", Hud(f[1]));
            Assert.Equal(":  1\\n:  00:00.000\\n:  00:00.000", Hud(f[2]));
            Assert.Equal(":  1\\n:  00:00.000\\n:  00:00.000", Hud(f[3]));
            // The clock restarts without a lap; the lap is timed from that restart.
            Assert.Equal(":  1\\n:  00:00.449\\n:  00:00.000", Hud(f[4]));
            Assert.Equal(":  2\\n:  00:00.699\\n:  00:10.933", Hud(f[5]));
            Assert.Single(Regex.Matches(run.Output, @"sound Sounds\\bling"));
        }

        [Fact]
        public void TrialTimeTrialOffersOnlyTheFirstTwoTracks()
        {
            // City, River Run, Island, Happy Town (each known by its board's best time) answer
            // with the buy message; then up to Hill Tops, which starts.
            string[] locked = { "01:27.049", "01:24.816", "01:25.882", "01:15.899" };
            GameRun run;
            string[] f = GameRun.FramesAt(out run, ToTrackSelect,
                "1.DPadDown\n1.DPadDown\n1.A\n20\n", "1.A\n20\n", "1.DPadDown\n1.A\n20\n", "1.A\n20\n",
                "1.DPadDown\n1.A\n20\n", "1.A\n20\n", "1.DPadDown\n1.A\n20\n", "1.A\n20\n",
                "1.DPadUp\n1.DPadUp\n1.DPadUp\n1.DPadUp\n1.A\n200\n");

            for (int i = 0; i < locked.Length; i++)
            {
                Assert.Contains(BuyMessage, f[1 + 2 * i]);
                Assert.Contains(":  " + locked[i] + "\\n", f[1 + 2 * i]);
                Assert.DoesNotContain(BuyMessage, f[2 + 2 * i]);
            }
            Assert.Contains(@"model terrain\hillTopGround", run.LastFrame);
            Assert.DoesNotContain(BuyMessage, run.LastFrame);
        }

        [Fact]
        public void TrialMultiplayerOffersOnlyTheFirstTrackAndThePaidGameOffersAll()
        {
            string[] tracks = { "Hill Tops", "City", "River Run", "Island", "Happy Town" };
            GameRun run;
            string[] segments = new[] { ToMultiplayerTrackSelect }
                .Concat(tracks.SelectMany(t => new[] { "1.DPadDown\n", "1.A\n20\n", "1.A\n20\n" })).ToArray();
            string[] f = GameRun.FramesAt(out run, segments);
            for (int i = 0; i < tracks.Length; i++)
            {
                Assert.Contains(Highlighted, f[1 + 3 * i].Split('\n').Single(l => l.Contains("\"" + tracks[i] + "\"")));
                Assert.Contains(BuyMessage, f[2 + 3 * i]);
                Assert.DoesNotContain(BuyMessage, f[3 + 3 * i]);
            }

            // Paid: no trial box, and City in time trial, then Hill Tops in multiplayer, start.
            try
            {
                f = GameRun.PaidFramesAt(out run,
                    GameRun.ToMainMenu + "1.A\n60\n1.A\n60\n1.A\n60\n",
                    "1.DPadDown\n1.DPadDown\n1.A\n200\n",
                    "1.Start\n30\n1.DPadDown\n1.A\n30\n1.A\n200\n1.DPadDown\n1.A\n60\n1.A\n2.A\n1.A\n2.A\n60\n",
                    "1.DPadDown\n1.A\n200\n");
                Assert.Contains("Fastest Laps", f[0]);
                Assert.DoesNotContain("trial game", f[0]);
                Assert.Contains(@"model terrain\cityGround", f[1]);
                Assert.Contains("Multiplayer - Select Track", f[2]);
                Assert.DoesNotContain("trial game", f[2]);
                Assert.Contains(@"model terrain\hillTopGround", f[3]);
                Assert.DoesNotContain(BuyMessage, run.Output);
            }
            finally
            {
                GameRun.ClearSaves();   // End Session saved the board
            }
        }

        [Fact]
        public void MultiplayerSelectJoinsLocksBacksOutAndNeedsTwoLockedIn()
        {
            const string Choosing = "colour 255,255,255,255";
            const string Locked = "colour 70,70,70,255";
            const string TrackSelectTitle = "Multiplayer - Select Track";
            GameRun run;
            string[] f = GameRun.FramesAt(out run, GameRun.ToMainMenu + "1.DPadDown\n1.A\n60\n",
                "1.A\n",        // 1 pad 1 joins
                "1.A\n",        // 2 pad 1 locks in: alone
                "2.A\n",        // 3 pad 2 joins: one locked, one choosing
                "2.B\n",        // 4 pad 2 out
                "2.B\n20\n",    // 5 pad 2, out and not the controlling pad: nothing
                "1.B\n",        // 6 pad 1 back to choosing
                "1.B\n",        // 7 pad 1 out
                "1.B\n60\n",    // 8 pad 1 out and controlling: the screen closes
                "1.A\n60\n1.A\n2.A\n3.A\n1.A\n2.A\n20\n",  // 9 again: 1 and 2 locked, 3 choosing
                "3.A\n20\n");   // 10 pad 3 locks in too

            Func<string, int, string> marker = (frame, pad) =>
                frame.Split('\n').FirstOrDefault(l => l.StartsWith(@"sprite Menu\marker" + pad + " "));

            Assert.Contains(Choosing, marker(f[1], 1));
            Assert.Contains(Locked, marker(f[2], 1));
            Assert.Contains(Choosing, marker(f[3], 2));
            Assert.Contains(Locked, marker(f[3], 1));
            Assert.Null(marker(f[4], 2));
            Assert.Contains("Multiplayer - Select Characters", f[5]);
            Assert.Null(marker(f[5], 2));
            Assert.Contains(Choosing, marker(f[6], 1));
            Assert.Null(marker(f[7], 1));
            Assert.Contains("Multiplayer - Select Characters", f[7]);
            Assert.Contains("text \"Main Menu\" at 426,80 ", f[8]);
            Assert.DoesNotContain("Multiplayer - Select Characters", f[8]);
            Assert.Contains(Locked, marker(f[9], 2));
            Assert.Contains(Choosing, marker(f[9], 3));
            for (int i = 1; i <= 9; i++)
                Assert.DoesNotContain(TrackSelectTitle, f[i]);
            Assert.Contains(TrackSelectTitle, f[10]);
        }

        [Fact]
        public void MenuSelectionWrapsBothWaysAndCancelGoesBack()
        {
            GameRun run;
            string[] f = GameRun.FramesAt(out run, GameRun.ToMainMenu,
                "1.DPadUp\n",       // up from Single Player
                "1.DPadDown\n",     // down from Exit Game
                "1.A\n60\n",        // Single Player
                "1.B\n60\n");       // cancel it

            Func<string, string, bool> lit = (frame, entry) =>
                frame.Split('\n').Single(l => l.StartsWith("text \"" + entry + "\"")).Contains(Highlighted);

            Assert.True(lit(f[0], "Single Player"));
            Assert.True(lit(f[1], "\\nExit Game"));
            Assert.False(lit(f[1], "Single Player"));
            Assert.True(lit(f[2], "Single Player"));
            Assert.Contains("text \"Time Trial\"", f[3]);
            Assert.Contains("text \"Main Menu\" at 426,80 ", f[4]);
            Assert.DoesNotContain("text \"Time Trial\"", f[4]);
            Assert.IsType<MainMenuScreen>(run.Screens.GetScreens().Last());
        }

        [Fact]
        public void HotLapsAreReadBackAndAnUnreadableSaveLeavesTheDefaults()
        {
            string defaultNames = new HotLaps().getScoreBoardNames(1);
            string defaultTimes = new HotLaps().getScoreBoardTimes(1);
            string file = Path.Combine(GameRun.StorageRoot, "PenyFarthingRacer", "hotlaps.xml");

            GameRun.ClearSaves();
            try
            {
                GameRun run = new GameRun(GameRun.ToMainMenu);
                Assert.Equal(defaultTimes, run.Screens.hotLaps.getScoreBoardTimes(1));

                File.WriteAllText(file, "<HotLaps><tumbledownParkTimes>not a board");
                run = new GameRun(GameRun.ToMainMenu);
                Assert.Equal(defaultTimes, run.Screens.hotLaps.getScoreBoardTimes(1));
                Assert.Equal(defaultNames, run.Screens.hotLaps.getScoreBoardNames(1));

                run.Screens.hotLaps.submitTime(3, TimeSpan.FromMilliseconds(61234), "Saver");
                run.Screens.saveTimes();
                run = new GameRun(GameRun.ToMainMenu);
                Assert.Equal(":  01:01.234\n:  01:27.049\n:  00:00.000\n:  00:00.000\n:  00:00.000\n",
                             run.Screens.hotLaps.getScoreBoardTimes(3));
                Assert.Equal("- Saver\n- Sweep\n- \n- \n- \n", run.Screens.hotLaps.getScoreBoardNames(3));
                Assert.Equal(defaultTimes, run.Screens.hotLaps.getScoreBoardTimes(1));
            }
            finally
            {
                GameRun.ClearSaves();
            }
        }

        [Fact]
        public void HeightsAreInterpolatedBetweenGridPointsAndOffTheGridIsNotOnIt()
        {
            // 3 x 3 points 10 apart, centred on the origin: x and z run from -10 to 10.
            // heights[x, z] = x + 10 z, except the middle point, raised from 11 to 19.
            float[,] heights = { { 0, 10, 20 }, { 1, 19, 21 }, { 2, 12, 22 } };
            HeightMapInfo map = new HeightMapInfo(heights, 10);

            Assert.Equal(19f, map.GetHeight(new Vector3(0, 0, 0)), 4);
            // A quarter of the way from x 0 to 1, half way from z 1 to 2:
            // lerp(lerp(10, 19, .25), lerp(20, 21, .25), .5) = lerp(12.25, 20.25, .5).
            Assert.Equal(16.25f, map.GetHeight(new Vector3(-7.5f, 0, 5)), 4);
            Assert.Equal(22f, map.GetHeight(new Vector3(10, 0, 10)), 4);
            Assert.Equal(22f, map.GetHeight(new Vector3(50, 0, 30)), 4);   // off the grid: its edge

            Assert.True(map.IsOnHeightmap(new Vector3(10, 100, -10)));
            Assert.False(map.IsOnHeightmap(new Vector3(10.5f, 0, 0)));
            Assert.False(map.IsOnHeightmap(new Vector3(-10.5f, 0, 0)));
            Assert.False(map.IsOnHeightmap(new Vector3(0, 0, 10.5f)));
            Assert.False(map.IsOnHeightmap(new Vector3(0, 0, -10.5f)));
        }
    }
}
