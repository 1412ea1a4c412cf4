/*
 * Drives the whole game from its first frame with scripted input and checks the text that its
 * screen printer writes, one test per feature. Each test passes GameRun.FramesAt a list of input
 * segments. These are pad and key lines, plus bare numbers that, going by the song comment (420 +
 * 60 = 480 frames), let that many frames pass. FramesAt runs them as one game and returns the
 * frame printed at the end of each segment. The string constants chain onto one another (Menu,
 * then ToCharacterSelect, then ParkRace), so changing an early step shifts every test built on it.
 * Tests that write hot laps clear GameRun.StorageRoot, because that folder is shared by every run
 * in the process. Tests on locked tracks use PaidFramesAt, which lifts trial mode for that run
 * only.
 */
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using PenyFarthingRacer;
using Xunit;

namespace Racer.Tests
{
    /// <summary>
    /// Runs through the game from the start with input lines, one test for each thing it does.
    /// </summary>
    public class GameTests
    {
        /// <summary>
        /// Every prefix below starts here, so the later segment indices assume the three lines of
        /// GameRun.ToMainMenu come first.
        /// </summary>
        const string Menu = GameRun.ToMainMenu;

        /// <summary>Single Player, Time Trial: the character select.</summary>
        const string ToCharacterSelect = Menu + "1.A\n60\n1.A\n60\n";

        /// <summary>Lord Tumbledown, the trial box closed, Tumbledown Park: the race has loaded.</summary>
        const string ParkRace = ToCharacterSelect + "1.A\n60\n1.A\n60\n1.A\n120\n";

        /// <summary>Pads 1 and 2 join and lock in; the trial box on the track select is closed.</summary>
        const string ToMultiplayerTrackSelect = Menu + "1.DPadDown\n1.A\n60\n1.A 2.A\n1.A 2.A\n60\n1.A\n60\n";

        /// <summary>
        /// Pauses, moves down to End Session, accepts, then confirms the question; the hot-laps
        /// test relies on this path saving the board to storage.
        /// </summary>
        const string EndSession = "1.Start\n60\n1.DPadDown\n1.A\n60\n1.A\n120\n";
        /// <summary>
        /// Matched inside a printed text line, so the wording must agree with the game's exactly.
        /// </summary>
        const string BuyMessage = "You'll have to buy the full game to play this track";
        /// <summary>
        /// One line of full throttle with a light right steer held for 60 frames; LapRide and the
        /// race test repeat it 14 times (1 + 13 there) to go round and over the line twice.
        /// </summary>
        const string Circle = "1.RightTrigger=1 1.LeftStickX=0.3 60\n";

        /// <summary>From a track select with the first track highlighted, down to River Run, a water track.</summary>
        const string ToRiverRun = "1.DPadDown\n1.DPadDown\n1.DPadDown\n1.A\n200\n";

        /// <summary>From the start 100 units before the line: straight on, then a circle that
        /// crosses the line forwards (lap 1) and again about 11 s later (lap 2).</summary>
        static readonly string LapRide = "1.RightTrigger=1 150\n" + string.Concat(Enumerable.Repeat(Circle, 14));

        /// <summary>
        /// True if the screen manager's list holds any screen of type T, whatever its place in the
        /// stack.
        /// </summary>
        static bool Has<T>(GameRun run)
        {
            return run.Screens.GetScreens().OfType<T>().Any();
        }

