/*
 * Runs a four-player split-screen race. The constructor takes the track name, the controller for
 * each slot and each rider's model name, and LoadContent turns the track name into a finish line,
 * a starting grid, heightmaps, four quarter-screen viewports and the render targets for water and
 * sketch effects. Update runs a countdown; then, for each rider, it smooths stick input, steers,
 * accelerates, moves against the heightmaps, applies gravity, records a position history and
 * counts laps at the finish line, and finally places four chase cameras. Draw turns those camera
 * positions into the view and projection matrices that drawPart, drawPartArtyFarty, DrawWater and
 * CreatePlane read, so Draw must set them before any of those helpers run. Nearly all per-rider
 * state is an array indexed by slot 0 to 3, and the slot also picks the viewport, the HUD corner
 * and the grid place.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using SkinnedModel;
using System.Xml.Serialization;
#endregion

namespace PenyFarthingRacer
{
    /// <summary>
    /// This screen implements the four-player split-screen race.
    /// </summary>
    class FourPlayerGameplayScreen : GameScreen
    {
        #region Fields

        /// <summary>
        /// numPlayers sizes every per-rider array at four, but the camera blocks in Update, the
        /// minimap markers and the HUD text are written out for slots 0 to 3 by hand, so a
        /// different count needs those changed as well.
        /// </summary>
        const int numPlayers = 4;
        ContentManager content;

        /// <summary>
        /// State 5 is set once the third rider finishes; racing carries on in it while stateCounter
        /// counts to 360 before the menus are loaded.
        /// </summary>
        int state = 0;  // 0 for players, 1-3 for countdown, 4 for racing

        /// <summary>
        /// In states 0 to 3 stateCounter climbs to 60 and resets as state advances, it stays 0
        /// through state 4, and in state 5 it counts up from 0 toward 360.
        /// </summary>
        int stateCounter = 0;

        SpriteFont gameFont;

        string trackName;
        int trackNumber = 0;

        Model track;
        Model terrain;
        Model bumpers;
        Model scenery;
        /// <summary>
        /// trackHeightMapInfo is the road surface and terrainHeightMapInfo the ground; a rider is
        /// on the road where the road is higher than the ground. The two passability maps come from
        /// the building and scenery models, and a point counts as open only where the ground or
        /// road there is above both of them.
        /// </summary>
        HeightMapInfo trackHeightMapInfo;
        HeightMapInfo terrainHeightMapInfo;
        HeightMapInfo passabilityHeightMapInfo1;
        HeightMapInfo passabilityHeightMapInfo2;

        Model skyDome;
        Texture2D chalkBoard;

        float skyDomeRot = 0f;

        // race stuff
        TimeSpan[] lapTime = new TimeSpan[numPlayers];
        TimeSpan[] bestTime = new TimeSpan[numPlayers];
        TimeSpan[] lastLapTime = new TimeSpan[numPlayers];
        /// <summary>
        /// 166666 ticks is about 16.67 ms, one sixtieth of a second; a running lap clock adds this
        /// fixed amount on each Update rather than the real elapsed time.
        /// </summary>
        TimeSpan frameTime = new TimeSpan(166666);

        /// <summary>
        /// clockTicking[i] is set when rider i crosses the line going forward and cleared by a
        /// backward crossing. While it is false, lapTime[i] stands still, and the next forward
        /// crossing restarts timing without counting a lap, except the first crossing, which takes
        /// lap from 0 to 1.
        /// </summary>
        bool[] clockTicking = new bool[numPlayers];
        bool[] lineCrossed = new bool[numPlayers];


        Texture2D map;
        Texture2D marker;
        Texture2D finishLineTEX;
        /// <summary>
        /// mapTangle is the 300-pixel minimap square, centred in LoadContent on the corner where
        /// the four viewports meet.
        /// </summary>
        Rectangle mapTangle;
        SpriteFont bigFont;
        /// <summary>
        /// Colours are chosen from the controller index each slot was given, not from the slot
        /// number, so a colour follows its gamepad.
        /// </summary>
        Color[] playerColours = new Color[numPlayers];
        /// <summary>
        /// Both come from the track name. The rotation uses the same convention as racerBearing,
        /// where a bearing b points along (sin b, 0, cos b) in radians.
        /// </summary>
        Vector3 FinishLinePos = new Vector3();
        float FinishLineRot = 0;
        Model FinishLine;
        /// <summary>
        /// The two posts are the ends of the finish line, 50 units either side of FinishLinePos
        /// across the direction of travel; CheckWhichSidePointIsOn uses only their X and Z.
        /// </summary>
        Vector3 FinishLinePost1;
        Vector3 FinishLinePost2;
        /// <summary>
        /// lap[i] goes from 0 to 1 on the first forward crossing, rises once per timed lap and is
        /// held at the race's lap count after the rider finishes.
        /// </summary>
        int[] lap = new int[numPlayers];
        SoundEffect peddle;

        /// <summary>
        /// The constructor replaces PIs and racerModelName with the caller's arrays, so these
        /// preallocated arrays are dropped.
        /// </summary>
        PlayerIndex[] PIs = new PlayerIndex[numPlayers];
        string[] racerModelName = new string[numPlayers];
        Model[] racer = new Model[numPlayers];
        AnimationPlayer[] racerAnimationPlayer = new AnimationPlayer[numPlayers];
        SkinningData[] racerSkinningData = new SkinningData[numPlayers];
        /// <summary>
        /// Each inner array is sized from the model's bind pose in LoadContent and is refilled from
        /// the animation player on each racing update before the steering bones are turned.
        /// </summary>
        Matrix[][] racerBoneTransforms = new Matrix[numPlayers][];
        Vector3[] racerPos = new Vector3[numPlayers];
        /// <summary>
        /// The wrap in Update keeps racerBearing within 0 to 2π radians; a bearing of 0 faces +Z
        /// and π/2 faces +X.
        /// </summary>
        float[] racerBearing = new float[numPlayers];
        /// <summary>
        /// racerSpeed is clamped to the range -3 to maxSpeed. Position moves by speed × 0.1 per
        /// update, so at a top speed of 20 a rider covers 2 units per update when both axis steps
        /// succeed.
        /// </summary>
        float[] racerSpeed = new float[numPlayers];
        float[] racerAcceleration = new float[numPlayers];
        /// <summary>
        /// maxSpeed caps forward speed and also scales the turn rate, the lean and the fading of
        /// acceleration.
        /// </summary>
        float maxSpeed = 20;
        /// <summary>
        /// Above this speed, a rider who is off the road gets a fixed acceleration of -2 and loses
        /// 0.2 speed per update until it is back at or under 8.
        /// </summary>
        int offRoadMaxSpeed = 8;
        /// <summary>
        /// Both flags are worked out in the gravity step of a racing update and are read by the
        /// next update's speed cap and movement branch.
        /// </summary>
        bool[] racerOffRoad = new bool[numPlayers];
        bool[] racerAirbourn = new bool[numPlayers];
        /// <summary>
        /// The zoom divides the field of view; HandleInput steps it through 1, 1.6 and 2.2 and then
        /// back to 1.
        /// </summary>
        float[] racerCameraZoom = new float[] { 1f, 1f, 1f, 1f };
        /// <summary>
        /// Counts the updates in which both the X and Z steps failed; above 10, a 4-unit push along
        /// the bearing is tried.
        /// </summary>
        int[] racerStuckCounter = new int[numPlayers];
        /// <summary>
        /// A ring of each rider's last 10 positions. Each position is written at
        /// momentumTrackIndex, which then advances and wraps, and the airborne step and the
        /// finish-line test read earlier slots from it.
        /// </summary>
        Vector3[,] racerMomentumTracker = new Vector3[numPlayers, momentumFramesToTrack];
        int[] momentumTrackIndex = new int[numPlayers];
        /// <summary>
        /// finished[i] stays 0 while rider i is racing and then holds the place that nextFinisher
        /// handed out, in finishing order.
        /// </summary>
        int[] finished = new int[numPlayers];
        /// <summary>
        /// nextFinisher starts at 1 and rises by one for each finisher; reaching numPlayers
        /// switches state to 5.
        /// </summary>
        int nextFinisher = 1;
        /// <summary>
        /// One counter shared by all four riders: each rider adds a quarter of its speed,
        /// truncated, on each update, and the pedal sound plays when the sum passes peddleMax.
        /// </summary>
        int peddleTimer = 0;
        int peddleMax = 40;


        const int momentumFramesToTrack = 10;
        /// <summary>
        /// Write positions into each rider's stick rings. Each ring keeps the last 20 readings, and
        /// the ring's mean is the smoothed input used for steering and for the camera.
        /// </summary>
        int[] trackerFrame = new int[numPlayers];
        int[] trackerFrameRIGHT = new int[numPlayers];
        const int framesToTrack = 20;
        const int framesToTrackRIGHT = 20;
        /// <summary>
        /// The rings stay at zero through the countdown, so a stick held fully over from the start
        /// needs 20 updates to reach its full average; after 5 updates at 1.0 the average is 5 / 20
        /// = 0.25.
        /// </summary>
        float[,] stickTrackerLeftX = new float[numPlayers, framesToTrack];
        float[,] stickTrackerRightX = new float[numPlayers, framesToTrackRIGHT];
        float[,] stickTrackerRightY = new float[numPlayers, framesToTrackRIGHT];
        float[] avgStickLeftX = new float[numPlayers];
        float[] avgStickRightX = new float[numPlayers];
        float[] avgStickRightY = new float[numPlayers];

        /// <summary>
        /// A ring of each camera's last 10 height targets; averageHeight[i] is its mean and becomes
        /// that camera's height above its rider.
        /// </summary>
        const int framesToTrackHeight = 10;
        int[] trackerFrameHeight = new int[numPlayers];
        float[,] frameTrackerHeight = new float[numPlayers, framesToTrackHeight];
        float[] averageHeight = new float[numPlayers];
        int[] zoom = new int[numPlayers];
        Vector3[] cameraPos = new Vector3[numPlayers];
        /// <summary>
        /// cameraAnchor lags behind its rider and cameraTrailPos is a point 50 units behind it; the
        /// camera sits halfway between the two unless the right stick moves it.
        /// </summary>
        Vector3[] cameraAnchor = new Vector3[numPlayers];
        Vector3[] cameraTrailPos = new Vector3[numPlayers];
        /// <summary>
        /// The unit direction from rider to camera, set while that rider's right stick is off
        /// centre.
        /// </summary>
        Vector3[] offset = new Vector3[numPlayers];
        Vector3[] cameraLookAt = new Vector3[numPlayers];
        float[] cameraBearing = new float[numPlayers];
        float[] cameraPitch = new float[numPlayers];
        /// <summary>
        /// The cameras aim this far above the rider's position, and a camera is kept at least half
        /// of it above its rider.
        /// </summary>
        float playerHeight = 10;

        Viewport fullViewport;
        /// <summary>
        /// The four quarter-screen viewports in slot order: top-left, top-right, bottom-left and
        /// bottom-right.
        /// </summary>
        Viewport[] splitViewport= new Viewport[4];

        // matrices
        float farPlaneDist = 10000;
        /// <summary>
        /// Both arrays are rebuilt at the start of each Draw and read by every drawing helper for
        /// the camera number it is given.
        /// </summary>
        Matrix[] projection = new Matrix[numPlayers];
        Matrix[] viewMatrix = new Matrix[numPlayers];

        // water stuffs
        bool waterOn;
        /// <summary>
        /// effect4 supplies the "Water" technique that DrawWater uses. The refraction and
        /// reflection targets are full back-buffer size and are filled from camera 0's view.
        /// </summary>
        Effect effect4;
        RenderTarget2D refractionRenderTarget;
        Texture2D refractionMap;
        RenderTarget2D reflectionRenderTarget;
        Texture2D reflectionMap;
        /// <summary>
        /// Camera 0's look-at mirrored in the water plane, rebuilt in each Draw and used for every
        /// viewport's water.
        /// </summary>
        Matrix reflectionViewMatrix;
        VertexBuffer waterVertexBuffer;
        VertexDeclaration waterVertexDeclaration;
        Texture2D waterBumpMap;
        /// <summary>
        /// Feeds the water shader's animation: Draw adds 0.0002 per frame and wraps it back below
        /// 1, so one cycle takes 5000 frames.
        /// </summary>
        float time = 0f;
        /// <summary>
        /// LoadContent sets waterHeight per track before SetUpWaterVertices bakes it into the water
        /// quad, so a later change moves the clip planes, the mirrored camera and the camera floor
        /// but not the drawn water.
        /// </summary>
        float waterHeight = -95;
        Vector3 windDirection = new Vector3(-1, 0, -1);

        bool artyFartyDrawOn = true;
        NonPhotoRealisticSettings ArtySettings = new NonPhotoRealisticSettings("Colored Hatching", false, true, 0.75f, 0.75f, true, true, -0.001f, 0.5f, 0.085f);
        NonPhotoRealisticSettings StandardSettings = new NonPhotoRealisticSettings("Nothing Special", false, false, 0, 0, false, false, 0, 0, 0);
        /// <summary>
        /// The settings read by drawArtyFarty, ApplyPostprocess and the jitter step in Update; both
        /// the constructor and LoadContent set it to ArtySettings.
        /// </summary>
        NonPhotoRealisticSettings Settings;
        /// <summary>
        /// sceneRenderTarget receives the coloured scene when edge detection or sketching is on;
        /// normalDepthRenderTarget receives the NormalDepth pass that edge detection samples.
        /// </summary>
        RenderTarget2D sceneRenderTarget;
        RenderTarget2D normalDepthRenderTarget;
        Effect cartoonEffect;
        Effect postprocessEffect;
        Texture2D sketchTexture;
        /// <summary>
        /// The random offset handed to the sketch shader; Update replaces it every
        /// SketchJitterSpeed seconds.
        /// </summary>
        Vector2 sketchJitter;
        TimeSpan timeToNextJitter;
        /// <summary>
        /// Stays true until drawArtyFarty first moves the track, bumpers and scenery onto clones of
        /// the cartoon effect.
        /// </summary>
        bool changeEffect = true;


        Vector2 DELETEMEracer1Position = new Vector2(100, 100);
        Vector2 DELETEMEenemyPosition = new Vector2(100, 100);
        Model DELETEMEtestmarker;
        bool DELETEMEclip = false;
        bool DELETEMEmovecamera = false;
        float DELETEMEtestfloat = 0f;
        bool DELETEMEdrawTestHud = false;


        float aspectRatio;
        SpriteBatch spriteBatch;


        


        /// <summary>
        /// Used only to pick the sketch jitter.
        /// </summary>
        Random random = new Random();
        #endregion

        #region Initialization


        /// <summary>
        /// Constructor.
        /// </summary>
        public FourPlayerGameplayScreen(string TName, PlayerIndex[] playerIndexes, string[] charFNames)
        {
            // Arrays are reference types, so the caller's arrays are kept as they are rather than
            // copied, and later changes made by the caller show up here.
            PIs = playerIndexes;
            racerModelName = charFNames;
            // If playerIndexes has fewer than four entries, the index error is swallowed and the
            // colours not yet set keep their default value.
            try
            {
                for (int i = 0; i < numPlayers; i++)
                {
                    // A rider on pad Two is navy in whichever slot they occupy.
                    if (PIs[i].Equals(PlayerIndex.One)) { playerColours[i] = Color.Firebrick; }
                    if (PIs[i].Equals(PlayerIndex.Two)) { playerColours[i] = Color.Navy; }
                    if (PIs[i].Equals(PlayerIndex.Three)) { playerColours[i] = Color.Green; }
                    if (PIs[i].Equals(PlayerIndex.Four)) { playerColours[i] = Color.Yellow; }
                }
            }
            catch { }
            // The track name decides the whole course in LoadContent: every course asset name is
            // built from it, and six names set a finish line, a start bearing and water.
            trackName = TName;

            TransitionOnTime = TimeSpan.FromSeconds(1.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);

            Settings = ArtySettings;

        }


        /// <summary>
        /// Load graphics content for the game.
        /// </summary>
        public override void LoadContent()
        {
            // The content manager is created only once for this screen and reused if LoadContent
            // runs again; UnloadContent releases everything it loaded.
            if (content == null)
                content = new ContentManager(ScreenManager.Game.Services, "Content");



            // Each track name sets the finish line, the riders' start bearing and whether water is
            // drawn. The positions written into racerPos here are recomputed from the finish line
            // once the models have loaded, so the finish line decides the grid. A name matching
            // none of the six leaves the line at the origin with bearing 0 and no water.
            if (trackName.Equals("stBernardsPark"))
            {
                trackNumber = 1;
                FinishLineRot = MathHelper.ToRadians(270);
                FinishLinePos = new Vector3(-497.5f, -53, -557);
                for (int i = 0; i < numPlayers; i++)
                {
                    racerBearing[i] = MathHelper.ToRadians(270);
                    racerPos[i] = new Vector3(-497.5f, -53, -556);
                }
                waterOn = false;
            }

            if (trackName.Equals("happyTown"))
            {
                trackNumber = 6;
                FinishLineRot = MathHelper.ToRadians(180);
                FinishLinePos = new Vector3(-322, -86, 444);
                for (int i = 0; i < numPlayers; i++)
                {
                    racerBearing[i] = MathHelper.ToRadians(180);
                    racerPos[i] = new Vector3(-322, -86, 444);
                }
                waterOn = false;
            }

            if (trackName.Equals("riverRun2"))
            {
                trackNumber = 4;
                FinishLineRot = MathHelper.ToRadians(180);
                FinishLinePos = new Vector3(-272, -70f, 360);
                for (int i = 0; i < numPlayers; i++)
                {
                    racerBearing[i] = MathHelper.ToRadians(180);
                    racerPos[i] = new Vector3(-215, -87.71513f, -665);
                }
                // Here and for the island track, waterHeight has to be set before
                // SetUpWaterVertices runs near the end of this method, because that call bakes the
                // height into the water mesh.
                waterHeight = -95;
                waterOn = true;
            }

            if (trackName.Equals("hillTop"))
            {
                trackNumber = 2;
                FinishLineRot = MathHelper.ToRadians(0);
                FinishLinePos = new Vector3(-783, -109, -188);
                for (int i = 0; i < numPlayers; i++)
                {
                    racerBearing[i] = MathHelper.ToRadians(0);
                    racerPos[i] = new Vector3(-783, -59, -188);
                }
                waterOn = false;
            }

            if (trackName.Equals("island"))
            {
                trackNumber = 5;
                FinishLineRot = MathHelper.ToRadians(270);
                FinishLinePos = new Vector3(330, -68, 93);
                for (int i = 0; i < numPlayers; i++)
                {
                    racerBearing[i] = MathHelper.ToRadians(270);
                    racerPos[i] = new Vector3(330, -68, 93);
                }
                waterHeight = -120;
                waterOn = true;
            }

            if (trackName.Equals("city"))
            {
                trackNumber = 3;
                FinishLineRot = MathHelper.ToRadians(0);
                FinishLinePos = new Vector3(-593, -96f, -287);
                for (int i = 0; i < numPlayers; i++)
                {
                    racerBearing[i] = MathHelper.ToRadians(0);
                    racerPos[i] = new Vector3(-593, -96f, -287);
                }
                waterOn = false;
            }

            


            // Each rider model must carry SkinningData with a "Default Take" clip, or loading
            // throws. Update advances the animation only while racing, so during the countdown
            // Draw uses the transforms produced by this zero-time update.
            for (int i = 0; i < numPlayers; i++)
            {
                racer[i] = content.Load<Model>(@"Characters\" + racerModelName[i]);

                racerSkinningData[i] = racer[i].Tag as SkinningData;
                if (racerSkinningData[i] == null) throw new InvalidOperationException("This model does not contain a SkinningData tag.");
                racerBoneTransforms[i] = new Matrix[racerSkinningData[i].BindPose.Count];

                racerAnimationPlayer[i] = new AnimationPlayer(racerSkinningData[i]);

                AnimationClip clip = racerSkinningData[i].AnimationClips["Default Take"];
                racerAnimationPlayer[i].StartClip(clip);
                racerAnimationPlayer[i].Update(new System.TimeSpan(), false, Matrix.Identity);
            }

            
            peddle = content.Load<SoundEffect>(@"Sounds\cycle2");
            
            //Load in terrain map as .X model. Assumes map has a TERRAIN tag added to it
            //on import details, to identify the correct one, and that it has had the TERRAIN
            //terrain processor applied on import.
            try
            {
                // Each of the four course models falls back to the blankScenery asset when its own
                // asset fails to load. The road and ground models must carry HeightMapInfo or
                // loading throws; the building and scenery tags are taken as they are.
                track = content.Load<Model>(@"terrain\" + trackName + "Track");
            }
            catch
            {
                track = content.Load<Model>(@"terrain\blankScenery");
            }
            trackHeightMapInfo = track.Tag as HeightMapInfo;
            if (trackHeightMapInfo == null)
            {
                string message = "The terrain model did not have a HeightMapInfo " +
                                 "object attached. Are you sure you are using the " +
                                 "TerrainProcessor?";

                throw new InvalidOperationException(message);
            }
            // Turns on default lighting for the BasicEffects the model was loaded with;
            // drawArtyFarty later swaps the track, bumper and scenery effects for cartoon clones.
            lightModel(track);

            try
            {
                terrain = content.Load<Model>(@"terrain\" + trackName + "Ground");
            }
            catch
            {
                terrain = content.Load<Model>(@"terrain\blankScenery");
            }
            terrainHeightMapInfo = terrain.Tag as HeightMapInfo;
            if (terrainHeightMapInfo == null)
            {
                string message = "The terrain model did not have a HeightMapInfo " +
                                 "object attached. Are you sure you are using the " +
                                 "TerrainProcessor?";

                throw new InvalidOperationException(message);
            }
            lightModel(terrain);

            try
            {
                bumpers = content.Load<Model>(@"terrain\" + trackName + "Buildings");
            }
            catch
            {
                bumpers = content.Load<Model>(@"terrain\blankScenery");
            }
            // The building model's tag becomes the first blocking map, which every grounded and
            // stuck movement test in Update reads.
            passabilityHeightMapInfo1 = bumpers.Tag as HeightMapInfo;
            lightModel(bumpers);

            try
            {
                scenery = content.Load<Model>(@"terrain\" + trackName + "Scenery");
            }
            catch
            {
                scenery = content.Load<Model>(@"terrain\blankScenery");
            }
            passabilityHeightMapInfo2 = scenery.Tag as HeightMapInfo;
            lightModel(scenery);

            try
            {
                map = content.Load<Texture2D>(@"Maps\" + trackName + "Map");
            }
            catch
            {
                map = content.Load<Texture2D>(@"blank");
            }
            marker = content.Load<Texture2D>(@"Maps\marker");
            finishLineTEX = content.Load<Texture2D>(@"Maps\finishLine");
            
            skyDome = content.Load<Model>(@"terrain\blueSkyDome");
            alphaModel(skyDome, 0.5f);
            bigFont = content.Load<SpriteFont>(@"SpriteFont1");
            gameFont = content.Load<SpriteFont>(@"gamefont");
            chalkBoard = content.Load<Texture2D>(@"Maps\chalkBoard");
            FinishLine = content.Load<Model>(@"Scenery\finishLine");
            lightModel(FinishLine);

            // (sin, cos) of FinishLineRot is the direction of travel, so adding or subtracting π/2
            // gives the line's direction; the posts sit 50 units out on either side at ground
            // height. With rotation 0, Post1 is FinishLinePos minus (50, 0, 0) and Post2 is
            // FinishLinePos plus (50, 0, 0): a line along X that riders heading +Z cross.
            FinishLinePost1.X = FinishLinePos.X - (float)Math.Sin(FinishLineRot + MathHelper.PiOver2) * 50;
            FinishLinePost1.Z = FinishLinePos.Z - (float)Math.Cos(FinishLineRot + MathHelper.PiOver2) * 50;
            FinishLinePost1.Y = terrainHeightMapInfo.GetHeight(FinishLinePost1);

            FinishLinePost2.X = FinishLinePos.X - (float)Math.Sin(FinishLineRot - MathHelper.PiOver2) * 50;
            FinishLinePost2.Z = FinishLinePos.Z - (float)Math.Cos(FinishLineRot - MathHelper.PiOver2) * 50;
            FinishLinePost2.Y = terrainHeightMapInfo.GetHeight(FinishLinePost2);

            // lineDif is a quarter of the half-line from Post1 to the centre, 12.5 units along the
            // line. The grid is 100 units back along the direction of travel, with slot 0 at
            // +12.5, slot 1 at +4.17, slot 2 at -4.17 and slot 3 at -12.5 from the centre; each
            // rider is then dropped to ground height. Starting behind the line makes each rider's
            // first crossing a forward one, which counts as lap 1.
            Vector3 lineDif = (FinishLinePos - FinishLinePost1)/4;
            racerPos[0].X = FinishLinePos.X - (float)Math.Sin(FinishLineRot) * 100 + lineDif.X;
            racerPos[0].Z = FinishLinePos.Z - (float)Math.Cos(FinishLineRot) * 100 + lineDif.Z;
            racerPos[0].Y = terrainHeightMapInfo.GetHeight(racerPos[0]);

            racerPos[3].X = FinishLinePos.X - (float)Math.Sin(FinishLineRot) * 100 - lineDif.X;
            racerPos[3].Z = FinishLinePos.Z - (float)Math.Cos(FinishLineRot) * 100 - lineDif.Z;
            racerPos[3].Y = terrainHeightMapInfo.GetHeight(racerPos[3]);

            racerPos[1].X = FinishLinePos.X - (float)Math.Sin(FinishLineRot) * 100 + lineDif.X/3;
            racerPos[1].Z = FinishLinePos.Z - (float)Math.Cos(FinishLineRot) * 100 + lineDif.Z/3;
            racerPos[1].Y = terrainHeightMapInfo.GetHeight(racerPos[1]);

            racerPos[2].X = FinishLinePos.X - (float)Math.Sin(FinishLineRot) * 100 - lineDif.X / 3;
            racerPos[2].Z = FinishLinePos.Z - (float)Math.Cos(FinishLineRot) * 100 - lineDif.Z / 3;
            racerPos[2].Y = terrainHeightMapInfo.GetHeight(racerPos[2]);



            // Filling every history slot with the start position means the airborne step and the
            // finish-line test see no movement on the first updates, rather than a jump from the
            // origin.
            for (int j = 0; j < numPlayers; j++)
            {
                for (int i = 0; i < momentumFramesToTrack; i++)
                {
                    racerMomentumTracker[j, i] = racerPos[j];
                }
            }

            

            // set up viewports
            fullViewport = this.ScreenManager.GraphicsDevice.Viewport;
            // Each quarter is (W - 1) / 2 by (H - 1) / 2, and the right column and lower row start
            // at W / 2 + 1 and H / 2 + 1, leaving a thin black gap. At 1280×720 the quarters are
            // 639×359, with the right column at X 641 and the lower row at Y 361.
            for (int i = 0; i < 4;i++)
            {
                splitViewport[i] = fullViewport;
                splitViewport[i].Height = (fullViewport.Height - 1) / 2;
                splitViewport[i].Width = (fullViewport.Width- 1) / 2;
            }
            splitViewport[1].X = fullViewport.Width / 2 + 1;
            splitViewport[3].X = fullViewport.Width / 2 + 1;
            splitViewport[2].Y = fullViewport.Height / 2 + 1;
            splitViewport[3].Y = fullViewport.Height / 2 + 1;
            // The minimap square is centred on the top-left corner of the bottom-right quarter; at
            // 1280×720 it spans X 491 to 791 and Y 211 to 511.
            int mapSize = 150;
            mapTangle = new Rectangle(splitViewport[3].X - mapSize, splitViewport[3].Y - mapSize, mapSize * 2, mapSize * 2);

            effect4 = content.Load<Effect>(@"shaders\Series4Effects");

            PresentationParameters pp = ScreenManager.GraphicsDevice.PresentationParameters;

            // The water targets use the display mode's format, while the two targets for edge
            // detection copy the back buffer's format and multisampling. All four are full
            // back-buffer size, and each camera draws into its own quarter of them through its
            // viewport.
            refractionRenderTarget = new RenderTarget2D(ScreenManager.GraphicsDevice,
                pp.BackBufferWidth, pp.BackBufferHeight, 1,
                ScreenManager.GraphicsDevice.DisplayMode.Format);
            reflectionRenderTarget = new RenderTarget2D(ScreenManager.GraphicsDevice,
                pp.BackBufferWidth, pp.BackBufferHeight, 1,
                ScreenManager.GraphicsDevice.DisplayMode.Format);
            // Needs waterHeight from the track branches above, and must come before Draw calls
            // DrawWater.
            SetUpWaterVertices();
            waterVertexDeclaration = new VertexDeclaration(ScreenManager.GraphicsDevice, VertexPositionTexture.VertexElements);
            waterBumpMap = content.Load<Texture2D>(@"shaders\waterbump");


            sceneRenderTarget = new RenderTarget2D(ScreenManager.GraphicsDevice,
                pp.BackBufferWidth, pp.BackBufferHeight, 1,
                pp.BackBufferFormat, pp.MultiSampleType,
                pp.MultiSampleQuality);

            normalDepthRenderTarget = new RenderTarget2D(ScreenManager.GraphicsDevice,
                pp.BackBufferWidth, pp.BackBufferHeight, 1,
                pp.BackBufferFormat, pp.MultiSampleType,
                pp.MultiSampleQuality);

            

            postprocessEffect = content.Load<Effect>(@"shaders\PostprocessEffect");
            sketchTexture = content.Load<Texture2D>(@"shaders\SketchTexture3");
            cartoonEffect = content.Load<Effect>(@"shaders\CartoonEffect");

            Settings = ArtySettings;

            
                
            DELETEMEtestmarker = content.Load<Model>(@"testMarker");      


            // once the load has finished, we use ResetElapsedTime to tell the game's
            // timing mechanism that we have just finished a very long frame, and that
            // it should not try to catch up.
            ScreenManager.Game.ResetElapsedTime();
        }

        /// <summary>
        /// Callers must pass models whose effects are still BasicEffect; the foreach casts each
        /// effect and throws InvalidCastException for any other effect type.
        /// </summary>
        public void lightModel(Model m)
        {
            foreach (ModelMesh mesh in m.Meshes)
            {
                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.EnableDefaultLighting();
                }
            }
        }
        /// <summary>
        /// Same BasicEffect rule as lightModel; the alpha is written into every mesh effect of the
        /// model.
        /// </summary>
        public void alphaModel(Model m, float alpha)
        {
            foreach (ModelMesh mesh in m.Meshes)
            {
                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.Alpha = alpha;
                }
            }
        }

        /// <summary>
        /// Clip planes are tested in clip space, so the world plane (normal, height) is carried
        /// there by the inverse transpose of view × projection. Passing clipSide as true negates
        /// all four coefficients, which swaps the side that is kept. Only projection[0] is used, so
        /// the plane fits camera 0.
        /// </summary>
        Plane CreatePlane(float height, Vector3 planeNormalDirection, Matrix currentViewMatrix, bool clipSide)
        {
            planeNormalDirection.Normalize();
            Vector4 planeCoeffs = new Vector4(planeNormalDirection, height);
            if (clipSide)
                planeCoeffs *= -1;

            Matrix worldViewProjection = currentViewMatrix * projection[0];
            Matrix inverseWorldViewProjection = Matrix.Invert(worldViewProjection);
            inverseWorldViewProjection = Matrix.Transpose(inverseWorldViewProjection);

            planeCoeffs = Vector4.Transform(planeCoeffs, inverseWorldViewProjection);
            Plane finalPlane = new Plane(planeCoeffs);

            return finalPlane;
        }

        /// <summary>
        /// Draws only the terrain into refractionRenderTarget through camera 0 with the clip plane
        /// on. It then turns the plane off and unsets the target before taking the texture; if the
        /// plane stayed on, it would clip everything drawn after this.
        /// </summary>
        void DrawRefractionMap()
        {
            // With normal (0, -1, 0) the plane reads -y + waterHeight + 1.5, which is positive
            // below the water; at waterHeight -95 the pass keeps terrain under y = -93.5.
            Plane refractionPlane = CreatePlane(waterHeight + 1.5f, new Vector3(0, -1, 0), viewMatrix[0], false);

            ScreenManager.GraphicsDevice.ClipPlanes[0].Plane = refractionPlane;
            ScreenManager.GraphicsDevice.ClipPlanes[0].IsEnabled = true;
            ScreenManager.GraphicsDevice.SetRenderTarget(0, refractionRenderTarget);
            ScreenManager.GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.Black, 1, 0);
            drawPart(terrain, Vector3.Zero, 0, 0);

            ScreenManager.GraphicsDevice.ClipPlanes[0].IsEnabled = false;
            ScreenManager.GraphicsDevice.SetRenderTarget(0, null);
            refractionMap = refractionRenderTarget.GetTexture();
        }
        /// <summary>
        /// Draws the terrain and sky dome as seen from the mirrored camera into
        /// reflectionRenderTarget. After the flip in CreatePlane the plane reads y - waterHeight +
        /// 0.5, so at waterHeight -95 only what lies above y = -95.5 is kept.
        /// </summary>
        void DrawReflectionMap()
        {
            Plane reflectionPlane = CreatePlane(waterHeight - 0.5f, new Vector3(0, -1, 0), reflectionViewMatrix, true);

            ScreenManager.GraphicsDevice.ClipPlanes[0].Plane = reflectionPlane;
            ScreenManager.GraphicsDevice.ClipPlanes[0].IsEnabled = true;
            ScreenManager.GraphicsDevice.SetRenderTarget(0, reflectionRenderTarget);
            ScreenManager.GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.Black, 1, 0);
            // drawPart draws with camera 0's view, so it holds the mirrored view for this pass.
            Matrix cameraView = viewMatrix[0];
            viewMatrix[0] = reflectionViewMatrix;
            drawPart(terrain, Vector3.Zero, 0, 0);
            // The sky dome is centred over rider 0's X and Z at height 0 for the mirrored view.
            drawPart(skyDome, new Vector3(racerPos[0].X, 0, racerPos[0].Z), skyDomeRot, 0);
            // Camera 0's own view has to come back before the main pass, which draws viewport 0
            // with viewMatrix[0].
            viewMatrix[0] = cameraView;

            ScreenManager.GraphicsDevice.ClipPlanes[0].IsEnabled = false;
            ScreenManager.GraphicsDevice.SetRenderTarget(0, null);
            reflectionMap = reflectionRenderTarget.GetTexture();
        }

        /// <summary>
        /// Builds two triangles covering the square from -1280 to 1280 in X and Z at waterHeight,
        /// with texture coordinates running 0 to 1 across it. The buffer is filled once, so the
        /// quad keeps the height it had when this ran.
        /// </summary>
        void SetUpWaterVertices()
        {
            VertexPositionTexture[] waterVertices = new VertexPositionTexture[6];
            float x = 1280;
            float z = 1280;

            waterVertices[0] = new VertexPositionTexture(new Vector3(-x, waterHeight, z), new Vector2(0, 1));
            waterVertices[2] = new VertexPositionTexture(new Vector3(x, waterHeight, -z), new Vector2(1, 0));
            waterVertices[1] = new VertexPositionTexture(new Vector3(-x, waterHeight, -z), new Vector2(0, 0));

            waterVertices[3] = new VertexPositionTexture(new Vector3(-x, waterHeight, z), new Vector2(0, 1));
            waterVertices[5] = new VertexPositionTexture(new Vector3(x, waterHeight, z), new Vector2(1, 1));
            waterVertices[4] = new VertexPositionTexture(new Vector3(x, waterHeight, -z), new Vector2(1, 0));


            waterVertexBuffer = new VertexBuffer(ScreenManager.GraphicsDevice, waterVertices.Length * VertexPositionTexture.SizeInBytes, BufferUsage.WriteOnly);
            waterVertexBuffer.SetData(waterVertices);
        }
        /// <summary>
        /// Every camera samples the same reflection view and maps built from camera 0, combined
        /// with its own view, projection and position. The wave, wind and light values are fixed
        /// here each call.
        /// </summary>
        void DrawWater(float time, int cameraNumber)
        {
            effect4.CurrentTechnique = effect4.Techniques["Water"];
            Matrix worldMatrix = Matrix.Identity;
            effect4.Parameters["xWorld"].SetValue(worldMatrix);
            effect4.Parameters["xView"].SetValue(viewMatrix[cameraNumber]);
            effect4.Parameters["xReflectionView"].SetValue(reflectionViewMatrix);
            effect4.Parameters["xProjection"].SetValue(projection[cameraNumber]);
            effect4.Parameters["xReflectionMap"].SetValue(reflectionMap);
            effect4.Parameters["xRefractionMap"].SetValue(refractionMap);
            effect4.Parameters["xWaterBumpMap"].SetValue(waterBumpMap);
            effect4.Parameters["xWaveLength"].SetValue(0.1f);
            effect4.Parameters["xWaveHeight"].SetValue(0.3f);
            effect4.Parameters["xCamPos"].SetValue(cameraPos[cameraNumber]);
            effect4.Parameters["xTime"].SetValue(time);
            effect4.Parameters["xWindForce"].SetValue(2f);
            effect4.Parameters["xWindDirection"].SetValue(windDirection);
            effect4.Parameters["xEnableLighting"].SetValue(true);
            effect4.Parameters["xAmbient"].SetValue(0.4f);
            effect4.Parameters["xLightDirection"].SetValue(new Vector3(-0.5f, -1, -0.5f));
            effect4.Parameters["xOvercast"].SetValue(1.1f);
            effect4.Begin();
            foreach (EffectPass pass in effect4.CurrentTechnique.Passes)
            {
                pass.Begin();
                ScreenManager.GraphicsDevice.Vertices[0].SetSource(waterVertexBuffer, 0, VertexPositionTexture.SizeInBytes);
                ScreenManager.GraphicsDevice.VertexDeclaration = waterVertexDeclaration;
                // The vertex count comes from the buffer size, 6 here, which gives 2 triangles.
                int noVertices = waterVertexBuffer.SizeInBytes / VertexPositionTexture.SizeInBytes;
                ScreenManager.GraphicsDevice.DrawPrimitives(PrimitiveType.TriangleList, 0, noVertices / 3);
                pass.End();
            }
            effect4.End();
        }

        /// <summary>
        /// Unload graphics content used by the game.
        /// </summary>
        public override void UnloadContent()
        {
            // Every object disposed below is created in LoadContent, and none is checked for null,
            // so this must run only after a completed LoadContent.
            content.Unload();
            // These were made outside the content manager, so Unload does not release them.
            refractionRenderTarget.Dispose();
            reflectionRenderTarget.Dispose();
            sceneRenderTarget.Dispose();
            normalDepthRenderTarget.Dispose();
            waterVertexBuffer.Dispose();
            waterVertexDeclaration.Dispose();
            // Nor the cartoon clones that drawArtyFarty put on these parts.
            foreach (Model model in new Model[] { track, bumpers, scenery })
                foreach (ModelMesh mesh in model.Meshes)
                    foreach (Effect effect in mesh.Effects)
                        effect.Dispose();
        }


        #endregion

        #region Update and Draw

        /// <summary>
        /// Updates the state of the game. This method checks the GameScreen.IsActive
        /// property, so the game will stop updating when the pause menu is active,
        /// or if you tab away to a different application.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // The sketch jitter, countdown, racing physics and cameras all sit inside the IsActive
            // check, so all of them freeze while the pause menu or another screen has focus.
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            if (IsActive)
            {
                //if it's about the non-photo-realistic...
                if (Settings.SketchJitterSpeed > 0)
                {
                    // timeToNextJitter starts at zero, so the first active update picks a jitter
                    // at once. Adding the interval instead of resetting keeps the cadence steady
                    // when an update overshoots. X is drawn from 0 to 0.2 and Y from 0 to 0.5.
                    timeToNextJitter -= gameTime.ElapsedGameTime;
                    if (timeToNextJitter <= TimeSpan.Zero)
                    {
                        sketchJitter.X = (float)(random.NextDouble() / 5.0);
                        sketchJitter.Y = (float)(random.NextDouble() / 2.0);
                        timeToNextJitter += TimeSpan.FromSeconds(Settings.SketchJitterSpeed);
                    }
                }



                // In state 5, stateCounter climbs from 0, and at exactly 360 the loading screen is
                // asked to bring up the background, main menu, character select and track select
                // screens, handing back the same controllers and characters. Racing continues
                // during the wait because the else branch below still runs for state 5.
                if (state > 4)
                {
                    stateCounter++;
                    if (stateCounter == 360)
                    {
                        LoadingScreen.Load(ScreenManager, false, ControllingPlayer,
                               new BackgroundScreen(),
                               new MainMenuScreen(),
                               new MultiPlayerCharacterSelect(),
                               new MultiPlayerTrackSelect(numPlayers, PIs, racerModelName));

                    }
                }
                


                // state steps 0 → 1 → 2 → 3 → 4 every 60 updates, so racing starts after 240
                // updates; Draw shows 3, 2 and 1 in states 1 to 3, and the sound plays as state
                // reaches 4.
                if (state < 4)
                {
                    stateCounter++;
                    if (stateCounter == 60)
                    {
                        stateCounter = 0;
                        state++;
                        if (state > 3)
                        {
                            ScreenManager.bling.Play();
                        }
                    }
                }
                else
                {
                    // Inside this loop the name racer is the slot number and hides the racer model
                    // array field.
                    for (int racer = 0; racer < numPlayers; racer++)
                    {
                        // The left X and right X/Y rings are written at their own positions and
                        // averaged in full each update, so one stray reading moves the average by
                        // at most 1/20 of its value.
                        GamePadState currentGamePad = GamePad.GetState(PIs[racer]);
                        stickTrackerLeftX[racer, trackerFrame[racer]] = currentGamePad.ThumbSticks.Left.X;
                        trackerFrame[racer]++;
                        if (trackerFrame[racer] >= framesToTrack)
                        {
                            trackerFrame[racer] = 0;
                        }
                        avgStickLeftX[racer] = 0;
                        for (int i = 0; i < framesToTrack; i++)
                        {
                            avgStickLeftX[racer] += stickTrackerLeftX[racer, i];
                        }
                        avgStickLeftX[racer] /= framesToTrack;

                        stickTrackerRightX[racer, trackerFrameRIGHT[racer]] = currentGamePad.ThumbSticks.Right.X;
                        stickTrackerRightY[racer, trackerFrameRIGHT[racer]] = currentGamePad.ThumbSticks.Right.Y;
                        trackerFrameRIGHT[racer]++;
                        if (trackerFrameRIGHT[racer] >= framesToTrackRIGHT)
                        {
                            trackerFrameRIGHT[racer] = 0;
                        }
                        avgStickRightX[racer] = 0;
                        avgStickRightY[racer] = 0;
                        for (int i = 0; i < framesToTrackRIGHT; i++)
                        {
                            avgStickRightX[racer] += stickTrackerRightX[racer, i];
                            avgStickRightY[racer] += stickTrackerRightY[racer, i];
                        }
                        avgStickRightX[racer] /= framesToTrackRIGHT;
                        avgStickRightY[racer] /= framesToTrackRIGHT;

                        // animation stuff
                        TimeSpan movementTime = new TimeSpan(0, 0, 0, 0, (int)racerSpeed[racer] * 2);
                        // The animation advances by twice the speed, truncated to whole units, in
                        // milliseconds: speed 7.9 gives 7 × 2 = 14 ms. Any speed below 1,
                        // including reversing, gives zero or less and leaves the pose as it is.
                        if (movementTime > TimeSpan.Zero)
                        {
                            racerAnimationPlayer[racer].UpdateBoneTransforms(movementTime, true);
                        }


                        // Matrix is a value type, so CopyTo leaves the player's own transforms
                        // untouched while the rider's array is edited. UpdateWorldTransforms takes
                        // the edited array, and the skin transforms must be rebuilt after it for
                        // Draw to see the steering.
                        racerAnimationPlayer[racer].GetBoneTransforms().CopyTo(racerBoneTransforms[racer], 0);

                        // The smoothed left stick (-1 to 1) becomes a steering angle of up to 0.5
                        // rad. The lean about Z scales with speed, so at half of maxSpeed a full
                        // lock leans 0.25 rad, and the wheel bone turns half as far as the column.
                        // All three bone names must exist in every rider model, or the lookup
                        // throws.
                        float steeringAngle = avgStickLeftX[racer] / 2;
                        Matrix steeringRotation = Matrix.CreateRotationY(-steeringAngle);
                        Matrix tiltRotation = Matrix.CreateRotationZ(steeringAngle * (racerSpeed[racer] / maxSpeed));
                        Matrix wheelTurnRotation = Matrix.CreateRotationY(steeringAngle / 2);

                        int steeringColumnBone = racerSkinningData[racer].BoneIndices["Bone.004"];
                        int wheelsBone = racerSkinningData[racer].BoneIndices["Bone"];
                        int steeringAssemblyBone = racerSkinningData[racer].BoneIndices["Bone.002"];
                        racerBoneTransforms[racer][steeringColumnBone] = steeringRotation * racerBoneTransforms[racer][steeringColumnBone];
                        racerBoneTransforms[racer][wheelsBone] = tiltRotation * racerBoneTransforms[racer][wheelsBone];
                        racerBoneTransforms[racer][steeringAssemblyBone] = wheelTurnRotation * racerBoneTransforms[racer][steeringAssemblyBone];

                        racerAnimationPlayer[racer].UpdateWorldTransforms(Matrix.Identity, racerBoneTransforms[racer]);
                        racerAnimationPlayer[racer].UpdateSkinTransforms();

                        // setting location
                        racerBearing[racer] -= avgStickLeftX[racer] * (maxSpeed * 1.2f - racerSpeed[racer]) / maxSpeed * 0.04f;
                        // The turn rate falls with speed: with the stick fully over, the bearing
                        // changes by 0.048 rad per update at rest, 0.028 at speed 10 and 0.008 at
                        // speed 20. One step never exceeds 0.054 rad, so a single add or subtract
                        // of 2π returns the bearing to the 0 to 2π range.
                        if (racerBearing[racer] < 0)
                        {
                            racerBearing[racer] += MathHelper.TwoPi;
                        }
                        if (racerBearing[racer] > MathHelper.TwoPi)
                        {
                            racerBearing[racer] -= MathHelper.TwoPi;
                        }
                        // Change acceleration if trigers pressed
                        racerAcceleration[racer] = currentGamePad.Triggers.Right - currentGamePad.Triggers.Left * 2;
                        // start slowing engine if trigers not pressed
                        if (racerSpeed[racer] > 0)
                        {
                            // Drag of 0.3 applies only while moving forward, so full throttle nets
                            // 0.7 and coasting loses 0.03 speed per update. The left trigger
                            // counts double, so full braking while moving gives -2.3, or -0.23 per
                            // update.
                            racerAcceleration[racer] -= 0.3f;
                        }

                        // A rider rolling backwards with no trigger input stops at once instead of
                        // drifting.
                        if (!(racerSpeed[racer] >= 0 || racerAcceleration[racer] != 0))
                        {
                            racerSpeed[racer] = 0;
                        }

                        //cap speed off road
                        if (racerOffRoad[racer])
                        {
                            if (racerSpeed[racer] > offRoadMaxSpeed)
                            {
                                racerAcceleration[racer] = -2;
                            }
                        }

                        // Forward acceleration is scaled by sin((maxSpeed - speed) / maxSpeed),
                        // which fades to zero at top speed. Full throttle from rest adds 1 ×
                        // sin(1) × 0.1 ≈ 0.084, at speed 10 it adds 0.7 × sin(0.5) × 0.1 ≈ 0.034,
                        // and at 20 nothing. Braking, drag and the off-road cap apply linearly.
                        if (racerAcceleration[racer] > 0)
                        {
                            racerSpeed[racer] += racerAcceleration[racer] * (float)Math.Sin((maxSpeed - racerSpeed[racer]) / maxSpeed) * 0.1f;
                        }
                        else
                        {
                            racerSpeed[racer] += racerAcceleration[racer] * 0.1f;
                        }

                        // Holding speed to -3 to 20 also bounds each axis step below to 2 units.
                        if (racerSpeed[racer] > maxSpeed)
                        {
                            racerSpeed[racer] = maxSpeed;
                        }
                        if (racerSpeed[racer] < -3)
                        {
                            racerSpeed[racer] = -3;
                        }

                        // Before this update's write, momentumTrackIndex points at the oldest of
                        // the ten stored positions and the slot before it at the newest, so
                        // gradient is oldest minus newest: nine updates of travel, reversed.
                        // Subtracting 0.11 of it moves the rider by 0.99 of its average step over
                        // those nine updates. Where the ground below is blocked by buildings,
                        // scenery or water, only the height part is applied.
                        if (racerAirbourn[racer])
                        {
                            int prevframe = momentumTrackIndex[racer] - 1;
                            if (prevframe < 0) { prevframe = momentumFramesToTrack - 1; }
                            Vector3 gradient = racerMomentumTracker[racer, momentumTrackIndex[racer]] -
                                racerMomentumTracker[racer, prevframe];
                            if (terrainHeightMapInfo.GetHeight(racerPos[racer]) >
                                passabilityHeightMapInfo1.GetHeight(racerPos[racer]) &&
                                terrainHeightMapInfo.GetHeight(racerPos[racer]) >
                                passabilityHeightMapInfo2.GetHeight(racerPos[racer]) &&
                                (!waterOn || terrainHeightMapInfo.GetHeight(racerPos[racer]) > waterHeight))
                            {
                                racerPos[racer] -= gradient * 0.11f;
                            }
                            else
                            {
                                racerPos[racer].Y -= gradient.Y * 0.11f;
                            }
                        }
                        else
                        {
                            // Each axis is tried on its own, X first, at a point offset 2.5 units
                            // in X and Z from the rider. A step is taken where the ground or the
                            // road there is above both blocking maps and, on water tracks, above
                            // waterHeight. Trying the axes apart lets a rider slide along a wall
                            // hit at an angle. At bearing π/4 and speed 10 each axis step is about
                            // 0.71.
                            Vector3 offsetFromRacerBase = new Vector3(2.5f, 0, 2.5f);
                            float delta = (float)Math.Sin(racerBearing[racer]) * (racerSpeed[racer]) * 0.1f;
                            Vector3 testPoint = racerPos[racer];
                            testPoint.X += delta;
                            if ((terrainHeightMapInfo.GetHeight(testPoint + offsetFromRacerBase) >
                                passabilityHeightMapInfo1.GetHeight(testPoint + offsetFromRacerBase) &&
                                terrainHeightMapInfo.GetHeight(testPoint + offsetFromRacerBase) >
                                passabilityHeightMapInfo2.GetHeight(testPoint + offsetFromRacerBase) &&
                                (!waterOn || terrainHeightMapInfo.GetHeight(testPoint + offsetFromRacerBase) > waterHeight)) ||
                                (trackHeightMapInfo.GetHeight(testPoint + offsetFromRacerBase) >
                                passabilityHeightMapInfo1.GetHeight(testPoint + offsetFromRacerBase) &&
                                trackHeightMapInfo.GetHeight(testPoint + offsetFromRacerBase) >
                                passabilityHeightMapInfo2.GetHeight(testPoint + offsetFromRacerBase) &&
                                (!waterOn || trackHeightMapInfo.GetHeight(testPoint + offsetFromRacerBase) > waterHeight)))
                            {
                                racerPos[racer].X += delta;

                                delta = (float)Math.Cos(racerBearing[racer]) * (racerSpeed[racer]) * 0.1f;
                                testPoint = racerPos[racer];
                                testPoint.Z += delta;
                                if ((terrainHeightMapInfo.GetHeight(testPoint + offsetFromRacerBase) >
                                    passabilityHeightMapInfo1.GetHeight(testPoint + offsetFromRacerBase) &&
                                    terrainHeightMapInfo.GetHeight(testPoint + offsetFromRacerBase) >
                                    passabilityHeightMapInfo2.GetHeight(testPoint + offsetFromRacerBase) &&
                                    (!waterOn || terrainHeightMapInfo.GetHeight(testPoint + offsetFromRacerBase) > waterHeight)) ||
                                    (trackHeightMapInfo.GetHeight(testPoint + offsetFromRacerBase) >
                                    passabilityHeightMapInfo1.GetHeight(testPoint + offsetFromRacerBase) &&
                                    trackHeightMapInfo.GetHeight(testPoint + offsetFromRacerBase) >
                                    passabilityHeightMapInfo2.GetHeight(testPoint + offsetFromRacerBase) &&
                                    (!waterOn || trackHeightMapInfo.GetHeight(testPoint + offsetFromRacerBase) > waterHeight)))
                                {
                                    racerPos[racer].Z += delta;
                                }
                                // A successful X step clears the stuck count even when the Z step
                                // after it is blocked.
                                racerStuckCounter[racer] = 0;
                            }
                            else
                            {
                                // With X blocked, Z is tried first and X again after it; the stuck
                                // count grows only when X and then Z both fail.
                                delta = (float)Math.Cos(racerBearing[racer]) * (racerSpeed[racer]) * 0.1f;
                                testPoint = racerPos[racer];
                                testPoint.Z += delta;
                                if ((terrainHeightMapInfo.GetHeight(testPoint + offsetFromRacerBase) >
                                    passabilityHeightMapInfo1.GetHeight(testPoint + offsetFromRacerBase) &&
                                    terrainHeightMapInfo.GetHeight(testPoint + offsetFromRacerBase) >
                                    passabilityHeightMapInfo2.GetHeight(testPoint + offsetFromRacerBase) &&
                                    (!waterOn || terrainHeightMapInfo.GetHeight(testPoint + offsetFromRacerBase) > waterHeight)) ||
                                    (trackHeightMapInfo.GetHeight(testPoint + offsetFromRacerBase) >
                                    passabilityHeightMapInfo1.GetHeight(testPoint + offsetFromRacerBase) &&
                                    trackHeightMapInfo.GetHeight(testPoint + offsetFromRacerBase) >
                                    passabilityHeightMapInfo2.GetHeight(testPoint + offsetFromRacerBase) &&
                                    (!waterOn || trackHeightMapInfo.GetHeight(testPoint + offsetFromRacerBase) > waterHeight)))
                                {
                                    racerPos[racer].Z += delta;

                                    delta = (float)Math.Sin(racerBearing[racer]) * (racerSpeed[racer]) * 0.1f;
                                    testPoint = racerPos[racer];
                                    testPoint.X += delta;
                                    if ((terrainHeightMapInfo.GetHeight(testPoint + offsetFromRacerBase) >
                                        passabilityHeightMapInfo1.GetHeight(testPoint + offsetFromRacerBase) &&
                                        terrainHeightMapInfo.GetHeight(testPoint + offsetFromRacerBase) >
                                        passabilityHeightMapInfo2.GetHeight(testPoint + offsetFromRacerBase) &&
                                        (!waterOn || terrainHeightMapInfo.GetHeight(testPoint + offsetFromRacerBase) > waterHeight)) ||
                                        (trackHeightMapInfo.GetHeight(testPoint + offsetFromRacerBase) >
                                        passabilityHeightMapInfo1.GetHeight(testPoint + offsetFromRacerBase) &&
                                        trackHeightMapInfo.GetHeight(testPoint + offsetFromRacerBase) >
                                        passabilityHeightMapInfo2.GetHeight(testPoint + offsetFromRacerBase) &&
                                        (!waterOn || trackHeightMapInfo.GetHeight(testPoint + offsetFromRacerBase) > waterHeight)))
                                    {
                                        racerPos[racer].X += delta;
                                    }
                                    racerStuckCounter[racer] = 0;
                                }
                                else
                                {
                                    racerStuckCounter[racer]++;
                                }
                            }
                        }

                        // After more than 10 blocked updates, the same two-axis test runs with a
                        // step of maxSpeed × 2 × 0.1 = 4 units along the bearing, whatever the
                        // rider's speed or direction. Success sets the count to 5, so a rider
                        // still blocked needs six more failed updates before the next push; a
                        // failed push leaves the count above 10 and is tried again next update.
                        if (racerStuckCounter[racer] > 10)
                        {
                            Vector3 offsetFromRacerBase = new Vector3(2.5f, 0, 2.5f);
                            float delta = (float)Math.Sin(racerBearing[racer]) * (maxSpeed * 2f) * 0.1f;
                            Vector3 testPoint = racerPos[racer];
                            testPoint.X += delta;
                            if ((terrainHeightMapInfo.GetHeight(testPoint + offsetFromRacerBase) >
                                passabilityHeightMapInfo1.GetHeight(testPoint + offsetFromRacerBase) &&
                                terrainHeightMapInfo.GetHeight(testPoint + offsetFromRacerBase) >
                                passabilityHeightMapInfo2.GetHeight(testPoint + offsetFromRacerBase) &&
                                (!waterOn || terrainHeightMapInfo.GetHeight(testPoint + offsetFromRacerBase) > waterHeight)) ||
                                (trackHeightMapInfo.GetHeight(testPoint + offsetFromRacerBase) >
                                passabilityHeightMapInfo1.GetHeight(testPoint + offsetFromRacerBase) &&
                                trackHeightMapInfo.GetHeight(testPoint + offsetFromRacerBase) >
                                passabilityHeightMapInfo2.GetHeight(testPoint + offsetFromRacerBase) &&
                                (!waterOn || trackHeightMapInfo.GetHeight(testPoint + offsetFromRacerBase) > waterHeight)))
                            {
                                racerPos[racer].X += delta;

                                delta = (float)Math.Cos(racerBearing[racer]) * (maxSpeed * 2f) * 0.1f;
                                testPoint = racerPos[racer];
                                testPoint.Z += delta;
                                if ((terrainHeightMapInfo.GetHeight(testPoint + offsetFromRacerBase) >
                                    passabilityHeightMapInfo1.GetHeight(testPoint + offsetFromRacerBase) &&
                                    terrainHeightMapInfo.GetHeight(testPoint + offsetFromRacerBase) >
                                    passabilityHeightMapInfo2.GetHeight(testPoint + offsetFromRacerBase) &&
                                    (!waterOn || terrainHeightMapInfo.GetHeight(testPoint + offsetFromRacerBase) > waterHeight)) ||
                                    (trackHeightMapInfo.GetHeight(testPoint + offsetFromRacerBase) >
                                    passabilityHeightMapInfo1.GetHeight(testPoint + offsetFromRacerBase) &&
                                    trackHeightMapInfo.GetHeight(testPoint + offsetFromRacerBase) >
                                    passabilityHeightMapInfo2.GetHeight(testPoint + offsetFromRacerBase) &&
                                    (!waterOn || trackHeightMapInfo.GetHeight(testPoint + offsetFromRacerBase) > waterHeight)))
                                {
                                    racerPos[racer].Z += delta;
                                }
                                racerStuckCounter[racer] = 5;
                            }
                            else
                            {
                                delta = (float)Math.Cos(racerBearing[racer]) * (maxSpeed * 2f) * 0.1f;
                                testPoint = racerPos[racer];
                                testPoint.Z += delta;
                                if ((terrainHeightMapInfo.GetHeight(testPoint + offsetFromRacerBase) >
                                    passabilityHeightMapInfo1.GetHeight(testPoint + offsetFromRacerBase) &&
                                    terrainHeightMapInfo.GetHeight(testPoint + offsetFromRacerBase) >
                                    passabilityHeightMapInfo2.GetHeight(testPoint + offsetFromRacerBase) &&
                                    (!waterOn || terrainHeightMapInfo.GetHeight(testPoint + offsetFromRacerBase) > waterHeight)) ||
                                    (trackHeightMapInfo.GetHeight(testPoint + offsetFromRacerBase) >
                                    passabilityHeightMapInfo1.GetHeight(testPoint + offsetFromRacerBase) &&
                                    trackHeightMapInfo.GetHeight(testPoint + offsetFromRacerBase) >
                                    passabilityHeightMapInfo2.GetHeight(testPoint + offsetFromRacerBase) &&
                                    (!waterOn || trackHeightMapInfo.GetHeight(testPoint + offsetFromRacerBase) > waterHeight)))
                                {
                                    racerPos[racer].Z += delta;

                                    delta = (float)Math.Sin(racerBearing[racer]) * (maxSpeed * 2f) * 0.1f;
                                    testPoint = racerPos[racer];
                                    testPoint.X += delta;
                                    if ((terrainHeightMapInfo.GetHeight(testPoint + offsetFromRacerBase) >
                                        passabilityHeightMapInfo1.GetHeight(testPoint + offsetFromRacerBase) &&
                                        terrainHeightMapInfo.GetHeight(testPoint + offsetFromRacerBase) >
                                        passabilityHeightMapInfo2.GetHeight(testPoint + offsetFromRacerBase) &&
                                        (!waterOn || terrainHeightMapInfo.GetHeight(testPoint + offsetFromRacerBase) > waterHeight)) ||
                                        (trackHeightMapInfo.GetHeight(testPoint + offsetFromRacerBase) >
                                        passabilityHeightMapInfo1.GetHeight(testPoint + offsetFromRacerBase) &&
                                        trackHeightMapInfo.GetHeight(testPoint + offsetFromRacerBase) >
                                        passabilityHeightMapInfo2.GetHeight(testPoint + offsetFromRacerBase) &&
                                        (!waterOn || trackHeightMapInfo.GetHeight(testPoint + offsetFromRacerBase) > waterHeight)))
                                    {
                                        racerPos[racer].X += delta;
                                    }
                                    racerStuckCounter[racer] = 5;
                                }
                            }
                        }

                        // Gravity is a fixed drop per update, halved while airborne. The airborne
                        // step above carries recent height change forward, so repeated drops build
                        // up in that carried movement.
                        float gravity = 0.1f;
                        if (racerAirbourn[racer])
                        {
                            gravity = gravity * 0.5f;
                        }

                        // Where the road heightmap covers the rider, the higher of road and ground
                        // is the surface: the rider drops toward it, snaps onto it if it went
                        // below, and is marked airborne if it is still above. Off the road
                        // heightmap the height is forced to 0, and the off-road and airborne flags
                        // keep their previous values.
                        if (trackHeightMapInfo.IsOnHeightmap(racerPos[racer]))
                        {
                            if (trackHeightMapInfo.GetHeight(racerPos[racer]) > terrainHeightMapInfo.GetHeight(racerPos[racer]))
                            {
                                racerOffRoad[racer] = false;
                                racerPos[racer].Y -= gravity;
                                if (racerPos[racer].Y < trackHeightMapInfo.GetHeight(racerPos[racer]))
                                {
                                    racerAirbourn[racer] = false;
                                    racerPos[racer].Y = trackHeightMapInfo.GetHeight(racerPos[racer]);
                                }
                                else
                                {
                                    racerAirbourn[racer] = true;
                                }
                            }
                            else
                            {
                                racerOffRoad[racer] = true;
                                racerPos[racer].Y -= gravity;
                                if (racerPos[racer].Y < terrainHeightMapInfo.GetHeight(racerPos[racer]))
                                {
                                    racerAirbourn[racer] = false;
                                    racerPos[racer].Y = terrainHeightMapInfo.GetHeight(racerPos[racer]);
                                }
                                else
                                {
                                    racerAirbourn[racer] = true;
                                }
                            }
                        }
                        else
                        {
                            racerPos[racer].Y = 0;
                        }

                        // The position is stored after movement and gravity, so the slot just
                        // written holds this update's final position.
                        racerMomentumTracker[racer, momentumTrackIndex[racer]].X = racerPos[racer].X;
                        racerMomentumTracker[racer, momentumTrackIndex[racer]].Y = racerPos[racer].Y;
                        racerMomentumTracker[racer, momentumTrackIndex[racer]].Z = racerPos[racer].Z;
                        momentumTrackIndex[racer]++;
                        if (momentumTrackIndex[racer] >= momentumFramesToTrack)
                        {
                            momentumTrackIndex[racer] = 0;
                        }

                        // Pitch is speed / 10 - 1, so speed 0 maps to -1 and speed 20 to 1, played
                        // at volume 0.1 and pan 1. With four riders at full speed each adds 5, a
                        // sum of 20 per update, so the timer passes 40 about every two to three
                        // updates.
                        peddleTimer += (int)(racerSpeed[racer] / 4);
                        if (peddleTimer > peddleMax)
                        {
                            peddleTimer = 0;
                            peddle.Play(0.1f, (racerSpeed[racer] / 10) - 1, 1);
                        }

                        // The lap clock advances by the fixed frameTime, not by gameTime.
                        if (clockTicking[racer])
                        {
                            lapTime[racer] += frameTime;
                        }

                        

                        // A crossing is looked for only within 60 units of the line's centre
                        // (compared squared, 3600). The write above has already advanced
                        // momentumTrackIndex, so index - 1 is this update and index - 2, wrapped,
                        // is the previous one; an index of 1 gives slot 9. A change of side
                        // between the two marks a crossing.
                        Vector3 racerToFinishLine = FinishLinePos - racerPos[racer];
                        if (racerToFinishLine.LengthSquared() < 60*60)
                        {
                            int prevframe = momentumTrackIndex[racer] - 2;
                            if (prevframe < 0) {
                                prevframe += momentumFramesToTrack;
                            }

                            if (CheckWhichSidePointIsOn(racerPos[racer])
                                != CheckWhichSidePointIsOn(racerMomentumTracker[racer, prevframe]))
                            {
                                // angleDif is the absolute bearing difference, and a crossing
                                // counts as forward when it is under π/2 or over 3π/2, the second
                                // case covering the wrap. With FinishLineRot at 3π/2 ≈ 4.71, a
                                // bearing of 4.5 gives 0.21 (forward), while a bearing of 0.1
                                // gives 4.61, which is neither, so that crossing counts as
                                // backward.
                                float angleDif = FinishLineRot - racerBearing[racer];
                                if (angleDif < 0) { angleDif *= -1; }
                                if ((angleDif < MathHelper.PiOver2 && angleDif >= 0) ||
                                    angleDif > 3 * MathHelper.PiOver2)
                                {
                                    // A forward crossing while timing counts a lap, stores the
                                    // time of the lap just ended and restarts the clock. Going
                                    // past the race's lap count holds lap at that count and gives
                                    // a place only the first time.
                                    if (clockTicking[racer])
                                    {
                                        lap[racer]++;
                                        if (lap[racer] > ScreenManager.multiplayerNumberOfLaps)
                                        {
                                            lap[racer] = ScreenManager.multiplayerNumberOfLaps;
                                            if (finished[racer] == 0)
                                            {
                                                finished[racer] = nextFinisher;
                                                nextFinisher++;
                                                // Equality holds right after the third place is
                                                // given, which ends the race for everyone; a fourth
                                                // rider who crosses before the menus load still
                                                // receives place 4.
                                                if (nextFinisher == numPlayers)
                                                {
                                                    state = 5;
                                                }
                                            }
                                        }
                                        lastLapTime[racer] = lapTime[racer];
                                        ScreenManager.bling.Play();
                                        lapTime[racer] = new TimeSpan(0, 0, 0, 0, 0);
                                    }
                                    else if (lap[racer] == 0)
                                    {
                                        lap[racer]++;
                                    }
                                    clockTicking[racer] = true;
                                }
                                else
                                {
                                    // A backward crossing stops and zeroes the clock; lap keeps
                                    // its value.
                                    clockTicking[racer] = false;
                                    lapTime[racer] = new TimeSpan(0, 0, 0, 0, 0);
                                }

                                

                            }
                        }



                    }
                }

                // Each camera follows its rider in the same way; the four blocks below differ only
                // in slot. Riding straight along +Z, the trail point is 50 behind and the anchor
                // is clamped to 20 behind, so the camera settles at (50 + 20) / 2 = 35 units
                // behind. In a turn the trail point swings at once while the anchor moves at most
                // 1 unit per update, so the camera lags round the corner.
                cameraLookAt[0] = racerPos[0];
                cameraLookAt[0].Y += playerHeight;


                if (cameraAnchor[0].X > racerPos[0].X + 20) { cameraAnchor[0].X = racerPos[0].X + 20; }
                if (cameraAnchor[0].X < racerPos[0].X - 20) { cameraAnchor[0].X = racerPos[0].X - 20; }
                if (cameraAnchor[0].Z > racerPos[0].Z + 20) { cameraAnchor[0].Z = racerPos[0].Z + 20; }
                if (cameraAnchor[0].Z < racerPos[0].Z - 20) { cameraAnchor[0].Z = racerPos[0].Z - 20; }

                // Only X and Z of the trail point are set, so its height stays 0; the camera
                // height is replaced further down.
                cameraTrailPos[0].X = racerPos[0].X + (float)Math.Sin(racerBearing[0]) * -50f;
                cameraTrailPos[0].Z = racerPos[0].Z + (float)Math.Cos(racerBearing[0]) * -50f;

                cameraPos[0] = (cameraTrailPos[0] + cameraAnchor[0])/2;

                // The anchor steps toward the trail point by at most one unit and lands on it when
                // it is within one unit.
                Vector3 anchorChange = cameraAnchor[0] - cameraTrailPos[0];
                if (anchorChange.Length() > 1)
                {
                    anchorChange.Normalize();
                }
                cameraAnchor[0] -= anchorChange;

                // effects
                GamePadState gamepad = GamePad.GetState(PIs[0]);

                // While the right stick is off centre, the camera is placed 25 units from the
                // rider toward the smoothed stick direction turned by the rider's bearing. The
                // countdown leaves the smoothed stick at zero, which has no direction.
                if (gamepad.ThumbSticks.Right.Length() > 0 && (avgStickRightX[0] != 0 || avgStickRightY[0] != 0))
                {
                    offset[0] = new Vector3((float)(Math.Sin(racerBearing[0]) * -avgStickRightY[0] + Math.Cos(racerBearing[0]) * avgStickRightX[0]), 0,
                        (float)(Math.Cos(racerBearing[0]) * -avgStickRightY[0] - Math.Sin(racerBearing[0]) * avgStickRightX[0]));
                    offset[0].Normalize();
                    cameraPos[0] = racerPos[0] + offset[0] * 25;
                }
                // The target height above the rider is the ground rise from rider to camera plus
                // playerHeight, floored at waterHeight + 20 (-75 on a track with water at -95),
                // and 0 when either point is off the ground heightmap. Averaging ten targets turns
                // a jump into a ramp: a sudden 12-unit rise moves the camera a tenth of the way
                // per update until it is 22 above the rider after ten updates.
                if (terrainHeightMapInfo.IsOnHeightmap(cameraPos[0]) &&
                terrainHeightMapInfo.IsOnHeightmap(racerPos[0]))
                {
                    frameTrackerHeight[0, trackerFrameHeight[0]] = terrainHeightMapInfo.GetHeight(cameraPos[0]) - terrainHeightMapInfo.GetHeight(racerPos[0]) + playerHeight;
                    if (frameTrackerHeight[0, trackerFrameHeight[0]] < waterHeight + playerHeight * 2)
                    {
                        frameTrackerHeight[0, trackerFrameHeight[0]] = waterHeight + playerHeight * 2;
                    }
                }
                else
                {
                    frameTrackerHeight[0, trackerFrameHeight[0]] = 0;
                }
                // This ring advances once per update for each camera, during the countdown as well
                // as the race.
                trackerFrameHeight[0]++;
                if (trackerFrameHeight[0] >= framesToTrackHeight)
                {
                    trackerFrameHeight[0] = 0;
                }
                averageHeight[0] = 0;
                for (int i = 0; i < framesToTrackHeight; i++)
                {
                    averageHeight[0] += frameTrackerHeight[0, i];
                }
                averageHeight[0] /= framesToTrackHeight;
                cameraPos[0].Y = racerPos[0].Y + averageHeight[0];





                // Slot 1 (top-right viewport) repeats the follow, right-stick and height steps of
                // slot 0 with its own anchor and rings.
                cameraLookAt[1] = racerPos[1];
                cameraLookAt[1].Y += playerHeight;


                if (cameraAnchor[1].X > racerPos[1].X + 20) { cameraAnchor[1].X = racerPos[1].X + 20; }
                if (cameraAnchor[1].X < racerPos[1].X - 20) { cameraAnchor[1].X = racerPos[1].X - 20; }
                if (cameraAnchor[1].Z > racerPos[1].Z + 20) { cameraAnchor[1].Z = racerPos[1].Z + 20; }
                if (cameraAnchor[1].Z < racerPos[1].Z - 20) { cameraAnchor[1].Z = racerPos[1].Z - 20; }

                cameraTrailPos[1].X = racerPos[1].X + (float)Math.Sin(racerBearing[1]) * -50f;
                cameraTrailPos[1].Z = racerPos[1].Z + (float)Math.Cos(racerBearing[1]) * -50f;

                cameraPos[1] = (cameraTrailPos[1] + cameraAnchor[1]) / 2;

                anchorChange = cameraAnchor[1] - cameraTrailPos[1];
                if (anchorChange.Length() > 1)
                {
                    anchorChange.Normalize();
                }
                cameraAnchor[1] -= anchorChange;

                // effects
                gamepad = GamePad.GetState(PIs[1]);

                if (gamepad.ThumbSticks.Right.Length() > 0 && (avgStickRightX[1] != 0 || avgStickRightY[1] != 0))
                {
                    offset[1] = new Vector3((float)(Math.Sin(racerBearing[1]) * -avgStickRightY[1] + Math.Cos(racerBearing[1]) * avgStickRightX[1]), 0,
                        (float)(Math.Cos(racerBearing[1]) * -avgStickRightY[1] - Math.Sin(racerBearing[1]) * avgStickRightX[1]));
                    offset[1].Normalize();
                    cameraPos[1] = racerPos[1] + offset[1] * 25;
                }
                if (terrainHeightMapInfo.IsOnHeightmap(cameraPos[1]) &&
                terrainHeightMapInfo.IsOnHeightmap(racerPos[1]))
                {
                    frameTrackerHeight[1, trackerFrameHeight[1]] = terrainHeightMapInfo.GetHeight(cameraPos[1]) - terrainHeightMapInfo.GetHeight(racerPos[1]) + playerHeight;
                    if (frameTrackerHeight[1, trackerFrameHeight[1]] < waterHeight + playerHeight * 2)
                    {
                        frameTrackerHeight[1, trackerFrameHeight[1]] = waterHeight + playerHeight * 2;
                    }
                }
                else
                {
                    frameTrackerHeight[1, trackerFrameHeight[1]] = 0;
                }
                trackerFrameHeight[1]++;
                if (trackerFrameHeight[1] >= framesToTrackHeight)
                {
                    trackerFrameHeight[1] = 0;
                }
                averageHeight[1] = 0;
                for (int i = 0; i < framesToTrackHeight; i++)
                {
                    averageHeight[1] += frameTrackerHeight[1, i];
                }
                averageHeight[1] /= framesToTrackHeight;
                cameraPos[1].Y = racerPos[1].Y + averageHeight[1];




                // Slot 2 (bottom-left viewport), same steps with its own anchor and rings.
                cameraLookAt[2] = racerPos[2];
                cameraLookAt[2].Y += playerHeight;


                if (cameraAnchor[2].X > racerPos[2].X + 20) { cameraAnchor[2].X = racerPos[2].X + 20; }
                if (cameraAnchor[2].X < racerPos[2].X - 20) { cameraAnchor[2].X = racerPos[2].X - 20; }
                if (cameraAnchor[2].Z > racerPos[2].Z + 20) { cameraAnchor[2].Z = racerPos[2].Z + 20; }
                if (cameraAnchor[2].Z < racerPos[2].Z - 20) { cameraAnchor[2].Z = racerPos[2].Z - 20; }

                cameraTrailPos[2].X = racerPos[2].X + (float)Math.Sin(racerBearing[2]) * -50f;
                cameraTrailPos[2].Z = racerPos[2].Z + (float)Math.Cos(racerBearing[2]) * -50f;

                cameraPos[2] = (cameraTrailPos[2] + cameraAnchor[2]) / 2;

                anchorChange = cameraAnchor[2] - cameraTrailPos[2];
                if (anchorChange.Length() > 1)
                {
                    anchorChange.Normalize();
                }
                cameraAnchor[2] -= anchorChange;

                // effects
                gamepad = GamePad.GetState(PIs[2]);

                if (gamepad.ThumbSticks.Right.Length() > 0 && (avgStickRightX[2] != 0 || avgStickRightY[2] != 0))
                {
                    offset[2] = new Vector3((float)(Math.Sin(racerBearing[2]) * -avgStickRightY[2] + Math.Cos(racerBearing[2]) * avgStickRightX[2]), 0,
                        (float)(Math.Cos(racerBearing[2]) * -avgStickRightY[2] - Math.Sin(racerBearing[2]) * avgStickRightX[2]));
                    offset[2].Normalize();
                    cameraPos[2] = racerPos[2] + offset[2] * 25;
                }
                if (terrainHeightMapInfo.IsOnHeightmap(cameraPos[2]) &&
                terrainHeightMapInfo.IsOnHeightmap(racerPos[2]))
                {
                    frameTrackerHeight[2, trackerFrameHeight[2]] = terrainHeightMapInfo.GetHeight(cameraPos[2]) - terrainHeightMapInfo.GetHeight(racerPos[2]) + playerHeight;
                    if (frameTrackerHeight[2, trackerFrameHeight[2]] < waterHeight + playerHeight * 2)
                    {
                        frameTrackerHeight[2, trackerFrameHeight[2]] = waterHeight + playerHeight * 2;
                    }
                }
                else
                {
                    frameTrackerHeight[2, trackerFrameHeight[2]] = 0;
                }
                trackerFrameHeight[2]++;
                if (trackerFrameHeight[2] >= framesToTrackHeight)
                {
                    trackerFrameHeight[2] = 0;
                }
                averageHeight[2] = 0;
                for (int i = 0; i < framesToTrackHeight; i++)
                {
                    averageHeight[2] += frameTrackerHeight[2, i];
                }
                averageHeight[2] /= framesToTrackHeight;
                cameraPos[2].Y = racerPos[2].Y + averageHeight[2];




                // Slot 3 (bottom-right viewport), same steps; the minimap is centred on this
                // viewport's top-left corner.
                cameraLookAt[3] = racerPos[3];
                cameraLookAt[3].Y += playerHeight;


                if (cameraAnchor[3].X > racerPos[3].X + 20) { cameraAnchor[3].X = racerPos[3].X + 20; }
                if (cameraAnchor[3].X < racerPos[3].X - 20) { cameraAnchor[3].X = racerPos[3].X - 20; }
                if (cameraAnchor[3].Z > racerPos[3].Z + 20) { cameraAnchor[3].Z = racerPos[3].Z + 20; }
                if (cameraAnchor[3].Z < racerPos[3].Z - 20) { cameraAnchor[3].Z = racerPos[3].Z - 20; }

                cameraTrailPos[3].X = racerPos[3].X + (float)Math.Sin(racerBearing[3]) * -50f;
                cameraTrailPos[3].Z = racerPos[3].Z + (float)Math.Cos(racerBearing[3]) * -50f;

                cameraPos[3] = (cameraTrailPos[3] + cameraAnchor[3]) / 2;

                anchorChange = cameraAnchor[3] - cameraTrailPos[3];
                if (anchorChange.Length() > 1)
                {
                    anchorChange.Normalize();
                }
                cameraAnchor[3] -= anchorChange;

                // effects
                gamepad = GamePad.GetState(PIs[3]);

                if (gamepad.ThumbSticks.Right.Length() > 0 && (avgStickRightX[3] != 0 || avgStickRightY[3] != 0))
                {
                    offset[3] = new Vector3((float)(Math.Sin(racerBearing[3]) * -avgStickRightY[3] + Math.Cos(racerBearing[3]) * avgStickRightX[3]), 0,
                        (float)(Math.Cos(racerBearing[3]) * -avgStickRightY[3] - Math.Sin(racerBearing[3]) * avgStickRightX[3]));
                    offset[3].Normalize();
                    cameraPos[3] = racerPos[3] + offset[3] * 25;
                }
                if (terrainHeightMapInfo.IsOnHeightmap(cameraPos[3]) &&
                terrainHeightMapInfo.IsOnHeightmap(racerPos[3]))
                {
                    frameTrackerHeight[3, trackerFrameHeight[3]] = terrainHeightMapInfo.GetHeight(cameraPos[3]) - terrainHeightMapInfo.GetHeight(racerPos[3]) + playerHeight;
                    if (frameTrackerHeight[3, trackerFrameHeight[3]] < waterHeight + playerHeight * 2)
                    {
                        frameTrackerHeight[3, trackerFrameHeight[3]] = waterHeight + playerHeight * 2;
                    }
                }
                else
                {
                    frameTrackerHeight[3, trackerFrameHeight[3]] = 0;
                }
                trackerFrameHeight[3]++;
                if (trackerFrameHeight[3] >= framesToTrackHeight)
                {
                    trackerFrameHeight[3] = 0;
                }
                averageHeight[3] = 0;
                for (int i = 0; i < framesToTrackHeight; i++)
                {
                    averageHeight[3] += frameTrackerHeight[3, i];
                }
                averageHeight[3] /= framesToTrackHeight;
                cameraPos[3].Y = racerPos[3].Y + averageHeight[3];


                // Whatever the averaging gives, a camera ends each active update at least
                // playerHeight / 2 = 5 units above its rider.
                for (int i = 0; i < numPlayers; i++)
                {
                    if (cameraPos[i].Y < racerPos[i].Y + playerHeight / 2)
                    {
                        cameraPos[i].Y = racerPos[i].Y + playerHeight / 2;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the sign of the cross product of Post1→Post2 with Post1→point in the X-Z plane.
        /// Positive gives true; zero or negative gives false, so a point exactly on the line counts
        /// with the false side. With posts at X -50 and +50 on one Z, a point with larger Z returns
        /// true.
        /// </summary>
        public bool CheckWhichSidePointIsOn(Vector3 testPoint)
        {
            float crossProduct = (FinishLinePost2.X - FinishLinePost1.X) * (testPoint.Z - FinishLinePost1.Z) -
                     (FinishLinePost2.Z - FinishLinePost1.Z) * (testPoint.X - FinishLinePost1.X);
            if (crossProduct > 0)
                return true;
            else
                return false;
        }


        /// <summary>
        /// Lets the game respond to player input. Unlike the Update method,
        /// this will only be called when the gameplay screen is active.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            // A null input throws at once, before any player state is read.
            if (input == null)
                throw new ArgumentNullException("input");

            

            // Look up inputs for the active player profile.
            int playerIndex = (int)ControllingPlayer.Value;

            // Keyboard and gamepad state are read only for ControllingPlayer and feed the
            // disconnect check; zoom and pause are checked for each slot's own controller.
            KeyboardState keyboardState = input.CurrentKeyboardStates[playerIndex];
            GamePadState gamePadState = input.CurrentGamePadStates[playerIndex];

            PlayerIndex player;

            // Y steps the zoom 1 → 1.6 → 2.2, then 2.8 exceeds 2.5 and it returns to 1; the field
            // of view is π/4 divided by it, about 45°, 28° and 20°.
            for (int i = 0; i< numPlayers; i++)
            {
                if (input.IsNewButtonPress(Buttons.Y,
                                           PIs[i],
                                           out player))
                {
                    racerCameraZoom[i] += 0.6f;
                    if (racerCameraZoom[i] > 2.5f) { racerCameraZoom[i] = 1; }
                }
            }


            // The game pauses either if the user presses the pause button, or if
            // they unplug the active gamepad. This requires us to keep track of
            // whether a gamepad was ever plugged in, because we don't want to pause
            // on PC if they are playing with a keyboard and have no gamepad at all!
            bool gamePadDisconnected = !gamePadState.IsConnected &&
                                       input.GamePadWasConnected[playerIndex];

            if (gamePadDisconnected)
            {
                ScreenManager.AddScreen(new PauseMenuScreen(), ControllingPlayer);
            }

            // A pause press from any slot opens the pause menu with that slot's controller as its
            // controlling player.
            for (int i = 0; i < numPlayers; i++)
            {
                if (input.IsPauseGame(PIs[i]))
                {
                    ScreenManager.AddScreen(new PauseMenuScreen(), PIs[i]);
                }
            }
        }


    /// <summary>
    /// Order matters: the matrices are rebuilt first, the water maps need reflectionViewMatrix and
    /// camera 0's matrices, and drawArtyFarty runs before the HUD because it can end by drawing the
    /// post-processed scene over the whole back buffer.
    /// </summary>
    public override void Draw(GameTime gameTime)
       {
           ScreenManager.musicPlayer.showInfo = false;

           time += 0.0002f;
           if (time > 1)
               time -= 1f;

           Vector3 cameraDirection = cameraPos[0] - cameraLookAt[0];
           cameraDirection.Normalize();

           // The ratio comes from the device's current viewport; at full screen 1280/720 ≈ 1.78,
           // and a 639×359 quarter is also ≈ 1.78, so the quarters are not stretched. Each
           // projection divides π/4 by that camera's zoom, with near and far planes at 1 and
           // farPlaneDist.
           aspectRatio = (float)ScreenManager.GraphicsDevice.Viewport.Width /
                    (float)ScreenManager.GraphicsDevice.Viewport.Height;

           // Projection matrices

           projection[0] =
               Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4 / racerCameraZoom[0],
                                                   aspectRatio,
                                                   1,
                                                   farPlaneDist);
           // View matrices
           viewMatrix[0] = Matrix.CreateLookAt(cameraPos[0], cameraLookAt[0], Vector3.Up);

           // Projection matrices
           projection[1] =
               Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4 / racerCameraZoom[1],
                                                   aspectRatio,
                                                   1,
                                                   farPlaneDist);

           // View matrices
           viewMatrix[1] = Matrix.CreateLookAt(cameraPos[1], cameraLookAt[1], Vector3.Up);

           // Projection matrices
           projection[2] =
               Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4 / racerCameraZoom[2],
                                                   aspectRatio,
                                                   1,
                                                   farPlaneDist);

           // View matrices
           viewMatrix[2] = Matrix.CreateLookAt(cameraPos[2], cameraLookAt[2], Vector3.Up);

           // Projection matrices
           projection[3] =
               Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4 / racerCameraZoom[3],
                                                   aspectRatio,
                                                   1,
                                                   farPlaneDist);

           // View matrices
           viewMatrix[3] = Matrix.CreateLookAt(cameraPos[3], cameraLookAt[3], Vector3.Up);

           // set up water stuff
           Vector3 reflCameraPosition = cameraPos[0];
           // Camera 0's position and target are mirrored in the water plane, y' = 2h - y: with h =
           // -95, a camera at y -80 moves to -110.
           reflCameraPosition.Y = -cameraPos[0].Y + waterHeight * 2;
           Vector3 reflTargetPos = cameraLookAt[0];
           reflTargetPos.Y = -cameraLookAt[0].Y + waterHeight * 2;

           Vector3 cameraRight = -cameraDirection;
           cameraRight.Y = -cameraDirection.Y;
           cameraRight.Normalize();

           reflectionViewMatrix = Matrix.CreateLookAt(reflCameraPosition, reflTargetPos, Vector3.Up);
           // Both maps are drawn before the main pass because they switch render targets and the
           // main pass samples them; on tracks without water they are not refreshed.
           if (waterOn)
           {
               DrawRefractionMap();
               DrawReflectionMap();
           }

           // change back to full viewport to clear it
           ScreenManager.GraphicsDevice.Viewport = fullViewport;
           // Only colour is cleared, across the full viewport, so the gaps between quarters stay
           // black.
           ScreenManager.GraphicsDevice.Clear(ClearOptions.Target, Color.Black, 0, 0);

           // set some up some renderstates
           ScreenManager.GraphicsDevice.RenderState.DepthBufferEnable = true;
           // SpriteBatch changes render and sampler states, so the 3D states are set again before
           // drawing; wrap addressing lets textures repeat beyond 0 to 1.
           ScreenManager.GraphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
           ScreenManager.GraphicsDevice.RenderState.AlphaBlendEnable = false;
           ScreenManager.GraphicsDevice.RenderState.AlphaTestEnable = false;
           ScreenManager.GraphicsDevice.SamplerStates[0].AddressU = TextureAddressMode.Wrap;
           ScreenManager.GraphicsDevice.SamplerStates[0].AddressV = TextureAddressMode.Wrap;
           spriteBatch = this.ScreenManager.SpriteBatch;

           drawArtyFarty();


           // back to full viewport for a full window HUD
           ScreenManager.GraphicsDevice.Viewport = fullViewport;

           // go back to sprite batch blend 
           spriteBatch.Begin();
           // World X and Z from -1275 to 1275 map linearly onto the minimap as (x + 1275) / 2550
           // of its size; at 1280×720 a rider at X 0 lands at 491 + 150 = 641. Each marker is
           // tinted with its slot's colour and turned by the negated bearing.
           spriteBatch.Draw(map, mapTangle, Color.White);
           Vector2 markerPosition;
           markerPosition = new Vector2();
           markerPosition.X = (((racerPos[0].X + 1275) / 2550) * mapTangle.Width) + mapTangle.X;
           markerPosition.Y = (((racerPos[0].Z + 1275) / 2550) * mapTangle.Height) + mapTangle.Y;
           Rectangle markerRectangle = new Rectangle((int)(markerPosition.X), (int)(markerPosition.Y), 30, 30);
           spriteBatch.Draw(marker, markerRectangle, null, playerColours[0], -racerBearing[0], new Vector2(30, 30), SpriteEffects.None, 0);
           markerPosition.X = (((racerPos[1].X + 1275) / 2550) * mapTangle.Width) + mapTangle.X;
           markerPosition.Y = (((racerPos[1].Z + 1275) / 2550) * mapTangle.Height) + mapTangle.Y;
           markerRectangle = new Rectangle((int)(markerPosition.X), (int)(markerPosition.Y), 30, 30);
           spriteBatch.Draw(marker, markerRectangle, null, playerColours[1], -racerBearing[1], new Vector2(30, 30), SpriteEffects.None, 0);
           markerPosition.X = (((racerPos[2].X + 1275) / 2550) * mapTangle.Width) + mapTangle.X;
           markerPosition.Y = (((racerPos[2].Z + 1275) / 2550) * mapTangle.Height) + mapTangle.Y;
           markerRectangle = new Rectangle((int)(markerPosition.X), (int)(markerPosition.Y), 30, 30);
           spriteBatch.Draw(marker, markerRectangle, null, playerColours[2], -racerBearing[2], new Vector2(30, 30), SpriteEffects.None, 0);
           markerPosition.X = (((racerPos[3].X + 1275) / 2550) * mapTangle.Width) + mapTangle.X;
           markerPosition.Y = (((racerPos[3].Z + 1275) / 2550) * mapTangle.Height) + mapTangle.Y;
           markerRectangle = new Rectangle((int)(markerPosition.X), (int)(markerPosition.Y), 30, 30);
           spriteBatch.Draw(marker, markerRectangle, null, playerColours[3], -racerBearing[3], new Vector2(30, 30), SpriteEffects.None, 0);





           Vector2 finishLinePosition;
           finishLinePosition = new Vector2();
           finishLinePosition.X = ((FinishLinePos.X + 1275)/2550)*mapTangle.Width + mapTangle.X;
           finishLinePosition.Y = ((FinishLinePos.Z + 1275)/2550)*mapTangle.Height + mapTangle.Y;
           Rectangle finishLineRectangle = new Rectangle((int)(finishLinePosition.X), (int)(finishLinePosition.Y), 10, 40);
           // The finish-line mark uses the same mapping and is turned by π/2 - FinishLineRot.
           spriteBatch.Draw(finishLineTEX, finishLineRectangle, null, Color.White, MathHelper.PiOver2 - FinishLineRot, new Vector2(0, 120), SpriteEffects.None, 0);
           // The four lap lines sit against the horizontal split: slots 0 and 1 just above it and
           // slots 2 and 3 just below, with the right-hand pair offset by the first quarter's
           // width.
           spriteBatch.DrawString(gameFont, ScreenManager.multiplayerNames[0] + "  -  Lap  " +
               lap[0] + " / " + ScreenManager.multiplayerNumberOfLaps, new Vector2(100,
               splitViewport[0].Height - 35), playerColours[0], 0, Vector2.Zero, 0.65f, SpriteEffects.None, 0);
           spriteBatch.DrawString(gameFont, ScreenManager.multiplayerNames[1] + "  -  Lap  " +
               lap[1] + " / " + ScreenManager.multiplayerNumberOfLaps, new Vector2(splitViewport[0].Width + 150,
               splitViewport[0].Height - 35), playerColours[1], 0, Vector2.Zero, 0.65f, SpriteEffects.None, 0);
           spriteBatch.DrawString(gameFont, ScreenManager.multiplayerNames[2] + "  -  Lap  " +
               lap[2] + " / " + ScreenManager.multiplayerNumberOfLaps, new Vector2(100,
               splitViewport[0].Height + 10), playerColours[2], 0, Vector2.Zero, 0.65f, SpriteEffects.None, 0);
           spriteBatch.DrawString(gameFont, ScreenManager.multiplayerNames[3] + "  -  Lap  "
               + lap[3] + " / " + ScreenManager.multiplayerNumberOfLaps, new Vector2(splitViewport[0].Width + 150,
               splitViewport[0].Height + 10), playerColours[3], 0, Vector2.Zero, 0.65f, SpriteEffects.None, 0);

           // rankingColors is indexed by place - 1, so it needs an entry for every place handed
           // out, up to 4.
           if (finished[0] > 0)
           {
               spriteBatch.DrawString(bigFont, getPlaceString(finished[0]),
                   new Vector2(150, 10), ScreenManager.rankingColors[finished[0] - 1]);
           }
           if (finished[1] > 0)
           {
               spriteBatch.DrawString(bigFont, getPlaceString(finished[1]),
                   new Vector2(splitViewport[1].X + 150, splitViewport[1].Y + 10), ScreenManager.rankingColors[finished[1] - 1]);
           }
           if (finished[2] > 0)
           {
               spriteBatch.DrawString(bigFont, getPlaceString(finished[2]),
                   new Vector2(150, splitViewport[2].Y + 10), ScreenManager.rankingColors[finished[2] - 1]);
           }
           if (finished[3] > 0)
           {
               spriteBatch.DrawString(bigFont, getPlaceString(finished[3]),
                   new Vector2(splitViewport[3].X + 150, splitViewport[3].Y + 10), ScreenManager.rankingColors[finished[3] - 1]);
           }

           // State 1 shows 3, state 2 shows 2 and state 3 shows 1, in each quarter's top-left
           // area; nothing is shown during state 0.
           if (state < 4 && state > 0)
           {
               spriteBatch.DrawString(bigFont, (4-state).ToString(), new Vector2(150, 10), playerColours[0]);
               spriteBatch.DrawString(bigFont, (4 - state).ToString(), new Vector2(splitViewport[3].X + 150, 10), playerColours[1]);
               spriteBatch.DrawString(bigFont, (4 - state).ToString(), new Vector2(150, splitViewport[3].Y + 10), playerColours[2]);
               spriteBatch.DrawString(bigFont, (4 - state).ToString(), new Vector2(splitViewport[3].X + 150, splitViewport[3].Y + 10), playerColours[3]);
           }

           spriteBatch.End();


           // During the screen's transitions the whole frame is faded toward black.
           if (TransitionPosition > 0)
               ScreenManager.FadeBackBufferToBlack(255 - TransitionAlpha);
       }

        /// <summary>
        /// Any value other than 1, 2 or 3 gives "4th", including 0.
        /// </summary>
        public String getPlaceString(int place)
        {
            if (place == 1) { return "1st"; }
            if (place == 2) { return "2nd"; }
            if (place == 3) { return "3rd"; }
            return "4th";
        }

        #region Drawing


        /// <summary>
        /// Draws the gameplay screen.
        /// </summary>
       public void drawArtyFarty()
       {
           // Track, bumpers and scenery are switched to clones of the cartoon effect once. From
           // then on they must be drawn with drawPartArtyFarty, because drawPart sets no
           // technique on their effects.
           if (changeEffect)
           {
               ChangeEffectUsedByModel(track, cartoonEffect);
               ChangeEffectUsedByModel(bumpers, cartoonEffect);
               ChangeEffectUsedByModel(scenery, cartoonEffect);

               changeEffect = false;
           }

           // Render the scene, storing the per-pixel depth and normal values.
           // These will be used later for performing edge detection.
           ScreenManager.GraphicsDevice.SetRenderTarget(0, normalDepthRenderTarget);
           // Pass one runs only with edge detection on and draws each viewport into the
           // normal-depth target: the track, bumpers and scenery with the NormalDepth technique,
           // and the finish line, terrain, riders and water with their own effects. The target is
           // cleared once before the loop, and each viewport draws only its own quarter.
           ScreenManager.GraphicsDevice.Clear(Color.Black);
           for (int viewportNumb = 0; viewportNumb < numPlayers; viewportNumb++)
           {
               if (Settings.EnableEdgeDetect)
               {
                   ScreenManager.GraphicsDevice.Viewport = splitViewport[viewportNumb];
                   drawPartArtyFarty(track, Vector3.Zero, 0, "NormalDepth", viewportNumb);
                   drawPartArtyFarty(bumpers, Vector3.Zero, 0, "NormalDepth", viewportNumb);
                   drawPartArtyFarty(scenery, Vector3.Zero, 0, "NormalDepth", viewportNumb);
                   drawPart(FinishLine, FinishLinePos, FinishLineRot, viewportNumb);
                       drawPart(terrain, Vector3.Zero, 0, viewportNumb);
                   for (int i = 0; i < numPlayers; i++)
                   {
                       // Each rider is turned a quarter turn about X, then by its bearing, then
                       // moved to its position. No World value is set on the skinned effect, so
                       // this placement is multiplied into View, using a look-at rebuilt from the
                       // same camera fields as viewMatrix.
                       Matrix[] skinTransforms = racerAnimationPlayer[i].GetSkinTransforms();
                       Matrix racerWorld = Matrix.CreateRotationX(-MathHelper.PiOver2)
                           * Matrix.CreateRotationY(racerBearing[i]) * Matrix.CreateTranslation(racerPos[i]);
                       // Tell the bike what interpolated matrices to use for rendering
                       Matrix racerWorldView = racerWorld * Matrix.CreateLookAt(cameraPos[viewportNumb], cameraLookAt[viewportNumb], Vector3.Up);
                       foreach (ModelMesh modelMesh in (racer[i]).Meshes)
                       {
                            foreach (Effect effect in modelMesh.Effects)
                            {
                                effect.Parameters["Bones"].SetValue(skinTransforms);
                                effect.Parameters["View"].SetValue(racerWorldView);
                                effect.Parameters["Projection"].SetValue(projection[viewportNumb]);
                            }
                            modelMesh.Draw();
                       }
                   }
                   if (waterOn)
                   DrawWater(time, viewportNumb);
               }
           }

           // The coloured pass goes to sceneRenderTarget when a post effect will read it, and
           // otherwise straight to the back buffer.
           if(Settings.EnableEdgeDetect || Settings.EnableSketch)
               ScreenManager.GraphicsDevice.SetRenderTarget(0, sceneRenderTarget);
           else // If no postprocess effects are being used, draw straight to the backbuffer.
               ScreenManager.GraphicsDevice.SetRenderTarget(0, null);

           ScreenManager.GraphicsDevice.Clear(Color.Black);

           // re-render the scene, using a regular non-photorealistic technique.
           string effectTechniqueName;
           // Toon shading picks the "Toon" technique of the cartoon clones, otherwise "Lambert".
           if (Settings.EnableToonShading)
               effectTechniqueName = "Toon";
           else
               effectTechniqueName = "Lambert";

           
           // Pass two draws each viewport into its quarter. The sky dome is centred on that
           // viewport's camera so it moves with the view, and water is drawn after the solid
           // scenery and before the riders.
           for (int viewportNumb = 0; viewportNumb < numPlayers; viewportNumb++)
           {
               
               ScreenManager.GraphicsDevice.Viewport = splitViewport[viewportNumb];

               drawPartArtyFarty(track, Vector3.Zero, 0, effectTechniqueName, viewportNumb);
               drawPartArtyFarty(bumpers, Vector3.Zero, 0, effectTechniqueName, viewportNumb);
               drawPartArtyFarty(scenery, Vector3.Zero, 0, effectTechniqueName, viewportNumb);
               drawPart(FinishLine, FinishLinePos, FinishLineRot, viewportNumb);
               drawPart(terrain, Vector3.Zero, 0, viewportNumb);
               drawPart(skyDome, cameraPos[viewportNumb], skyDomeRot, viewportNumb);
               if (waterOn)
                   DrawWater(time, viewportNumb);
               for (int i = 0; i < numPlayers; i++)
               {
                   Matrix[] skinTransforms = racerAnimationPlayer[i].GetSkinTransforms();
                   Matrix racerWorld = Matrix.CreateRotationX(-MathHelper.PiOver2)
                       * Matrix.CreateRotationY(racerBearing[i]) * Matrix.CreateTranslation(racerPos[i]);
                   // Tell the bike what interpolated matrices to use for rendering
                   Matrix racerWorldView = racerWorld * Matrix.CreateLookAt(cameraPos[viewportNumb], cameraLookAt[viewportNumb], Vector3.Up);
                    foreach (ModelMesh modelMesh in (racer[i]).Meshes)
                    {
                        foreach (Effect effect in modelMesh.Effects)
                        {
                            effect.Parameters["Bones"].SetValue(skinTransforms);
                            effect.Parameters["View"].SetValue(racerWorldView);
                            effect.Parameters["Projection"].SetValue(projection[viewportNumb]);
                        }
                        modelMesh.Draw();
                    }
               }
           }


           // Unsetting the target resolves sceneRenderTarget so ApplyPostprocess can read its
           // texture.
           if (Settings.EnableEdgeDetect || Settings.EnableSketch)
           {
               // Reset the render target and apply the postprocess effect.
               ScreenManager.GraphicsDevice.SetRenderTarget(0, null);

               ApplyPostprocess();
           }

       }


       /// <summary>
       /// Applies the postprocess image effects.
       /// </summary>
       void ApplyPostprocess()
       {
           // Runs only when edge detection or sketching is on, so the final else below is reached
           // only with sketching on. Sketch parameters are set only for sketching and edge
           // parameters only for edge detection; NormalDepthTexture comes from pass one in
           // drawArtyFarty.
           EffectParameterCollection parameters = postprocessEffect.Parameters;

           // Look up the sketch postprocess effect settings.
           if (Settings.EnableSketch)
           {
               parameters["SketchThreshold"].SetValue(Settings.SketchThreshold);
               parameters["SketchBrightness"].SetValue(Settings.SketchBrightness);
               parameters["SketchJitter"].SetValue(sketchJitter);
               parameters["SketchTexture"].SetValue(sketchTexture);
           }
           // Look up the edge detection postprocess effect settings.
           string technique;
           // Edge detection with sketching picks EdgeDetectColorSketch or EdgeDetectMonoSketch by
           // SketchInColor, edge detection alone picks EdgeDetect, and sketching alone picks
           // ColorSketch or MonoSketch.
           if (Settings.EnableEdgeDetect)
           {
               Vector2 resolution = new Vector2(sceneRenderTarget.Width, sceneRenderTarget.Height);
               Texture2D normalDepthTexture = normalDepthRenderTarget.GetTexture();

               parameters["EdgeWidth"].SetValue(Settings.EdgeWidth);
               parameters["EdgeIntensity"].SetValue(Settings.EdgeIntensity);
               parameters["ScreenResolution"].SetValue(resolution);
               parameters["NormalDepthTexture"].SetValue(normalDepthTexture);

               if (Settings.EnableSketch)
               {
                   if (Settings.SketchInColor)
                       technique = "EdgeDetectColorSketch";
                   else
                       technique = "EdgeDetectMonoSketch";
               }
               else
               {
                   technique = "EdgeDetect";
               }
           }
           else
           {
               if (Settings.SketchInColor)
                   technique = "ColorSketch";
               else
                   technique = "MonoSketch";
           }

           postprocessEffect.CurrentTechnique = postprocessEffect.Techniques[technique];

           // No blending, so the processed scene replaces the back buffer. Immediate sorting sets
           // the sprite batch's own shaders at Begin, so the effect pass begun below replaces them
           // for the draw; the pass must end only after SpriteBatch.End.
           this.ScreenManager.SpriteBatch.Begin(SpriteBlendMode.None,
                                 SpriteSortMode.Immediate,
                                 SaveStateMode.None);

           // Activate the appropriate effect technique.
           postprocessEffect.Begin();
           // Only the first pass of the chosen technique is applied.
           postprocessEffect.CurrentTechnique.Passes[0].Begin();

           // Draw a fullscreen sprite to apply the postprocessing effect.
           this.ScreenManager.SpriteBatch.Draw(sceneRenderTarget.GetTexture(), Vector2.Zero, Color.White);
           this.ScreenManager.SpriteBatch.End();

           postprocessEffect.CurrentTechnique.Passes[0].End();
           postprocessEffect.End();
       }


       /// <summary>
       /// Helper draws the scene with a non-photorealistic rendering technique,
       /// using the specified effect to fill in the scene colors.
       /// </summary>
       public void drawPartArtyFarty(Model model, Vector3 modelPos, float modelBearing, string effectTechniqueName, int cameraNumber)
       {
           // Expects a model already on cartoon clones, whose effects have the named technique and
           // World, View and Projection parameters. Each mesh's world is its bone transform, then
           // modelBearing about Y, then a move to modelPos.
           RenderState renderState = ScreenManager.GraphicsDevice.RenderState;
           renderState.AlphaBlendEnable = false;
           renderState.AlphaTestEnable = false;
           renderState.DepthBufferEnable = true;

           Matrix[] transforms = new Matrix[model.Bones.Count];
           model.CopyAbsoluteBoneTransformsTo(transforms);
           foreach (ModelMesh mesh in model.Meshes)
           {
               foreach (Effect effect in mesh.Effects)
               {
                   effect.CurrentTechnique = effect.Techniques[effectTechniqueName];
                   Matrix meshWorld = transforms[mesh.ParentBone.Index] * Matrix.CreateRotationY(modelBearing) * Matrix.CreateTranslation(modelPos);
                   effect.Parameters["World"].SetValue(meshWorld);
                   effect.Parameters["View"].SetValue(viewMatrix[cameraNumber]);
                   effect.Parameters["Projection"].SetValue(projection[cameraNumber]);
               }
               mesh.Draw();
           }
       }

       /// <summary>
       /// The first pass clones the replacement effect once for each distinct BasicEffect, copying
       /// its texture and texture flag, so meshes that share a BasicEffect share one clone; the
       /// second pass points each mesh part at its clone. The loop casts every effect to
       /// BasicEffect, so a model already switched, such as a second reference to the blankScenery
       /// model, throws on its first mesh. The empty catch then leaves it as it is, with any meshes
       /// switched before a failure kept.
       /// </summary>
       private static void ChangeEffectUsedByModel(Model model, Effect replacementEffect)
       {
           try
           {
               // Table mapping the original effects to our replacement versions.
               Dictionary<Effect, Effect> effectMapping = new Dictionary<Effect, Effect>();

               foreach (ModelMesh mesh in model.Meshes)
               {
                   // First pass: scan over all the original effects set on this model,
                   // build up a table of corresponding cloned effect replacements.
                   foreach (BasicEffect oldEffect in mesh.Effects)
                   {
                       if (!effectMapping.ContainsKey(oldEffect))
                       {
                           Effect newEffect = replacementEffect.Clone(replacementEffect.GraphicsDevice);
                           newEffect.Parameters["Texture"].SetValue(oldEffect.Texture);
                           newEffect.Parameters["TextureEnabled"].SetValue(oldEffect.TextureEnabled);
                           effectMapping.Add(oldEffect, newEffect);
                       }
                   }
                   // Second pass: replace all the mesh pars to
                   // use the corresponding new effect objects.
                   foreach (ModelMeshPart meshPart in mesh.MeshParts)
                   {
                       meshPart.Effect = effectMapping[meshPart.Effect];
                   }
               }
           }
           catch { }
       }

        /// <summary>
        /// Sets World, View and Projection by name, so a model sharing the blankScenery fallback
        /// with those switched to the cartoon effect is drawn too.
        /// </summary>
        public void drawPart(Model model, Vector3 modelPos, float modelBearing, int camNumber)
        {
            // World is built as in drawPartArtyFarty: the mesh's bone transform, then modelBearing
            // about Y, then a move to modelPos. The technique already set on each effect is left
            // as it is; the finish line passes its own position and rotation, while the terrain
            // passes the origin and 0.
            Matrix[] transforms = new Matrix[model.Bones.Count];
            model.CopyAbsoluteBoneTransformsTo(transforms);
            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (Effect effect in mesh.Effects)
                {
                    effect.Parameters["World"].SetValue(transforms[mesh.ParentBone.Index] * Matrix.CreateRotationY(modelBearing) * Matrix.CreateTranslation(modelPos));
                    effect.Parameters["View"].SetValue(viewMatrix[camNumber]);
                    effect.Parameters["Projection"].SetValue(projection[camNumber]);
                }
                mesh.Draw();
            }
        }

        #endregion
    }
        #endregion
}