        /// <summary>The eye of the first (or nth) model line naming the asset.</summary>
        static Vector3 Eye(string frame, string asset, int nth = 0)
        {
            // ElementAt throws when fewer than nth + 1 lines name the asset, so a model that was
            // not drawn fails the test with an exception rather than an assert message.
            string line = frame.Split('\n').Where(l => l.StartsWith("model " + asset + " eye ")).ElementAt(nth);
            // The eye is the last space-separated token, three comma-separated floats read with
            // the invariant culture so a locale with a decimal comma still parses them; "... eye
            // 1.5,-20,30" gives (1.5, -20, 30).
            float[] v = line.Substring(line.LastIndexOf(' ') + 1).Split(',')
                            .Select(s => float.Parse(s, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
            return new Vector3(v[0], v[1], v[2]);
        }

        /// <summary>A water track's frame: the ground goes into the refraction map from the eye,
        /// then into the reflection map from the eye mirrored in the water (River Run's, y -95).</summary>
        static void AssertRiverRunReflection(string frame)
        {
            // The first draw of the ground is the refraction pass and the second the reflection
            // pass, so the draw order must stay as the summary gives it.
            Vector3 eye = Eye(frame, "terrain\\riverRun2Ground"), mirrored = Eye(frame, "terrain\\riverRun2Ground", 1);
            // Mirroring in the plane y = -95 gives y' = 2 × (-95) - y = -190 - y, with X and Z
            // unchanged; an eye at y -40 gives -150. The floats are compared exactly.
            Assert.Equal(new Vector3(eye.X, -190 - eye.Y, eye.Z), mirrored);
        }

        [Fact]
        public void SplashPlaysTheLogoAndSignatureThenLeavesPressStart()
        {
            GameRun run;
            // Each segment is one line, so f[0] to f[3] are the 1st to 4th printed frames, after
            // 30, 130, 230 and 430 frames.
            string[] f = GameRun.FramesAt(out run, "30\n", "100\n", "100\n", "200\n");

            Assert.Contains("sprite lorbeVex\\0001 ", f[0]);
            Assert.Contains("sound lorbeVex\\lorbeVexSig x1", f[0]);
            Assert.Contains("sprite lorbeVex\\0017 ", f[1]);
            Assert.Contains("sprite lorbeVex\\0026 ", f[2]);
            Assert.DoesNotContain("Press Start", f[2]);
            Assert.Contains("text \"Press Start\"", f[3]);
            Assert.DoesNotContain("lorbeVex", f[3]);
            // Splitting on the name and subtracting one counts its occurrences in the whole
            // output, so the signature sound is started exactly once over the splash.
            Assert.Equal(1, run.Output.Split(new[] { "lorbeVexSig" }, System.StringSplitOptions.None).Length - 1);
        }

        [Fact]
        public void PressStartRecordsThePadOpensTheMenuAndPlaysTheSongs()
        {
            GameRun run;
            // Pad 2 presses Start. Pad 1's DPadDown must then leave the menu unchanged, while pad
            // 2's moves it.
            string[] f = GameRun.FramesAt(out run, "420\n2.Start\n60\n", "1.DPadDown\n", "2.DPadDown\n", "300\n", "180\n");

            Assert.Equal(PlayerIndex.Two, run.Screens.ActiveController);
            Assert.Equal("Player Two", run.Screens.playerName);
            // The colour 178,34,34,255 marks the highlighted entry (RuleTests calls it
            // Highlighted); 100,150 is the first menu row.
            Assert.Contains("text \"Single Player\" at 100,150 colour 178,34,34,255", f[0]);
            Assert.Contains("song Sounds\\Five Card Shuffle", run.Output);
            Assert.Contains("text \"Music:\\nKevin MacLeod\\nFive Card Shuffle\"", f[0]);
            // Only the pad that pressed start moves the menu.
            Assert.Contains("text \"Single Player\" at 100,150 colour 178,34,34,255", f[1]);
            Assert.Contains("text \"Multiplayer\" at 100,182 colour 178,34,34,255", f[2]);
            // The first song lasts 8 s (480 frames), then the next one starts with its panel.
            Assert.DoesNotContain("Hand Trolley", run.Output.Substring(0, run.Output.IndexOf(f[3])));
            Assert.Contains("song Sounds\\Hand Trolley x1", f[4]);
            Assert.Contains("text \"Music:\\nKevin MacLeod\\nHand Trolley\"", f[4]);
        }

        [Fact]
        public void MainMenuOpensControlsAndCreditsAndFallsBackToPressStart()
        {
            GameRun run;
            // Down twice then A opens Controls; B returns; down once then A opens Credits; A and
            // then B leave the main menu for Press Start.
            string[] f = GameRun.FramesAt(out run, Menu, "1.DPadDown\n1.DPadDown\n1.A\n60\n", "1.B\n60\n",
                             "1.DPadDown\n1.A\n60\n", "1.A\n60\n", "1.B\n60\n");

            // The Credits and Exit Game texts begin with a newline, printed escaped as \n, so the
            // expected text includes it.
            foreach (string entry in new[] { "Single Player", "Multiplayer", "Controls", "\\nCredits", "\\nExit Game" })
                Assert.Contains("text \"" + entry + "\" at 100,", f[0]);
            Assert.Contains("text \"In Races:", f[1]);
            Assert.DoesNotContain("Single Player", f[1]);
            Assert.Contains("text \"Single Player\"", f[2]);
            Assert.DoesNotContain("In Races:", f[2]);
            Assert.Contains("text \"Music by Kevin MacLeod", f[3]);
            Assert.DoesNotContain("Single Player", f[3]);
            Assert.Contains("text \"Single Player\"", f[4]);
            Assert.DoesNotContain("Music by", f[4]);
            Assert.Contains("text \"Press Start\"", f[5]);
            Assert.DoesNotContain("Single Player", f[5]);
            // Backing out of the main menu removes it from the stack rather than hiding it under
            // Press Start.
            Assert.True(Has<PressStartScreen>(run));
            Assert.False(Has<MainMenuScreen>(run));
        }

        [Fact]
        public void ExitGameAsksThenCancelReturnsAndAcceptEnds()
        {
            GameRun run;
            // Four downs from Single Player reach the fifth entry, Exit Game.
            string[] f = GameRun.FramesAt(out run, Menu, "1.DPadDown\n1.DPadDown\n1.DPadDown\n1.DPadDown\n1.A\n60\n",
                             "1.B\n60\n", "1.A\n60\n", "1.A\n", "1000\n");

            Assert.Contains("text \"Exit game?", f[1]);
            Assert.DoesNotContain("Exit game?", f[2]);
            // Rows are 32 apart from 150 (Multiplayer is at 182), so the fifth row is at 150 + 4 ×
            // 32 = 278, lit again after cancelling.
            Assert.Contains("text \"\\nExit Game\" at 100,278 colour 178,34,34,255", f[2]);
            Assert.Contains("text \"Exit game?", f[3]);
            Assert.NotNull(f[4]);
            // The lone accept still printed f[4]; no frame followed for the 1000 line, so FramesAt
            // returns null because the line count passed the number of frames.
            Assert.Null(f[5]);   // the game ended before reading the last line
        }

        [Fact]
        public void TimeTrialSelectsRacerAndTrackWithWrapPreviewAndBoard()
        {
            GameRun run;
            // Left from Lord Tumbledown wraps to Sweep, the last one at x 780; a second left
            // reaches the Professor at 560, and that choice is then locked in.
            string[] f = GameRun.FramesAt(out run, ToCharacterSelect, "1.DPadLeft\n", "1.DPadLeft\n", "1.A\n60\n1.A\n60\n",
                             "1.DPadUp\n", "1.DPadDown\n", "1.DPadDown\n1.A\n150\n");

            Assert.Contains("sprite Menu\\selectLord at 120,110 colour 255,255,255,255", f[0]);
            Assert.Contains("sprite Menu\\selectSweep at 780,110 colour 255,255,255,255", f[1]);
            Assert.Contains("sprite Menu\\selectLord at 120,110 colour 70,70,70,255", f[1]);
            Assert.Contains("sprite Menu\\selectProf at 560,110 colour 255,255,255,255", f[2]);
            Assert.Contains("text \"Tumbledown Park\" at 430,190 colour 178,34,34,255", f[3]);
            Assert.Contains("sprite Menu\\preview1 ", f[3]);
            Assert.Contains("text \"Happy Town\" at 430,350 colour 178,34,34,255", f[4]);
            Assert.Contains("sprite Menu\\preview6 ", f[4]);
            // DPadUp from Tumbledown Park wraps to Happy Town, the sixth track, whose board shows
            // its default record.
            Assert.Contains("text \":  01:15.899\\n", f[4]);
            Assert.Contains("sprite Menu\\preview1 ", f[5]);
            Assert.Contains("text \":  01:24.449\\n", f[5]);
            Assert.Contains("model Characters\\Prof eye", f[6]);
            // Down from Tumbledown Park to Hill Tops, then A: the race loads with the Professor on
            // the hill-top ground.
            Assert.Contains("model terrain\\hillTopGround eye", f[6]);
            Assert.True(Has<GameplayScreen>(run));
        }

        [Fact]
        public void RaceCountsLapsSubmitsThemAndBrakes()
        {
            GameRun run;
            // The straight 150-frame ride reaches the line, one circle crosses it (lap 1), 13 more
            // cross it again, then braking for 120 + 60 frames and one more still second.
            string[] f = GameRun.FramesAt(out run, ParkRace, "1.RightTrigger=1 150\n", Circle,
                             string.Concat(Enumerable.Repeat(Circle, 13)), "1.LeftTrigger=1 120\n60\n", "60\n");

            // The HUD text reads lap, current lap time, last lap; all zero before the line is
            // crossed.
            Assert.Contains("text \":  0\\n:  00:00.000\\n:  00:00.000\" at 1000,75", f[1]);
            // The first forward crossing starts the clock (lap 1).
            Assert.Contains("text \":  1\\n:  00:00.166\\n:  00:00.000\" at 1000,75", f[2]);
            // Lap 2 falls somewhere inside the 13-circle segment, so the whole output is searched
            // for its first frame.
            string lap2 = run.Frames.First(x => x.Contains("text \":  2\\n"));
            Assert.Contains(":  00:11.033\" at 1000,75", lap2);            // last lap
            Assert.Contains("text \":  00:11.033\" at 1000,190", lap2);     // best time
            Assert.Contains("sound Sounds\\bling x1", lap2);
            // The 11.033 lap goes above the default 01:24.449, and the driver is named after the
            // active pad.
            Assert.StartsWith("- Player One\n- Lord Tumbledown", run.Screens.hotLaps.getScoreBoardNames(1));
            Assert.StartsWith(":  00:11.033\n:  01:24.449", run.Screens.hotLaps.getScoreBoardTimes(1));
            // Braked to a stop: the map marker stays put and the pedals are quiet.
            string marker = f[4].Split('\n').First(l => l.StartsWith("sprite Maps\\marker"));
            Assert.Contains(marker, f[5]);
            Assert.DoesNotContain("cycle2", f[5]);

            // Over the line forwards, then round and back over it facing backwards: the clock
            // stops and clears.
            f = GameRun.FramesAt(out run, ParkRace, "1.RightTrigger=1 260\n", "1.RightTrigger=1 1.LeftStickX=1 110\n1.RightTrigger=1 120\n");
            Assert.Contains("text \":  1\\n:  00:00.999\\n", f[1]);
            Assert.Contains("text \":  1\\n:  00:00.000\\n", f[2]);

            // River Run is locked in trial mode, so this run is paid; the added A picks Lord
            // Tumbledown before ToRiverRun picks the track.
            f = GameRun.PaidFramesAt(out run, ToCharacterSelect + "1.A\n60\n", ToRiverRun);
            AssertRiverRunReflection(f[1]);
        }

        [Fact]
        public void PauseResumesOrEndsTheSessionSavingTheLaps()
        {
            // Clearing first means the files found below can only have come from this run's End
            // Session.
            GameRun.ClearSaves();
            GameRun run;
            string[] f = GameRun.FramesAt(out run, ParkRace, "1.RightTrigger=1 260\n", "1.Start\n60\n", "120\n", "1.A\n60\n",
                             "1.Start\n60\n1.DPadDown\n1.A\n60\n", "1.A\n120\n");

            Assert.Contains("text \"Resume Game\"", f[2]);
            Assert.Contains("text \"End Session\"", f[2]);
            // The white HUD line at 1000,75 holds the lap clock; if it is identical a frame later,
            // time stood still.
            string clock = f[2].Split('\n').First(l => l.EndsWith("at 1000,75 colour 255,255,255,255"));
            Assert.Contains(clock, f[3]);                       // paused: the lap clock holds
            Assert.DoesNotContain("Resume Game", f[4]);
            Assert.DoesNotContain(clock, f[4]);                 // resumed: it runs again
            Assert.Contains("text \"Are you sure you want to end this session?", f[5]);
            Assert.Contains("text \"Single Player\"", f[6]);
            Assert.True(Has<MainMenuScreen>(run));
            Assert.False(Has<GameplayScreen>(run));
            // End Session wrote at least one file under the shared storage folder.
            Assert.NotEmpty(Directory.GetFiles(GameRun.StorageRoot, "*", SearchOption.AllDirectories));

            // Escape pauses the track viewer too.
            f = GameRun.FramesAt(out run, Menu, "1.A\n60\n1.DPadDown\n1.A\n60\n1.A\n150\n", "Escape\n60\n");
            Assert.Contains("text \"Resume Game\"", f[2]);
            Assert.Contains("text \"End Session\"", f[2]);
        }

        [Fact]
        public void HotLapsSavedInOneRunAreOnTheBoardOfTheNext()
        {
            // The board persists in StorageRoot across GameRun instances, so it is cleared before
            // and after the test.
            GameRun.ClearSaves();
            try
            {
                GameRun first;
                // EndSession after the laps is what writes them; without it the next run would see
                // the default board.
                GameRun.FramesAt(out first, ParkRace, LapRide, EndSession);
                Assert.StartsWith("- Player One", first.Screens.hotLaps.getScoreBoardNames(1));

                GameRun next;
                // A new RacerGame reads the saved board at start-up; f[1] is the track select
                // showing Tumbledown Park's board.
                string[] f = GameRun.FramesAt(out next, ToCharacterSelect, "1.A\n60\n1.A\n60\n");
                Assert.StartsWith("- Player One\n- Lord Tumbledown", next.Screens.hotLaps.getScoreBoardNames(1));
                Assert.Contains("text \":  00:11.033\\n:  01:24.449\\n", f[1]);
                Assert.Contains("text \"- Player One\\n- Lord Tumbledown\\n", f[1]);
            }
            finally
            {
                GameRun.ClearSaves();   // the next tests start from the default board
            }
        }

        [Fact]
        public void TrialLimitsTracksAndShowsTheTrialText()
        {
            GameRun run;
            // Two downs reach City; A answers with the buy message, and the further A with 150
            // frames still leaves City highlighted with no race.
            string[] f = GameRun.FramesAt(out run, ToCharacterSelect, "1.A\n60\n1.A\n60\n1.DPadDown\n1.DPadDown\n1.A\n60\n", "1.A\n150\n");

            Assert.Contains("Trial Mode - Limitations :", run.Frames[2]);
            Assert.Contains("Please sign in with an account which can purchase", run.Frames[2]);
            Assert.DoesNotContain("Press 'X' to buy", run.Output);
            Assert.Contains("text \"" + BuyMessage + "\"", f[1]);
            Assert.Contains("text \"City\" at 430,254 colour 178,34,34,255", f[2]);
            Assert.DoesNotContain("cityGround", run.Output);
            Assert.False(Has<GameplayScreen>(run));

            // In multiplayer trial, one down to Hill Tops is already locked.
            f = GameRun.FramesAt(out run, ToMultiplayerTrackSelect, "1.DPadDown\n1.A\n60\n", "1.A\n150\n");
            Assert.Contains("text \"" + BuyMessage + "\"", f[1]);
            Assert.Contains("text \"Multiplayer - Select Track\"", f[2]);
            // No player's lap line was ever printed, so no multiplayer race began.
            Assert.DoesNotContain("Lap  0 / 3", run.Output);
            Assert.False(Has<TwoPlayerGameplayScreen>(run));
        }

        [Fact]
        public void TrackViewerMovesTheEyeAboveTheGroundInsideTheMap()
        {
            const string Ground = "terrain\\stBernardsParkGround";
            GameRun run;
            // In turn: no input; stick forward; forward with the shoulder; right trigger; left
            // trigger; then two long diagonal holds towards opposite corners.
            string[] f = GameRun.FramesAt(out run, Menu, "1.A\n60\n1.DPadDown\n1.A\n60\n1.A\n150\n", "1.LeftStickY=1 60\n",
                             "1.LeftStickY=1 1.LeftShoulder 60\n", "1.RightTrigger=1 60\n", "1.LeftTrigger=1 200\n",
                             "1.LeftStickY=1 1.LeftStickX=-1 1.LeftShoulder 1.LeftTrigger=1 2000\n",
                             "1.LeftStickY=-1 1.LeftStickX=1 1.LeftShoulder 1.RightTrigger=1 3000\n");

            Vector3 start = Eye(f[1], Ground), moved = Eye(f[2], Ground), fast = Eye(f[3], Ground), raised = Eye(f[4], Ground);
            // 60 frames of full stick must move the eye more than 100 units without changing its
            // height.
            float step = Vector3.Distance(start, moved);
            Assert.True(step > 100, "the stick did not move the eye");
            Assert.Equal(moved.Y, start.Y);
            // Doubled speed over the same 60 frames gives twice the distance, to one decimal
            // place.
            Assert.Equal(2 * step, Vector3.Distance(moved, fast), 1);     // the left shoulder doubles the speed
            Assert.True(raised.Y > fast.Y + 100);
            // Raising changes only Y; X and Z stay where the fast move left them.
            Assert.Equal(new Vector2(fast.X, fast.Z), new Vector2(raised.X, raised.Z));
            for (int i = 5; i <= 7; i++)
            {
                Vector3 eye = Eye(f[i], Ground);
                // Even after 2000 or 3000 frames held, the eye stays above y -53 and within ±1275
                // on X and Z.
                Assert.True(eye.Y > -53, "below the ground: " + eye);
                Assert.True(System.Math.Abs(eye.X) <= 1275 && System.Math.Abs(eye.Z) <= 1275, "off the map: " + eye);
            }
            Vector3 corner = Eye(f[6], Ground), other = Eye(f[7], Ground);
            // The two holds end near opposite corners, beyond ±1000 on both axes.
            Assert.True(corner.X < -1000 && corner.Z < -1000 && other.X > 1000 && other.Z > 1000);

            f = GameRun.FramesAt(out run, Menu, "1.A\n60\n1.DPadDown\n1.A\n60\n" + ToRiverRun, "1.LeftStickY=1 60\n");
            AssertRiverRunReflection(f[1]);
            AssertRiverRunReflection(f[2]);
        }

        [Fact]
        public void MultiplayerRaceCountsDownLapsRanksAndReturnsToTheMenus()
        {
            string both = "1.RightTrigger=1 1.LeftStickX=0.3 2.RightTrigger=1 2.LeftStickX=0.3 60\n";
            GameRun run;
            // The segments are: join, with pad 2 moving to the Professor; track select; start; two
            // countdown steps; straight; 36 circles; 120 frames of waiting; 300 more; then A.
            string[] f = GameRun.FramesAt(out run, Menu, "1.DPadDown\n1.A\n60\n1.A 2.A\n2.DPadRight\n1.A 2.A\n60\n", "1.A\n60\n",
                             "1.A\n100\n", "60\n", "60\n", "1.RightTrigger=1 2.RightTrigger=1 150\n",
                             string.Concat(Enumerable.Repeat(both, 36)), "120\n", "300\n", "1.A\n200\n");

            Assert.Contains("text \"Multiplayer - Select Track\"", f[1]);
            Assert.Contains("text \"Player One  -  Lap  0 / 3\"", f[3]);
            Assert.Contains("text \"Player Two  -  Lap  0 / 3\"", f[3]);
            // The countdown shows 3, 2, 1 at 150,10, one digit in each 60-frame segment.
            Assert.Contains("text \"3\" at 150,10", f[3]);
            Assert.Contains("model Characters\\pennyfarthing3J eye", f[3]);   // pad 1 kept Lord Tumbledown,
            Assert.Contains("model Characters\\Prof eye", f[3]);              // pad 2 moved on to the Professor
            Assert.DoesNotContain("LadyPenny2", f[3]);
            Assert.Contains("text \"2\" at 150,10", f[4]);
            Assert.Contains("text \"1\" at 150,10", f[5]);
            string[] frames = run.Frames;
            // FindIndex returns the first frame showing each lap, or -1; the assert needs all
            // three found and in rising order.
            int[] laps = Enumerable.Range(1, 3)
                .Select(n => System.Array.FindIndex(frames, x => x.Contains("text \"Player One  -  Lap  " + n + " / 3\""))).ToArray();
            Assert.True(laps[0] > 0 && laps[1] > laps[0] && laps[2] > laps[1], string.Join(",", laps));
            // "1st" first appears only after Player One's third lap is shown, and on that same
            // frame lap 3 / 3 is still shown.
            int first = System.Array.FindIndex(frames, x => x.Contains("text \"1st\""));
            Assert.True(first > laps[2]);
            Assert.Contains("text \"Player One  -  Lap  3 / 3\"", frames[first]);
            Assert.Contains("text \"1st\"", f[8]);          // the race stays on a while after the finish
            Assert.Contains("text \"2nd\"", f[8]);
            Assert.Contains("text \"Multiplayer - Select Track\"", f[9]);
            Assert.DoesNotContain("Lap  ", f[9]);
            // The same two racers start again from there.
            Assert.Contains("text \"Player Two  -  Lap  0 / 3\"", f[10]);
            Assert.Contains("model Characters\\Prof eye", f[10]);

            // Two, three and four pads on River Run: the split-screen races draw its reflection too,
            // and the right stick held in the countdown leaves the chase camera at its height.
            for (int pads = 2; pads <= 4; pads++)
            {
                // With three pads this gives "1.A 2.A 3.A": used twice, once to join and once to
                // lock in.
                string join = string.Join(" ", Enumerable.Range(1, pads).Select(p => p + ".A")) + "\n";
                f = GameRun.PaidFramesAt(out run, Menu + "1.DPadDown\n1.A\n60\n" + join + join + "60\n", ToRiverRun, "1.RightStickX=1 30\n");
                // The array is indexed by the pad count, so for 3 pads it checks "Player Three",
                // the last to join.
                Assert.Contains("text \"Player " + new[] { "", "One", "Two", "Three", "Four" }[pads] + "  -  Lap  0 / 3\"", f[1]);
                AssertRiverRunReflection(f[1]);
                Assert.Contains("text \"1\" at 150,10", f[2]);
                // Holding the right stick through the countdown leaves the eye's height equal to
                // one decimal place.
                Assert.Equal(Eye(f[1], "terrain\\riverRun2Ground").Y, Eye(f[2], "terrain\\riverRun2Ground").Y, 1);
            }
        }
    }
}
