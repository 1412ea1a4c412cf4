/*
 * Runs a three-racer split-screen race. LoadContent sets the finish line, water and starting grid
 * from the track name, and loads the racer models plus the track, ground, building and scenery
 * meshes; their HeightMapInfo tags serve as collision and height data. Update counts down in
 * 60-update steps, then for each racer smooths the pad sticks, animates and steers the bike,
 * integrates speed, moves it axis by axis where the height maps allow, applies gravity, and counts
 * laps and placings at the finish line. After that it places three chase cameras and one overhead
 * camera. Draw turns those cameras into matrices, renders water reflection and refraction from
 * camera 0 when the track has water, draws the four quarter viewports through drawArtyFarty and
 * ApplyPostprocess, and puts the map, lap, place and countdown HUD on top. Racer arrays and camera
 * arrays are linked by index: racer 2 is seen through camera and viewport 3, and camera 2 is the
 * overhead view.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using SkinnedModel;
#endregion

namespace PenyFarthingRacer
{
    /// <summary>
    /// This screen implements the game for three players.
    /// </summary>
    class ThreePlayerGameplayScreen : GameScreen
    {
        #region Fields

        /// <summary>
        /// Every per-racer array below has three slots and every racer loop runs to this count,
        /// while the camera and viewport arrays have four slots.
        /// </summary>
        private int numPlayers = 3;

        /// <summary>
        /// Created on the first LoadContent only; UnloadContent releases everything loaded through
        /// it in one call.
        /// </summary>
        ContentManager content;
        SpriteFont gameFont;
        
        /// <summary>
        /// Track surface; its HeightMapInfo tag is required and gives the road height used for
        /// passability, gravity and the off-road test.
        /// </summary>
        Model track;
        /// <summary>
        /// Ground surface; its required tag gives the terrain height used the same way, and also
        /// for the start grid, the finish posts and the camera height.
        /// </summary>
        Model terrain;
        /// <summary>
        /// Loaded from the track's Buildings asset; its tag becomes the first passability height
        /// map.
        /// </summary>
        Model bumpers;
        /// <summary>
        /// Loaded from the track's Scenery asset; its tag becomes the second passability height
        /// map.
        /// </summary>
        Model scenery;
        /// <summary>
        /// Set from the constructor; it builds every per-track asset name and picks the track block
        /// in LoadContent.
        /// </summary>
        string trackName;
        int trackNumber = 0;

        HeightMapInfo trackHeightMapInfo;
        HeightMapInfo terrainHeightMapInfo;
        /// <summary>
        /// A point counts as passable only where the ground or the track there is higher than both
        /// passability maps.
        /// </summary>
        HeightMapInfo passabilityHeightMapInfo1; //This keeps track of the first (of two) passability heightmap
        HeightMapInfo passabilityHeightMapInfo2; //This keeps track of the second (of two) passability heightmap

        Model skyDome;

        Texture2D chalkBoard;
        /// <summary>
        /// Minimap texture drawn into mapTangle; world X and Z from -1275 to 1275 are spread across
        /// its width and height.
        /// </summary>
        Texture2D map;
        Texture2D marker;
        Texture2D finishLineTEX;
        /// <summary>
        /// Screen rectangle of the minimap: 300 by 300 pixels with its corner at (180, 380).
        /// </summary>
        Rectangle mapTangle = new Rectangle(180, 380, 300, 300);
        Rectangle mapTangle2 = new Rectangle(800, 50, 300, 300);
        SpriteFont bigFont;

        /// <summary>
        /// Finish line arch, drawn at FinishLinePos and turned about Y by FinishLineRot.
        /// </summary>
        Model FinishLine;
        /// <summary>
        /// Centre of the finish line; only racers within 60 units of it are tested for a crossing.
        /// </summary>
        Vector3 FinishLinePos = new Vector3();
        /// <summary>
        /// Heading, in radians, that counts as forward through the line; each track block also
        /// gives the racers this same starting bearing.
        /// </summary>
        float FinishLineRot = 0;
        /// <summary>
        /// Ends of the finish line, 50 units either side of FinishLinePos across FinishLineRot, set
        /// once in LoadContent and read by CheckWhichSidePointIsOn.
        /// </summary>
        Vector3 FinishLinePost1;
        Vector3 FinishLinePost2;

        //Sounds
        SoundEffect peddle;
        /// <summary>
        /// One timer shared by all three racers: each adds a quarter of its speed per update, and
        /// the pedal sound plays once the sum passes peddleMax.
        /// </summary>
        int peddleTimer = 0;
        int peddleMax = 40;

        /// <summary>
        /// Controller of each racer, by racer index; the constructor replaces this array with the
        /// caller's.
        /// </summary>
        PlayerIndex[] PIs = new PlayerIndex[3];

        /// <summary>
        /// Character asset names under Characters, likewise replaced by the constructor's array.
        /// </summary>
        string[] racerModelName = new string[3];
        Model[] racer = new Model[3];
        /// <summary>
        /// Per-racer animation state; Update advances it with speed and adds steering to three
        /// bones, and Draw reads the resulting skin transforms.
        /// </summary>
        AnimationPlayer[] racerAnimationPlayer = new AnimationPlayer[3];
        SkinningData[] racerSkinningData = new SkinningData[3];
        /// <summary>
        /// Per-racer bone buffer holding one matrix per bind-pose bone, refilled from the animation
        /// player on each racing update.
        /// </summary>
        Matrix[][] racerBoneTransforms = new Matrix[3][];

        /// <summary>
        /// Position, bearing in radians and speed of each racer; forward is (sin bearing, cos
        /// bearing) in X and Z.
        /// </summary>
        Vector3[] racerPos = new Vector3[3];
        float[] racerBearing = new float[3];
        float[] racerSpeed = new float[3];
        float[] racerAcceleration = new float[3];
        /// <summary>
        /// Speed is clamped to -3 .. maxSpeed, and the steering, tilt and acceleration curves all
        /// scale against it.
        /// </summary>
        float maxSpeed = 20;
        /// <summary>
        /// Above this speed an off-road racer gets a fixed acceleration of -2 until it slows.
        /// </summary>
        int offRoadMaxSpeed = 8;
        /// <summary>
        /// Off-road is set when the ground, not the track, is the higher surface under the racer;
        /// airborne when the racer is still above the surface it is falling toward.
        /// </summary>
        bool[] racerOffRoad = new bool[3];
        bool[] racerAirbourn = new bool[3];
        /// <summary>
        /// Divides the 45 degree field of view; a right-stick click steps it through 1, 1.6 and
        /// 2.2, then back to 1.
        /// </summary>
        float[] racerCameraZoom = new float[3] { 1f, 1f, 1f };

        /// <summary>
        /// Counts updates in a row in which no ground movement was possible; above 10 a forced
        /// 4-unit nudge along the bearing is tried.
        /// </summary>
        int[] racerStuckCounter = new int[3];

        /// <summary>
        /// Each racer keeps a ring of its last ten positions; momentumTrackIndex is the next slot
        /// to write, so that slot also holds the oldest position.
        /// </summary>
        const int momentumFramesToTrack = 10;
        Vector3[,] racerMomentumTracker = new Vector3[3, momentumFramesToTrack];
        int[] momentumTrackIndex = new int[3];

        /// <summary>
        /// Finishing place counted from 1, or 0 while still racing; nextFinisher is the place the
        /// next finisher receives.
        /// </summary>
        int[] finished = new int[3];
        int nextFinisher = 1;

        /// <summary>
        /// Left stick X of each racer is averaged over the last 20 updates to smooth the steering.
        /// </summary>
        const int framesToTrack = 20;
        int[] trackerFrame = new int[3];

        /// <summary>
        /// Right stick X and Y are averaged over their own 20-update ring for the look-around
        /// camera.
        /// </summary>
        const int framesToTrackRIGHT = 20;
        int[] trackerFrameRIGHT = new int[3];

        float[,] stickTrackerLeftX = new float[3, framesToTrack];
        float[,] stickTrackerRightX = new float[3, framesToTrackRIGHT];
        float[,] stickTrackerRightY = new float[3, framesToTrackRIGHT];

        float[] avgStickLeftX = new float[3];
        float[] avgStickRightX = new float[3];
        float[] avgStickRightY = new float[3];

        int[] zoom = new int[4] { 0, 0, 0, 0 };

        /// <summary>
        /// Indexed by camera, not by racer: 0 and 1 follow racers 0 and 1, 3 follows racer 2, and 2
        /// is the overhead view. Each camera matches the splitViewport of the same index.
        /// </summary>
        Vector3[] cameraPos = new Vector3[4];
        /// <summary>
        /// Lagging point kept within 20 units of its racer in X and Z; the chase camera sits midway
        /// between it and the trail point.
        /// </summary>
        Vector3[] cameraAnchor = new Vector3[4];
        /// <summary>
        /// Point 50 units behind the racer along its bearing, which the anchor drifts toward.
        /// </summary>
        Vector3[] cameraTrailPos = new Vector3[4];
        Vector3[] offset = new Vector3[4];
        Vector3[] cameraLookAt = new Vector3[4];
        float[] cameraBearing = new float[4];
        float[] cameraPitch = new float[4];
        /// <summary>
        /// Look-at points sit this far above the racer, and chase cameras are kept at least half of
        /// it above.
        /// </summary>
        float playerHeight = 10;

        Viewport fullViewport;
        /// <summary>
        /// Quarter-screen viewports: 0 top left, 1 top right, 2 bottom left, 3 bottom right.
        /// </summary>
        Viewport[] splitViewport = new Viewport[4];

        /// <summary>
        /// Height offset of each chase camera, averaged over the last ten updates; rows follow the
        /// racer index.
        /// </summary>
        const int framesToTrackHeight = 10;
        float[,] frameTrackerHeight = new float[3, framesToTrackHeight];
        int[] trackerFrameHeight = new int[3];
        float[] averageHeight = new float[3];

        #region WATER Vars
        /// <summary>
        /// Set per track in LoadContent; when true, water is drawn and ground below waterHeight
        /// counts as impassable.
        /// </summary>
        bool waterOn=false;
        /// <summary>
        /// Y of the water plane; SetUpWaterVertices bakes it into the vertex buffer, so changing it
        /// later doesn't move the drawn water.
        /// </summary>
        float waterHeight = -95;

        Effect effect4; //Series4Effects.fx
        RenderTarget2D refractionRenderTarget;
        Texture2D refractionMap;
        RenderTarget2D reflectionRenderTarget;
        Texture2D reflectionMap;
        /// <summary>
        /// Camera 0 mirrored in the water plane, rebuilt each Draw and used by both the reflection
        /// pass and the water shader.
        /// </summary>
        Matrix reflectionViewMatrix;
        VertexBuffer waterVertexBuffer;
        VertexDeclaration waterVertexDeclaration;
        Texture2D waterBumpMap;
        Vector3 windDirection = new Vector3(-1, 0, -1);
        #endregion

        /// <summary>
        /// Race phase: 0 to 3 count down one step per 60 updates and 4 is racing. The second
        /// finisher moves it to 5, after which 360 more updates lead back to the menus.
        /// </summary>
        int state = 0;
        int stateCounter = 0;

        //ArtyFarty stuff defined here
        bool artyFartyDrawOn = true;
        
        /// <summary>
        /// Settings points at this set from construction on; its flags choose the passes in
        /// drawArtyFarty and the technique in ApplyPostprocess.
        /// </summary>
        NonPhotoRealisticSettings ArtySettings = new NonPhotoRealisticSettings("Colored Hatching",false, true,0.75f, 0.75f,
                                 true, true, -0.001f, 0.5f, 0.085f);

        NonPhotoRealisticSettings StandardSettings = new NonPhotoRealisticSettings("Nothing Special",false, false,0.00f, 0f,
                                 false, false, 0.00f, 0.0f, 0f);

        /// <summary>
        /// Receives the coloured scene when edge detection or sketching is on, for ApplyPostprocess
        /// to draw to the screen.
        /// </summary>
        RenderTarget2D sceneRenderTarget;
        /// <summary>
        /// Receives the NormalDepth pass that edge detection reads.
        /// </summary>
        RenderTarget2D normalDepthRenderTarget;
        Effect cartoonEffect;
        Effect postprocessEffect;
        Texture2D sketchTexture;
        /// <summary>
        /// Offset passed to the sketch shader, re-rolled every SketchJitterSpeed seconds in Update.
        /// </summary>
        Vector2 sketchJitter;
        TimeSpan timeToNextJitter;

        NonPhotoRealisticSettings Settings;

        /// <summary>
        /// True until the first drawArtyFarty swaps the cartoon effect onto the track, buildings
        /// and scenery.
        /// </summary>
        bool changeEffect =true;

        // Test stuff for debugging
        Model DELETEMEtestmarker;
        Vector2 DELETEMEracer1Position = new Vector2(100, 100);
        Vector2 DELETEMEenemyPosition = new Vector2(100, 100);
        bool DELETEMEclip = false;
        bool DELETEMEmovecamera = false;
        float DELETEMEtestfloat = 0;
        bool DELETEMEdrawTestHud = false;

        /// <summary>
        /// Lap timing per racer: lapTime runs while clockTicking, and at each completed lap it is
        /// copied to lastLapTime and reset.
        /// </summary>
        TimeSpan[] lapTime = new TimeSpan[3];
        TimeSpan[] bestTime = new TimeSpan[3];
        TimeSpan[] lastLapTime = new TimeSpan[3];
        /// <summary>
        /// 166666 ticks of 100 ns is about 16.7 ms. lapTime grows by this amount once per update,
        /// so it counts updates rather than measuring elapsed time.
        /// </summary>
        TimeSpan frameTime = new TimeSpan(166666);

        bool[] clockTicking = new bool[3];

        /// <summary>
        /// Lap number shown on the HUD: 0 before the first forward crossing, never above the race's
        /// lap count.
        /// </summary>
        int[] lap = new int[3];

        bool[] lineCrossed = new bool[3];

        /// <summary>
        /// Colour of each racer's marker and text, picked in the constructor from that racer's
        /// controller index.
        /// </summary>
        Color[] playerColours = new Color[3];

        Random random = new Random();
        float farPlaneDist = 10000;

        /// <summary>
        /// Per-camera matrices, rebuilt at the top of each Draw and read by every drawing helper.
        /// </summary>
        Matrix[] projection = new Matrix[4];
        Matrix[] viewMatrix = new Matrix[4];

        SpriteBatch spriteBatch;
        float aspectRatio;
        /// <summary>
        /// Water animation time, advanced by a fixed step each Draw and wrapped so it stays at most
        /// 1.
        /// </summary>
        float time=0.0f;      
        int skyDomeRot=0;
        #endregion

        #region Initialization Stuff

        /// <summary>
        /// Stores the caller's controller and character arrays, which need at least three entries
        /// each, along with the track name and the transition times.
        /// </summary>
        public ThreePlayerGameplayScreen(string TName, PlayerIndex[] playerIndexes, string[] charFNames)
        {

            // These assignments replace the field arrays with the caller's own arrays, so later
            // changes to them show through here.
            PIs = playerIndexes;
            racerModelName = charFNames;

            // If playerIndexes has fewer than three entries, the loop throws at the missing one
            // and the empty catch leaves the remaining colours at their default.
            try
            {
                // Colours follow the controller, not the racer slot: One gives Firebrick, Two
                // Navy, Three Green and Four Yellow.
                for (int n = 0; n < numPlayers; n++)
                {
                    if (PIs[n].Equals(PlayerIndex.One))
                        playerColours[n] = Color.Firebrick;
                    if (PIs[n].Equals(PlayerIndex.Two))
                        playerColours[n] = Color.Navy;
                    if (PIs[n].Equals(PlayerIndex.Three))
                        playerColours[n] = Color.Green;
                    if (PIs[n].Equals(PlayerIndex.Four))
                        playerColours[n] = Color.Yellow;
                }
            }
            catch { }

            trackName = TName;
            TransitionOnTime = TimeSpan.FromSeconds(1.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);

            // The arty settings are active from the start, so the first Draw already takes the
            // post-process path.
            Settings = ArtySettings;
        }

        /// <summary>
        /// Load graphics content for the game.
        /// </summary>
        public override void LoadContent()
        {
            // Only created when absent, so a second LoadContent reuses the same manager.
            if (content == null)
                content = new ContentManager(ScreenManager.Game.Services, "Content");
            
            #region TrackInits
            // Each known track name sets the finish line, the starting bearing and the water. An
            // unknown name leaves the finish line at the origin with rotation 0 and water off. The
            // positions set in these blocks are replaced below by a grid built from the finish
            // line.
            if (trackName.Equals("stBernardsPark"))
            {
                trackNumber = 1;
                FinishLineRot = MathHelper.ToRadians(270);
                FinishLinePos = new Vector3(-497.5f, -53f, -557);
                for (int i = 0; i < numPlayers; i++)
                {
                    racerBearing[i] = MathHelper.ToRadians(270);
                    racerPos[i] = new Vector3(-497.5f, -53f, -556);
                }
                waterOn = false;
            }
            if (trackName.Equals("happyTown"))
            {
                trackNumber = 6;
                FinishLineRot = MathHelper.ToRadians(180);
                FinishLinePos = new Vector3(-322f, -86f, 444);
                for (int i = 0; i < numPlayers; i++)
                {
                    racerBearing[i] = MathHelper.ToRadians(180);
                    racerPos[i] = new Vector3(-322f, -86f, 444f);
                }
                waterOn = false;
            }
            if (trackName.Equals("riverRun2"))
            {
                trackNumber = 4;
                FinishLineRot = MathHelper.ToRadians(180);
                FinishLinePos = new Vector3(-272f, -70f, 360f);
                for (int i = 0; i < numPlayers; i++)
                {
                    racerBearing[i] = MathHelper.ToRadians(180);
                    racerPos[i] = new Vector3(-215f, -87.71513f, -665);
                }
                waterHeight = -95f;
                waterOn = true;
            }
            if (trackName.Equals("hillTop"))
            {
                trackNumber = 2;
                FinishLineRot = MathHelper.ToRadians(0);
                FinishLinePos = new Vector3(-783f, -109f, -188f);
                for (int i = 0; i < numPlayers; i++)
                {
                    racerBearing[i] = MathHelper.ToRadians(0);
                    racerPos[i] = new Vector3(-783f, -59f, -188);
                }
                waterOn = false;
            }
            if (trackName.Equals("island"))
            {
                trackNumber = 5;
                FinishLineRot = MathHelper.ToRadians(270);
                FinishLinePos = new Vector3(330f, -68f, 93);
                for (int i = 0; i < numPlayers; i++)
                {
                    racerBearing[i] = MathHelper.ToRadians(270);
                    racerPos[i] = new Vector3(330f, -68f, 93f);
                }
                // island is the one track that lowers the water to -120; the other water track
                // keeps -95.
                waterHeight = -120f;
                waterOn = true;
            }
            if (trackName.Equals("city"))
            {
                trackNumber = 3;
                FinishLineRot = MathHelper.ToRadians(0);
                FinishLinePos = new Vector3(-593f, -96f, -287);
                for (int i = 0; i < numPlayers; i++)
                {
                    racerBearing[i] = MathHelper.ToRadians(0);
                    racerPos[i] = new Vector3(-593f, -96f, -287f);
                }
                waterOn = false;
            }
            #endregion
            #region Model Loading

            // Each racer model must carry SkinningData with a clip named Default Take. The
            // zero-time update fills the player's transforms, so Draw has skinning to use during
            // the countdown, when Update doesn't animate.
            for (int i = 0; i < numPlayers; i++)
            {
                racer[i] = content.Load<Model>("Characters\\" + racerModelName[i]);
                racerSkinningData[i] = racer[i].Tag as SkinningData;
                if (racerSkinningData[i] == null)
                    throw new InvalidOperationException
                        ("This model does not contain a SkinningData tag.");
                racerBoneTransforms[i] = new Matrix[racerSkinningData[i].BindPose.Count];
                racerAnimationPlayer[i] = new AnimationPlayer(racerSkinningData[i]);
                AnimationClip clip = racerSkinningData[i].AnimationClips["Default Take"];
                racerAnimationPlayer[i].StartClip(clip);
                racerAnimationPlayer[i].Update(new TimeSpan(0, 0, 0), false, Matrix.Identity);
            }
            peddle = content.Load<SoundEffect>("Sounds\\cycle2");
            
            // A missing per-track asset makes Load throw and falls back to blankScenery.
            // ContentManager caches by asset name, so every part that falls back shares the same
            // Model object.
            try
            {
                track = content.Load<Model>("terrain\\" + trackName + "Track");
            }
            catch
            {
                track = content.Load<Model>("terrain\\blankScenery");
            }
            // The track tag is required because Update reads road heights from it on every racing
            // update.
            trackHeightMapInfo = track.Tag as HeightMapInfo;

            if (trackHeightMapInfo == null)
            {
                String message = "The terrain model did not have a HeightMapInfo object attached. Are you sure you are using the TerrainProcessor?";
                throw new InvalidOperationException(message);
            }
            lightModel(track);

            try
            {
                terrain = content.Load<Model>("terrain\\" + trackName + "Ground");
            }
            catch
            {
                terrain = content.Load<Model>("terrain\\blankScenery");
            }
            terrainHeightMapInfo = terrain.Tag as HeightMapInfo;

            if (terrainHeightMapInfo == null)
            {
                String message = "The terrain model did not have a HeightMapInfo object attached. Are you sure you are using the TerrainProcessor?";
                throw new InvalidOperationException(message);
            }
            lightModel(terrain);

            try
            {
                bumpers = content.Load<Model>("terrain\\" + trackName + "Buildings");
            }
            catch
            {
                bumpers = content.Load<Model>("terrain\\blankScenery");
            }
            // Update calls GetHeight on both passability maps each update, so the loaded model's
            // tag has to be a HeightMapInfo.
            passabilityHeightMapInfo1 = bumpers.Tag as HeightMapInfo;
            lightModel(bumpers);

            try
            {
                scenery = content.Load<Model>("terrain\\" + trackName + "Scenery");
            }
            catch
            {
                scenery = content.Load<Model>("terrain\\blankScenery");
            }
            passabilityHeightMapInfo2 = scenery.Tag as HeightMapInfo;
            lightModel(scenery);

            // A track without its own map image shows the blank texture in the minimap.
            try
            {
                map = content.Load<Texture2D>("Maps\\" + trackName + "Map");
            }
            catch
            {
                map = content.Load<Texture2D>("blank");
            }
            marker = content.Load<Texture2D>("Maps\\marker");
            finishLineTEX = content.Load<Texture2D>("Maps\\finishLine");

            skyDome = content.Load<Model>("terrain\\blueSkyDome");
            // The sky dome's BasicEffects get an alpha of 0.5.
            alphaModel(skyDome, 0.5f);

            bigFont = content.Load<SpriteFont>("SpriteFont1");
            gameFont = content.Load<SpriteFont>("gamefont");

            chalkBoard = content.Load<Texture2D>("Maps\\chalkBoard");

            // The posts sit 50 units either side of FinishLinePos, perpendicular to FinishLineRot.
            // For 270 degrees, rot + 90 degrees gives sin 0 and cos 1, so Post1 lies 50 units
            // toward -Z and Post2 50 toward +Z, and the line runs along Z. Both take their height
            // from the ground.
            FinishLine = content.Load<Model>("Scenery\\finishLine");
            lightModel(FinishLine);
            FinishLinePost1.X = FinishLinePos.X - (float)Math.Sin(FinishLineRot + (float)Math.PI / 2) * 50f;
            FinishLinePost1.Z = FinishLinePos.Z - (float)Math.Cos(FinishLineRot + (float)Math.PI / 2) * 50f;
            FinishLinePost1.Y = terrainHeightMapInfo.GetHeight(FinishLinePost1);

            FinishLinePost2.X = FinishLinePos.X - (float)Math.Sin(FinishLineRot - (float)Math.PI / 2) * 50f;
            FinishLinePost2.Z = FinishLinePos.Z - (float)Math.Cos(FinishLineRot - (float)Math.PI / 2) * 50f;
            FinishLinePost2.Y = terrainHeightMapInfo.GetHeight(FinishLinePost2);

            // lineDif is a quarter of the Post1-to-centre vector, 12.5 units along the line. The
            // grid sits 100 units behind the line, against its heading: racer 0 is 12.5 units
            // toward Post2, racer 1 at the centre and racer 2 12.5 toward Post1, each resting on
            // the ground. Starting behind the line is what makes the first forward crossing start
            // lap 1.
            Vector3 lineDif = (FinishLinePos - FinishLinePost1) / 4;
            racerPos[0].X = FinishLinePos.X - (float)Math.Sin(FinishLineRot) * 100 + lineDif.X;
            racerPos[0].Z = FinishLinePos.Z - (float)Math.Cos(FinishLineRot) * 100 + lineDif.Z;
            racerPos[0].Y = terrainHeightMapInfo.GetHeight(racerPos[0]);

            racerPos[2].X = FinishLinePos.X - (float)Math.Sin(FinishLineRot) * 100 - lineDif.X;
            racerPos[2].Z = FinishLinePos.Z - (float)Math.Cos(FinishLineRot) * 100 - lineDif.Z;
            racerPos[2].Y = terrainHeightMapInfo.GetHeight(racerPos[2]);

            racerPos[1].X = FinishLinePos.X - (float)Math.Sin(FinishLineRot) * 100;
            racerPos[1].Z = FinishLinePos.Z - (float)Math.Cos(FinishLineRot) * 100;
            racerPos[1].Y = terrainHeightMapInfo.GetHeight(racerPos[1]);

            // Filling every slot with the start position makes the first airborne momentum zero
            // and gives the line-crossing test a valid previous position.
            for (int i = 0; i < numPlayers; i++)
            {
                for (int j = 0; j < momentumFramesToTrack; j++)
                {
                    racerMomentumTracker[i, j] = racerPos[i];
                }
            }

            #endregion
            #region Viewport and Water stuff
            // Each quarter is half the screen less one pixel. At 1280 by 720 that is 639 by 359,
            // with the right column starting at X 641 and the bottom row at Y 361, which leaves a
            // thin gap between the viewports.
            fullViewport = this.ScreenManager.GraphicsDevice.Viewport;
            for (int i = 0; i < 4; i++)
            {
                splitViewport[i] = fullViewport;
                splitViewport[i].Height = (fullViewport.Height - 1) / 2;
                splitViewport[i].Width = (fullViewport.Width - 1) / 2;
            }

            splitViewport[1].X = (fullViewport.Width / 2) + 1;
            splitViewport[3].X = (fullViewport.Width / 2) + 1;
            splitViewport[2].Y = (fullViewport.Height / 2) + 1;
            splitViewport[3].Y = (fullViewport.Height / 2) + 1;

            PresentationParameters pp = this.ScreenManager.GraphicsDevice.PresentationParameters;

            effect4 = content.Load<Effect>("shaders\\Series4Effects");
            //render Targets
            refractionRenderTarget = new RenderTarget2D(this.ScreenManager.GraphicsDevice, pp.BackBufferWidth,
                pp.BackBufferHeight, 1, this.ScreenManager.GraphicsDevice.DisplayMode.Format);
            reflectionRenderTarget = new RenderTarget2D(this.ScreenManager.GraphicsDevice, pp.BackBufferWidth,
                pp.BackBufferHeight, 1, this.ScreenManager.GraphicsDevice.DisplayMode.Format);

            // Has to run after the track block, because it builds the water quad at whatever
            // waterHeight is at this point.
            SetUpWaterVertices();
            waterVertexDeclaration = new VertexDeclaration(this.ScreenManager.GraphicsDevice,
                VertexPositionTexture.VertexElements);
            waterBumpMap = content.Load<Texture2D>("shaders\\waterbump");
            #endregion
            #region ArtyFarty

            // Create the scene rendertarget.
            sceneRenderTarget = new RenderTarget2D(this.ScreenManager.GraphicsDevice,
                                                         pp.BackBufferWidth,
                                                         pp.BackBufferHeight, 1,
                                                         pp.BackBufferFormat,
                                                         pp.MultiSampleType,
                                                         pp.MultiSampleQuality);

            // Create the normal/depth rendertarget.
            normalDepthRenderTarget = new RenderTarget2D(this.ScreenManager.GraphicsDevice,
                                                         pp.BackBufferWidth,
                                                         pp.BackBufferHeight, 1,
                                                         pp.BackBufferFormat,
                                                         pp.MultiSampleType,
                                                         pp.MultiSampleQuality);           
            
            postprocessEffect = content.Load<Effect>("shaders\\PostprocessEffect");
            sketchTexture = content.Load<Texture2D>("shaders\\SketchTexture3");
            cartoonEffect = content.Load<Effect>("shaders\\CartoonEffect");

            Settings = ArtySettings;

            #endregion

            DELETEMEtestmarker = content.Load<Model>("testMarker");

            // Clears the elapsed time so the game loop doesn't try to catch up on the time spent
            // loading.
            ScreenManager.Game.ResetElapsedTime();
        }

        //Lights a model up for more realism.
        public void lightModel(Model m)
        {
            // Every effect is cast to BasicEffect, so a mesh using any other effect type makes the
            // foreach throw InvalidCastException.
            foreach (ModelMesh mesh in m.Meshes)
            {
                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.EnableDefaultLighting();
                }
            }
        }
        //makes model transparent
        public void alphaModel(Model m, float alpha)
        {
            // Uses the same BasicEffect cast as lightModel; only Alpha changes.
            foreach (ModelMesh mesh in m.Meshes)
            {
                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.Alpha = alpha;
                }
            }
        }
        #endregion

        #region WaterStuff

        /// <summary>
        /// Creates a plane used in water reflection and refraction
        /// </summary>
        private Plane CreatePlane(float height, Vector3 planeNormalDirection, Matrix currentViewMatrix, bool clipSide)
        {
            // Builds the plane normal·p + height = 0 in world space, then moves it into camera 0's
            // clip space with the inverse-transpose of view times projection. That is the space
            // the device's clip planes use when shaders are bound.
            planeNormalDirection.Normalize();
            Vector4 planeCoeffs = new Vector4(planeNormalDirection, height);
            // Negating all four coefficients flips which side survives. The device keeps points
            // where the plane equation is not negative. With normal (0,-1,0) and height -93.5,
            // points below y -93.5 are kept; flipped, points above it are kept.
            if (clipSide)
                planeCoeffs *= -1;


            // projection[0] is used whatever view is passed in, so the plane fits camera 0's
            // projection only.
            Matrix worldViewProjection = currentViewMatrix * projection[0];
            Matrix inverseWorldViewProjection = Matrix.Invert(worldViewProjection);
            inverseWorldViewProjection = Matrix.Transpose(inverseWorldViewProjection);

            planeCoeffs = Vector4.Transform(planeCoeffs, inverseWorldViewProjection);
            Plane finalPlane = new Plane(planeCoeffs);

            return finalPlane;
        }

        /// <summary>
        /// Draw what appears under the Water
        /// </summary>
        private void DrawRefractionMap()
        {
            // With water at -95 the unflipped plane keeps geometry below y -93.5, a small margin
            // above the surface, and only the terrain is drawn into the refraction target through
            // camera 0.
            Plane refractionPlane = CreatePlane(waterHeight + 1.5f, new Vector3(0, -1, 0), viewMatrix[0], false);
            ScreenManager.GraphicsDevice.ClipPlanes[0].Plane = refractionPlane;
            ScreenManager.GraphicsDevice.ClipPlanes[0].IsEnabled = true;

            ScreenManager.GraphicsDevice.SetRenderTarget(0, refractionRenderTarget);
            ScreenManager.GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.Black, 1.0f, 0);

            //Terrain Drawing
            drawPart(terrain, Vector3.Zero, 0, 0);

            // Clipping has to be switched off again before the main passes, or they would be
            // clipped too.
            ScreenManager.GraphicsDevice.ClipPlanes[0].IsEnabled = false;

            // GetTexture is read only after the target is unset, which is when XNA resolves its
            // contents.
            ScreenManager.GraphicsDevice.SetRenderTarget(0, null);
            refractionMap = refractionRenderTarget.GetTexture();
        }

        /// <summary>
        /// Draw what appears above the water
        /// </summary>
        private void DrawReflectionMap()
        {

            // The flipped plane keeps geometry above waterHeight - 0.5, drawn through the mirrored
            // view.
            Plane reflectionPlane = CreatePlane(waterHeight - 0.5f, new Vector3(0, -1, 0), reflectionViewMatrix, true);
            ScreenManager.GraphicsDevice.ClipPlanes[0].Plane = reflectionPlane;
            ScreenManager.GraphicsDevice.ClipPlanes[0].IsEnabled = true;

            ScreenManager.GraphicsDevice.SetRenderTarget(0, reflectionRenderTarget);
            ScreenManager.GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.Black, 1.0f, 0);
            // drawPart draws with camera 0's view, so it holds the mirrored view for this pass.
            Matrix cameraView = viewMatrix[0];
            viewMatrix[0] = reflectionViewMatrix;
            drawPart(terrain, Vector3.Zero, 0, 0);

            // The sky dome is centred on racer 0 in X and Z, at y 0.
            drawPart(skyDome, new Vector3(racerPos[0].X, 0f, racerPos[0].Z), skyDomeRot, 0);
            viewMatrix[0] = cameraView;

            ScreenManager.GraphicsDevice.ClipPlanes[0].IsEnabled = false;

            ScreenManager.GraphicsDevice.SetRenderTarget(0, null);
            reflectionMap = reflectionRenderTarget.GetTexture();
        }

        /// <summary>
        /// Make vertex buffer for the water
        /// </summary>
        private void SetUpWaterVertices()
        {
            // Two triangles cover a 2560-unit square at waterHeight, with texture coordinates
            // running 0 to 1 across it. The corner order fixes the winding that the device's cull
            // mode tests.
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
        /// Draw Water
        /// </summary>
        private void DrawWater(float time,int cameraNumber)
        {
            // Water in every viewport uses the reflection and refraction maps taken from camera 0,
            // while the view, projection and camera position come from the given camera.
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
            effect4.Parameters["xWindForce"].SetValue(2.0f);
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
                // The buffer holds 6 vertices, so this draws 2 triangles.
                int verticesCount = waterVertexBuffer.SizeInBytes / VertexPositionTexture.SizeInBytes;
                ScreenManager.GraphicsDevice.DrawPrimitives(PrimitiveType.TriangleList, 0, verticesCount / 3);
                pass.End();
            }

            effect4.End();
        }
        #endregion

        public override void UnloadContent()
        {
            // Unload releases everything loaded through content, including the shared models and
            // their original effects.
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

        #region Update and Draw

        /// <summary>
        /// Updates the state of the game. This method checks the GameScreen.IsActive
        /// property, so the game will stop updating when the pause menu is active,
        /// or if you tab away to a different application.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus,
                                                       bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            if (IsActive)
            {
                // The first call finds timeToNextJitter at zero and rolls at once. Adding the
                // period instead of resetting keeps the rhythm when an update overshoots. X lands
                // in [0, 0.2) and Y in [0, 0.5).
                if (Settings.SketchJitterSpeed > 0)
                {
                    timeToNextJitter -= gameTime.ElapsedGameTime;
                    if (timeToNextJitter <= TimeSpan.Zero)
                    {
                        sketchJitter.X = (float)random.NextDouble() / 5f;
                        sketchJitter.Y = (float)random.NextDouble() / 2f;
                        timeToNextJitter += TimeSpan.FromSeconds(Settings.SketchJitterSpeed);
                    }

                }

                // Once the second finisher raises state to 5, this counts 360 updates and then
                // loads the menu screens, ending in a track select that keeps the same players and
                // characters.
                if (state > 4)
                {
                    stateCounter++;
                    if (stateCounter == 360)
                    {
                        LoadingScreen.Load(ScreenManager, false, ControllingPlayer, new BackgroundScreen(),
                               new MainMenuScreen(), new MultiPlayerCharacterSelect(), new MultiPlayerTrackSelect(numPlayers, PIs, racerModelName));
                    }
                }

                // Countdown: state steps from 0 to 4, one step per 60 updates, and Draw shows 3, 2
                // and 1 during states 1 to 3. Reaching 4 plays the bell. Racing starts on the next
                // update, because this update ran this branch and not the racing one.
                if (state < 4)
                {
                    stateCounter++;
                    if (stateCounter == 60)
                    {
                        stateCounter = 0;
                        state++;
                        if (state > 3)
                        {

                            this.ScreenManager.bling.Play();

                        }
                    }
                }
                else
                {
                    for (int i = 0; i < numPlayers; i++)
                    {
                        // One fresh pad read per racer per update serves the steering, the
                        // triggers and the stick rings.
                        GamePadState gamepad = GamePad.GetState(PIs[i]);
                        // Left stick X goes into a 20-slot ring and is averaged over all slots.
                        // Holding full left from rest gives -1/20 after one update and -0.25 after
                        // five, so steering eases in over 20 updates.
                        stickTrackerLeftX[i, trackerFrame[i]] = gamepad.ThumbSticks.Left.X;
                        trackerFrame[i]++;
                        if (trackerFrame[i] >= framesToTrack)
                            trackerFrame[i] = 0;
                        avgStickLeftX[i] = 0;
                        for (int j = 0; j < framesToTrack; j++)
                        {
                            avgStickLeftX[i] += stickTrackerLeftX[i, j];
                        }
                        avgStickLeftX[i] = avgStickLeftX[i] / framesToTrack;

                        // The right stick gets the same ring averaging; only the look-around
                        // camera reads these averages.
                        stickTrackerRightX[i, trackerFrameRIGHT[i]] = gamepad.ThumbSticks.Right.X;
                        stickTrackerRightY[i, trackerFrameRIGHT[i]] = gamepad.ThumbSticks.Right.Y;
                        trackerFrameRIGHT[i]++;
                        if (trackerFrameRIGHT[i] >= framesToTrackRIGHT)
                            trackerFrameRIGHT[i] = 0;
                        avgStickRightX[i] = 0;
                        avgStickRightY[i] = 0;
                        for (int j = 0; j < framesToTrackRIGHT; j++)
                        {
                            avgStickRightX[i] += stickTrackerRightX[i, j];
                            avgStickRightY[i] += stickTrackerRightY[i, j];
                        }
                        avgStickRightX[i] = avgStickRightX[i] / framesToTrackRIGHT;
                        avgStickRightY[i] = avgStickRightY[i] / framesToTrackRIGHT;

                        // The clip advances speed × 2 milliseconds per update, after truncating
                        // speed to an integer: speed 7.9 gives 14 ms. Speeds below 1, reverse
                        // included, give zero or less and leave the animation paused.
                        TimeSpan movementTime = new TimeSpan(0, 0, 0, 0, (int)racerSpeed[i] * 2);
                        if (movementTime > TimeSpan.Zero)
                            racerAnimationPlayer[i].UpdateBoneTransforms(movementTime, true);

                        // The fresh clip pose is copied first and the steering rotations are
                        // multiplied onto it before the world and skin transforms are rebuilt, so
                        // steering doesn't pile up across updates.
                        racerAnimationPlayer[i].GetBoneTransforms().CopyTo(racerBoneTransforms[i], 0);

                        // Half the smoothed stick, at most 0.5 radians at the steering column. The
                        // wheel tilt grows with speed / maxSpeed, so full stick at speed 10 tilts
                        // 0.25 radians, and the steering assembly turns half the column angle.
                        float steeringAngle = avgStickLeftX[i] / 2;
                        Matrix steeringRotation = Matrix.CreateRotationY(-steeringAngle);
                        Matrix tiltRotation = Matrix.CreateRotationZ(steeringAngle * (racerSpeed[i] / maxSpeed));
                        Matrix wheelTurnRotation = Matrix.CreateRotationY(steeringAngle / 2.0f);
                        
                        // Looked up by name on every update; a model without these bone names
                        // makes the dictionary lookup throw.
                        int steeringColumnBone = racerSkinningData[i].BoneIndices["Bone.004"];
                        int wheelsBone = racerSkinningData[i].BoneIndices["Bone"];
                        int steeringAssemblyBone = racerSkinningData[i].BoneIndices["Bone.002"];

                        racerBoneTransforms[i][steeringColumnBone] = steeringRotation * racerBoneTransforms[i][steeringColumnBone];
                        racerBoneTransforms[i][wheelsBone] = tiltRotation * racerBoneTransforms[i][wheelsBone];
                        racerBoneTransforms[i][steeringAssemblyBone] = wheelTurnRotation * racerBoneTransforms[i][steeringAssemblyBone];
                        racerAnimationPlayer[i].UpdateWorldTransforms(Matrix.Identity, racerBoneTransforms[i]);
                        racerAnimationPlayer[i].UpdateSkinTransforms();

                        // Steering
                        racerBearing[i] -= avgStickLeftX[i] * ((maxSpeed * 1.2f - racerSpeed[i]) / (maxSpeed)) * 0.04f;
                        // Turning is strongest when slow: full stick at speed 0 changes the
                        // bearing by 0.048 radians per update, and at speed 20 by 0.008. Turning
                        // still works at a standstill. The bearing then wraps back into 0 to 2π.
                        if (racerBearing[i] < 0)
                            racerBearing[i] += MathHelper.TwoPi;
                        if (racerBearing[i] > MathHelper.TwoPi)
                            racerBearing[i] -= MathHelper.TwoPi;
                        

                        // Acceleration
                        racerAcceleration[i] = gamepad.Triggers.Right - (gamepad.Triggers.Left * 2);
                        // Acceleration is the right trigger minus twice the left, so it lies in -2
                        // .. 1; moving forward subtracts another 0.3 as drag.
                        if (racerSpeed[i] > 0)
                            racerAcceleration[i] -= 0.3f;

                        // Backing up stops dead once neither trigger is held.
                        if (racerSpeed[i] < 0 && racerAcceleration[i] == 0)
                            racerSpeed[i] = 0;

                        if (racerOffRoad[i])
                        {
                            if (racerSpeed[i] > offRoadMaxSpeed)
                                racerAcceleration[i] = -2;
                        }

                        // Forward pushes fade near the limit. Full throttle from 0 adds sin 1 ×
                        // 0.1 ≈ 0.084 per update. At speed 10 it adds 0.7 × sin 0.5 × 0.1 ≈ 0.034,
                        // and at 20 it adds nothing. Braking and drag act linearly: coasting loses
                        // 0.03 per update and full brake while moving loses 0.23.
                        if (racerAcceleration[i] > 0)
                            racerSpeed[i] += racerAcceleration[i] * (float)Math.Sin((maxSpeed - racerSpeed[i]) / maxSpeed) * 0.1f;
                        else
                            racerSpeed[i] += racerAcceleration[i] * 0.1f;
                        if (racerSpeed[i] > maxSpeed)
                            racerSpeed[i] = maxSpeed;
                        if (racerSpeed[i] < -3)
                            racerSpeed[i] = -3;

                        // Movement
                        if (racerAirbourn[i])
                        {
                            // Airborne racers keep their recent motion. The write index holds the
                            // oldest of the ten positions and the slot before it the newest, so
                            // momentum is minus the last nine updates' travel. Subtracting 0.11 of
                            // it moves the racer about 0.99 of its average step per update. If the
                            // ground at the current position isn't passable, only the vertical
                            // part is applied.
                            int frameToLookBack = momentumTrackIndex[i] - 1;
                            if (frameToLookBack < 0)
                                frameToLookBack = momentumFramesToTrack - 1;
                            Vector3 momentum = racerMomentumTracker[i, momentumTrackIndex[i]] - racerMomentumTracker[i, frameToLookBack];

                            if (terrainHeightMapInfo.GetHeight(racerPos[i]) > passabilityHeightMapInfo1.GetHeight(racerPos[i]) &&
                                terrainHeightMapInfo.GetHeight(racerPos[i]) > passabilityHeightMapInfo2.GetHeight(racerPos[i]) &&
                                ((waterOn == true)?(terrainHeightMapInfo.GetHeight(racerPos[i]) > waterHeight ): true))
                                racerPos[i] -= momentum * 0.11f;
                            else
                                racerPos[i].Y -= momentum.Y * 0.11f;
                        }
                        else
                        {
                            // On the ground, the X and Z steps are tested separately at a point
                            // 2.5 units off the racer in X and Z. A point is passable when the
                            // ground or the track there is above both passability maps and, with
                            // water on, above waterHeight. Testing the axes apart lets a racer
                            // slide along a wall. Example: bearing π/2 at speed 10 gives an X step
                            // of 1 and a Z step of 0.
                            Vector3 offsetFromRacerBase = new Vector3(2.5f, 0, 2.5f);
                            float delta = (float)Math.Sin(racerBearing[i]) * racerSpeed[i] * 0.1f;
                            Vector3 checkNewPos = racerPos[i];
                            checkNewPos.X += delta;
                            Boolean testXMovement =
                                ((terrainHeightMapInfo.GetHeight(checkNewPos + offsetFromRacerBase) > passabilityHeightMapInfo1.GetHeight(checkNewPos + offsetFromRacerBase) &&
                                  terrainHeightMapInfo.GetHeight(checkNewPos + offsetFromRacerBase) > passabilityHeightMapInfo2.GetHeight(checkNewPos + offsetFromRacerBase) &&
                                  ( (waterOn==true)?(terrainHeightMapInfo.GetHeight(checkNewPos + offsetFromRacerBase) > waterHeight):true) )||
                                 (trackHeightMapInfo.GetHeight(checkNewPos + offsetFromRacerBase) > passabilityHeightMapInfo1.GetHeight(checkNewPos + offsetFromRacerBase) &&
                                  trackHeightMapInfo.GetHeight(checkNewPos + offsetFromRacerBase) > passabilityHeightMapInfo2.GetHeight(checkNewPos + offsetFromRacerBase) &&
                                  ( (waterOn==true)?(trackHeightMapInfo.GetHeight(checkNewPos + offsetFromRacerBase) > waterHeight):true)));
                            // X moved, so Z is tried from the new X. The racer counts as moving
                            // even if Z turns out blocked.
                            if (testXMovement)
                            {
                                racerPos[i].X += delta;
                                delta = (float)Math.Cos(racerBearing[i]) * racerSpeed[i] * 0.1f;
                                checkNewPos = racerPos[i];
                                checkNewPos.Z += delta;
                                if ((terrainHeightMapInfo.GetHeight(checkNewPos + offsetFromRacerBase) > passabilityHeightMapInfo1.GetHeight(checkNewPos + offsetFromRacerBase) &&
                                       terrainHeightMapInfo.GetHeight(checkNewPos + offsetFromRacerBase) > passabilityHeightMapInfo2.GetHeight(checkNewPos + offsetFromRacerBase) &&
                                        ((waterOn == true) ? (terrainHeightMapInfo.GetHeight(checkNewPos + offsetFromRacerBase) > waterHeight) : true)) ||
                                      (trackHeightMapInfo.GetHeight(checkNewPos + offsetFromRacerBase) > passabilityHeightMapInfo1.GetHeight(checkNewPos + offsetFromRacerBase) &&
                                          trackHeightMapInfo.GetHeight(checkNewPos + offsetFromRacerBase) > passabilityHeightMapInfo2.GetHeight(checkNewPos + offsetFromRacerBase) &&
                                        ((waterOn == true) ? (trackHeightMapInfo.GetHeight(checkNewPos + offsetFromRacerBase) > waterHeight) : true)))
                                    racerPos[i].Z += delta;
                                racerStuckCounter[i] = 0;
                            }
                            else
                            {
                                // X was blocked, so Z is tried first and X is retried from the new
                                // Z. Only when Z fails too does the stuck counter grow.
                                delta = (float)Math.Cos(racerBearing[i]) * racerSpeed[i] * 0.1f;
                                checkNewPos = racerPos[i];
                                checkNewPos.Z += delta;
                                if ((terrainHeightMapInfo.GetHeight(checkNewPos + offsetFromRacerBase) > passabilityHeightMapInfo1.GetHeight(checkNewPos + offsetFromRacerBase) &&
                                       terrainHeightMapInfo.GetHeight(checkNewPos + offsetFromRacerBase) > passabilityHeightMapInfo2.GetHeight(checkNewPos + offsetFromRacerBase) &&
                                        ((waterOn == true) ? (terrainHeightMapInfo.GetHeight(checkNewPos + offsetFromRacerBase) > waterHeight) : true)) ||
                                      (trackHeightMapInfo.GetHeight(checkNewPos + offsetFromRacerBase) > passabilityHeightMapInfo1.GetHeight(checkNewPos + offsetFromRacerBase) &&
                                          trackHeightMapInfo.GetHeight(checkNewPos + offsetFromRacerBase) > passabilityHeightMapInfo2.GetHeight(checkNewPos + offsetFromRacerBase) &&
                                            ((waterOn == true) ? (trackHeightMapInfo.GetHeight(checkNewPos + offsetFromRacerBase) > waterHeight) : true)))
                                {
                                    racerPos[i].Z += delta;
                                    delta = (float)Math.Sin(racerBearing[i]) * racerSpeed[i] * 0.1f;
                                    checkNewPos = racerPos[i];
                                    checkNewPos.X += delta;
                                    if ((terrainHeightMapInfo.GetHeight(checkNewPos + offsetFromRacerBase) > passabilityHeightMapInfo1.GetHeight(checkNewPos + offsetFromRacerBase) &&
                                           terrainHeightMapInfo.GetHeight(checkNewPos + offsetFromRacerBase) > passabilityHeightMapInfo2.GetHeight(checkNewPos + offsetFromRacerBase) &&
                                        ((waterOn == true) ? (terrainHeightMapInfo.GetHeight(checkNewPos + offsetFromRacerBase) > waterHeight) : true)) ||
                                          (trackHeightMapInfo.GetHeight(checkNewPos + offsetFromRacerBase) > passabilityHeightMapInfo1.GetHeight(checkNewPos + offsetFromRacerBase) &&
                                              trackHeightMapInfo.GetHeight(checkNewPos + offsetFromRacerBase) > passabilityHeightMapInfo2.GetHeight(checkNewPos + offsetFromRacerBase) &&
                                        ((waterOn == true) ? (trackHeightMapInfo.GetHeight(checkNewPos + offsetFromRacerBase) > waterHeight) : true)))
                                        racerPos[i].X += delta;
                                    racerStuckCounter[i] = 0;
                                }
                                else
                                {
                                    racerStuckCounter[i]++;
                                }
                            }
                        }

                        // After more than ten blocked updates, the same X-then-Z tests run with a
                        // fixed 4-unit step along the bearing (twice maxSpeed times 0.1), whatever
                        // the speed or its sign. A successful nudge sets the counter to 5, so a
                        // racer still blocked gets another nudge after six more blocked updates. A
                        // failed nudge is retried on every update.
                        if (racerStuckCounter[i] > 10)
                        {
                            Vector3 offsetFromRacerBase = new Vector3(2.5f, 0, 2.5f);
                            float delta = (float)Math.Sin(racerBearing[i]) * (maxSpeed * 2f) * 0.1f;
                            Vector3 checkNewPos = racerPos[i];
                            checkNewPos.X += delta;
                            Boolean testXMovement =
                                ((terrainHeightMapInfo.GetHeight(checkNewPos + offsetFromRacerBase) > passabilityHeightMapInfo1.GetHeight(checkNewPos + offsetFromRacerBase) &&
                                  terrainHeightMapInfo.GetHeight(checkNewPos + offsetFromRacerBase) > passabilityHeightMapInfo2.GetHeight(checkNewPos + offsetFromRacerBase) &&
                                  ((waterOn == true) ? (terrainHeightMapInfo.GetHeight(checkNewPos + offsetFromRacerBase) > waterHeight) : true)) ||
                                 (trackHeightMapInfo.GetHeight(checkNewPos + offsetFromRacerBase) > passabilityHeightMapInfo1.GetHeight(checkNewPos + offsetFromRacerBase) &&
                                  trackHeightMapInfo.GetHeight(checkNewPos + offsetFromRacerBase) > passabilityHeightMapInfo2.GetHeight(checkNewPos + offsetFromRacerBase) &&
                                    ((waterOn == true) ? (trackHeightMapInfo.GetHeight(checkNewPos + offsetFromRacerBase) > waterHeight) : true)));
                            if (testXMovement)
                            {
                                racerPos[i].X += delta;
                                delta = (float)Math.Cos(racerBearing[i]) * (maxSpeed * 2f) * 0.1f;
                                checkNewPos = racerPos[i];
                                checkNewPos.Z += delta;
                                if ((terrainHeightMapInfo.GetHeight(checkNewPos + offsetFromRacerBase) > passabilityHeightMapInfo1.GetHeight(checkNewPos + offsetFromRacerBase) &&
                                       terrainHeightMapInfo.GetHeight(checkNewPos + offsetFromRacerBase) > passabilityHeightMapInfo2.GetHeight(checkNewPos + offsetFromRacerBase) &&
                                    ((waterOn == true) ? (terrainHeightMapInfo.GetHeight(checkNewPos + offsetFromRacerBase) > waterHeight) : true)) ||
                                      (trackHeightMapInfo.GetHeight(checkNewPos + offsetFromRacerBase) > passabilityHeightMapInfo1.GetHeight(checkNewPos + offsetFromRacerBase) &&
                                          trackHeightMapInfo.GetHeight(checkNewPos + offsetFromRacerBase) > passabilityHeightMapInfo2.GetHeight(checkNewPos + offsetFromRacerBase) &&
                                    ((waterOn == true) ? (trackHeightMapInfo.GetHeight(checkNewPos + offsetFromRacerBase) > waterHeight) : true)))
                                    racerPos[i].Z += delta;
                                racerStuckCounter[i] = 5;
                            }
                            else
                            {
                                delta = (float)Math.Cos(racerBearing[i]) * (maxSpeed * 2f) * 0.1f;
                                checkNewPos = racerPos[i];
                                checkNewPos.Z += delta;
                                if ((terrainHeightMapInfo.GetHeight(checkNewPos + offsetFromRacerBase) > passabilityHeightMapInfo1.GetHeight(checkNewPos + offsetFromRacerBase) &&
                                       terrainHeightMapInfo.GetHeight(checkNewPos + offsetFromRacerBase) > passabilityHeightMapInfo2.GetHeight(checkNewPos + offsetFromRacerBase) &&
                                    ((waterOn == true) ? (terrainHeightMapInfo.GetHeight(checkNewPos + offsetFromRacerBase) > waterHeight) : true)) ||
                                      (trackHeightMapInfo.GetHeight(checkNewPos + offsetFromRacerBase) > passabilityHeightMapInfo1.GetHeight(checkNewPos + offsetFromRacerBase) &&
                                          trackHeightMapInfo.GetHeight(checkNewPos + offsetFromRacerBase) > passabilityHeightMapInfo2.GetHeight(checkNewPos + offsetFromRacerBase) &&
                                        ((waterOn == true) ? (trackHeightMapInfo.GetHeight(checkNewPos + offsetFromRacerBase) > waterHeight) : true)))
                                {
                                    racerPos[i].Z += delta;
                                    delta = (float)Math.Sin(racerBearing[i]) * (maxSpeed * 2f) * 0.1f;
                                    checkNewPos = racerPos[i];
                                    checkNewPos.X += delta;
                                    if ((terrainHeightMapInfo.GetHeight(checkNewPos + offsetFromRacerBase) > passabilityHeightMapInfo1.GetHeight(checkNewPos + offsetFromRacerBase) &&
                                           terrainHeightMapInfo.GetHeight(checkNewPos + offsetFromRacerBase) > passabilityHeightMapInfo2.GetHeight(checkNewPos + offsetFromRacerBase) &&
                                        ((waterOn == true) ? (terrainHeightMapInfo.GetHeight(checkNewPos + offsetFromRacerBase) > waterHeight) : true)) ||
                                          (trackHeightMapInfo.GetHeight(checkNewPos + offsetFromRacerBase) > passabilityHeightMapInfo1.GetHeight(checkNewPos + offsetFromRacerBase) &&
                                              trackHeightMapInfo.GetHeight(checkNewPos + offsetFromRacerBase) > passabilityHeightMapInfo2.GetHeight(checkNewPos + offsetFromRacerBase) &&
                                        ((waterOn == true) ? (trackHeightMapInfo.GetHeight(checkNewPos + offsetFromRacerBase) > waterHeight) : true)))
                                        racerPos[i].X += delta;
                                    racerStuckCounter[i] = 5;
                                }
                            }
                        }


                        // Gravity drops the racer 0.1 per update, halved while airborne. The
                        // higher of track and ground decides the surface and the off-road flag.
                        // Falling below the surface snaps the racer onto it and ends flight, and
                        // rising ground lifts the racer at once. Example: leaving a 3-unit ledge
                        // takes one 0.1 drop and then 0.05 per update, about 59 updates to land.
                        // Off the track height map, Y is set to 0.
                        float gravity = 0.1f;
                        if (racerAirbourn[i])
                            gravity = gravity / 2f;
                        // Gravity
                        if (trackHeightMapInfo.IsOnHeightmap(racerPos[i]))
                        {
                            if (trackHeightMapInfo.GetHeight(racerPos[i]) > terrainHeightMapInfo.GetHeight(racerPos[i]))
                            {
                                racerOffRoad[i] = false;
                                racerPos[i].Y -= gravity;
                                if (racerPos[i].Y < trackHeightMapInfo.GetHeight(racerPos[i]))
                                {
                                    racerAirbourn[i] = false;
                                    racerPos[i].Y = trackHeightMapInfo.GetHeight(racerPos[i]);
                                }
                                else
                                {
                                    racerAirbourn[i] = true;
                                }
                            }
                            else
                            {
                                racerOffRoad[i] = true;
                                racerPos[i].Y -= gravity;
                                if (racerPos[i].Y < terrainHeightMapInfo.GetHeight(racerPos[i]))
                                {
                                    racerAirbourn[i] = false;
                                    racerPos[i].Y = terrainHeightMapInfo.GetHeight(racerPos[i]);
                                }
                                else
                                {
                                    racerAirbourn[i] = true;
                                }
                            }
                        }
                        else
                            racerPos[i].Y = 0;

                        // The current position overwrites the oldest slot, so after the index
                        // advances, index - 1 holds this update's position.
                        racerMomentumTracker[i, momentumTrackIndex[i]].X = racerPos[i].X;
                        racerMomentumTracker[i, momentumTrackIndex[i]].Y = racerPos[i].Y;
                        racerMomentumTracker[i, momentumTrackIndex[i]].Z = racerPos[i].Z;
                        momentumTrackIndex[i]++;
                        if (momentumTrackIndex[i] >= momentumFramesToTrack)
                            momentumTrackIndex[i] = 0;

                        // Truncation means speeds under 4 add nothing, and so does reverse. One
                        // racer at full speed adds 5 per update and triggers the sound every 9
                        // updates, but all three racers feed the same timer. Pitch is speed/10 -
                        // 1, which is 0 at speed 10 and 1 at speed 20, at volume 0.1 panned fully
                        // right.
                        peddleTimer += (int)(racerSpeed[i] / 4);
                        if (peddleTimer > peddleMax)
                        {
                            peddleTimer = 0;
                            peddle.Play(0.1f, (racerSpeed[i] / 10) - 1f, 1.0f);
                        }

                        if (clockTicking[i])
                            lapTime[i] = lapTime[i] + frameTime;

                        Vector3 DISTANCE = FinishLinePos - racerPos[i];

                        // 3600 is 60 squared. The side test uses the infinite line through the
                        // posts, so this radius keeps crossings of that line elsewhere on the
                        // track from counting.
                        if (DISTANCE.LengthSquared() < 3600)
                        {
                            // After this update's write and advance, index - 1 holds the current
                            // position and index - 2 the previous update's, wrapped into the ring.
                            // With the index at 1, it is slot 9.
                            int prevframe = momentumTrackIndex[i] - 2; // (i have no idea why its 2)
                            if (prevframe < 0)
                                prevframe += momentumFramesToTrack;
                            Boolean currentCarSide = CheckWhichSidePointIsOn(racerPos[i]);
                            Boolean lastCarSide = CheckWhichSidePointIsOn(racerMomentumTracker[i, prevframe]);
                            // A change of side between those two positions means the racer crossed
                            // the line during this update.
                            if (currentCarSide != lastCarSide)
                            {
                                // The absolute difference of two bearings in 0..2π lies in 0..2π.
                                // Below π/2 or above 3π/2, the racer faces within 90 degrees of
                                // the line's heading. Example: line at 0 and bearing 6.0 give 6.0,
                                // which is above 4.71, so the crossing counts as forward.
                                float bearingDif = FinishLineRot - racerBearing[i];
                                if (bearingDif < 0)
                                    bearingDif = -bearingDif;
                                if ((bearingDif < (MathHelper.PiOver2 * 1)) || (bearingDif > (MathHelper.PiOver2 * 3)))
                                {
                                    // A forward crossing with the clock running completes a lap.
                                    // Past the race length the lap stays capped, and the racer
                                    // takes the next place the first time only.
                                    if (clockTicking[i])
                                    {
                                        lap[i]++;
                                        if (lap[i] > this.ScreenManager.multiplayerNumberOfLaps)
                                        {
                                            lap[i] = this.ScreenManager.multiplayerNumberOfLaps;

                                            if (finished[i] == 0)
                                            {
                                                finished[i] = nextFinisher;
                                                nextFinisher++;
                                                // nextFinisher starts at 1 and reaches 3 after the
                                                // second finisher, so the race winds down once two
                                                // racers are home. The third can still finish and
                                                // take 3rd before the menus load.
                                                if (nextFinisher == numPlayers)
                                                {
                                                    state++;
                                                }
                                            }
                                        }
                                        // Every completed lap, the finishing one included, keeps
                                        // the lap's time, rings the bell and restarts the lap
                                        // timer.
                                        lastLapTime[i] = lapTime[i];
                                        this.ScreenManager.bling.Play();
                                        lapTime[i] = new TimeSpan();
                                    }
                                    else
                                    {
                                        // With the clock stopped, a forward crossing only starts
                                        // timing. It raises the lap from 0 to 1 on the first
                                        // crossing and adds no lap otherwise.
                                        if (lap[i] == 0)
                                        {
                                            lap[i]++;
                                        }
                                    }
                                    clockTicking[i] = true;
                                }
                                else
                                {
                                    // A backward crossing stops and clears the timer, so reversing
                                    // over the line and driving forward again only restarts
                                    // timing, without counting a lap.
                                    clockTicking[i] = false;
                                    lapTime[i] = new TimeSpan();
                                }
                            }
                        }
                    }
                }

                // Chase camera for racer 0. The anchor is clamped into a 40-unit box around the
                // racer, then walks at most one unit per update toward the trail point 50 units
                // behind, and the camera sits midway. Driving straight, the anchor settles at the
                // box edge 20 units behind, which puts the camera about 35 behind.
                cameraLookAt[0] = racerPos[0];
                cameraLookAt[0].Y += playerHeight;
                if (cameraAnchor[0].X > racerPos[0].X + 20)
                    cameraAnchor[0].X = racerPos[0].X + 20;
                if (cameraAnchor[0].X < racerPos[0].X - 20)
                    cameraAnchor[0].X = racerPos[0].X - 20;
                if (cameraAnchor[0].Z > racerPos[0].Z + 20)
                    cameraAnchor[0].Z = racerPos[0].Z + 20;
                if (cameraAnchor[0].Z < racerPos[0].Z - 20)
                    cameraAnchor[0].Z = racerPos[0].Z - 20;
                cameraTrailPos[0].X = racerPos[0].X + (float)Math.Sin(racerBearing[0]) * -50f;
                cameraTrailPos[0].Z = racerPos[0].Z + (float)Math.Cos(racerBearing[0]) * -50f;
                cameraPos[0] = (cameraTrailPos[0] + cameraAnchor[0]) / 2;

                Vector3 anchorChange = cameraAnchor[0] - cameraTrailPos[0];
                if (anchorChange.Length() > 1)
                    anchorChange.Normalize();
                cameraAnchor[0] -= anchorChange;

                // While the right stick is off centre, the camera is instead placed 25 units from
                // the racer in the smoothed stick direction, turned by the bearing. The raw stick
                // decides whether this happens, but the direction uses the 20-frame average, which
                // the countdown leaves at zero and which must not be zero.
                GamePadState gamepadState = GamePad.GetState(PIs[0]);
                if (gamepadState.ThumbSticks.Right.Length() > 0 && (avgStickRightX[0] != 0 || avgStickRightY[0] != 0))
                {
                    offset[0] = new Vector3(
                       (float)(Math.Sin(racerBearing[0]) * -avgStickRightY[0] + Math.Cos(racerBearing[0]) * avgStickRightX[0]),
                            0,
                       (float)(Math.Cos(racerBearing[0]) * -avgStickRightY[0] - Math.Sin(racerBearing[0]) * avgStickRightX[0]));
                    offset[0].Normalize();
                    cameraPos[0] = racerPos[0] + offset[0] * 25;
                }

                // The height offset is the ground rise from racer to camera plus playerHeight,
                // floored at waterHeight + 20 (-75 with water at -95), or 0 when either point is
                // off the ground map. Averaging over ten updates smooths it: a steady 4-unit rise
                // reaches its full 14 after ten updates.
                if (terrainHeightMapInfo.IsOnHeightmap(cameraPos[0]) && terrainHeightMapInfo.IsOnHeightmap(racerPos[0]))
                {
                    frameTrackerHeight[0, trackerFrameHeight[0]] =
                        terrainHeightMapInfo.GetHeight(cameraPos[0]) -
                        terrainHeightMapInfo.GetHeight(racerPos[0]) + playerHeight;
                    if (frameTrackerHeight[0, trackerFrameHeight[0]] < waterHeight + (playerHeight * 2f))
                        frameTrackerHeight[0, trackerFrameHeight[0]] = waterHeight + (playerHeight * 2f);
                }
                else
                    frameTrackerHeight[0, trackerFrameHeight[0]] = 0;
                trackerFrameHeight[0]++;
                if (trackerFrameHeight[0] >= framesToTrackHeight)
                    trackerFrameHeight[0] = 0;
                averageHeight[0] = 0;
                for (int j = 0; j < framesToTrackHeight; j++)
                {
                    averageHeight[0] += frameTrackerHeight[0, j];
                }
                averageHeight[0] = averageHeight[0] / framesToTrackHeight;

                cameraPos[0].Y = racerPos[0].Y + averageHeight[0];

                // Camera 1 repeats the camera 0 steps for racer 1, with its own anchor, smoothing
                // row and right stick.
                cameraLookAt[1] = racerPos[1];
                cameraLookAt[1].Y += playerHeight;
                if (cameraAnchor[1].X > racerPos[1].X + 20)
                    cameraAnchor[1].X = racerPos[1].X + 20;
                if (cameraAnchor[1].X < racerPos[1].X - 20)
                    cameraAnchor[1].X = racerPos[1].X - 20;
                if (cameraAnchor[1].Z > racerPos[1].Z + 20)
                    cameraAnchor[1].Z = racerPos[1].Z + 20;
                if (cameraAnchor[1].Z < racerPos[1].Z - 20)
                    cameraAnchor[1].Z = racerPos[1].Z - 20;
                cameraTrailPos[1].X = racerPos[1].X + (float)Math.Sin(racerBearing[1]) * -50f;
                cameraTrailPos[1].Z = racerPos[1].Z + (float)Math.Cos(racerBearing[1]) * -50f;
                cameraPos[1] = (cameraTrailPos[1] + cameraAnchor[1]) / 2;

                anchorChange = cameraAnchor[1] - cameraTrailPos[1];
                if (anchorChange.Length() > 1)
                    anchorChange.Normalize();
                cameraAnchor[1] -= anchorChange;

                gamepadState = GamePad.GetState(PIs[1]);
                if (gamepadState.ThumbSticks.Right.Length() > 0 && (avgStickRightX[1] != 0 || avgStickRightY[1] != 0))
                {
                    offset[1] = new Vector3(
                       (float)(Math.Sin(racerBearing[1]) * -avgStickRightY[1] + Math.Cos(racerBearing[1]) * avgStickRightX[1]),
                            0,
                       (float)(Math.Cos(racerBearing[1]) * -avgStickRightY[1] - Math.Sin(racerBearing[1]) * avgStickRightX[1]));
                    offset[1].Normalize();
                    cameraPos[1] = racerPos[1] + offset[1] * 25;
                }

                if (terrainHeightMapInfo.IsOnHeightmap(cameraPos[1]) && terrainHeightMapInfo.IsOnHeightmap(racerPos[1]))
                {
                    frameTrackerHeight[1, trackerFrameHeight[1]] =
                        terrainHeightMapInfo.GetHeight(cameraPos[1]) -
                        terrainHeightMapInfo.GetHeight(racerPos[1]) + playerHeight;
                    if (frameTrackerHeight[1, trackerFrameHeight[1]] < waterHeight + (playerHeight * 2f))
                        frameTrackerHeight[1, trackerFrameHeight[1]] = waterHeight + (playerHeight * 2f);
                }
                else
                    frameTrackerHeight[1, trackerFrameHeight[1]] = 0;
                trackerFrameHeight[1]++;
                if (trackerFrameHeight[1] >= framesToTrackHeight)
                    trackerFrameHeight[1] = 0;
                averageHeight[1] = 0;
                for (int j = 0; j < framesToTrackHeight; j++)
                {
                    averageHeight[1] += frameTrackerHeight[1, j];
                }
                averageHeight[1] = averageHeight[1] / framesToTrackHeight;

                cameraPos[1].Y = racerPos[1].Y + averageHeight[1];

                // Racer 2's chase camera is camera 3, drawn in the bottom-right viewport, while
                // its height ring stays on row 2.
                cameraLookAt[3] = racerPos[2];
                cameraLookAt[3].Y += playerHeight;
                if (cameraAnchor[3].X > racerPos[2].X + 20)
                    cameraAnchor[3].X = racerPos[2].X + 20;
                if (cameraAnchor[3].X < racerPos[2].X - 20)
                    cameraAnchor[3].X = racerPos[2].X - 20;
                if (cameraAnchor[3].Z > racerPos[2].Z + 20)
                    cameraAnchor[3].Z = racerPos[2].Z + 20;
                if (cameraAnchor[3].Z < racerPos[2].Z - 20)
                    cameraAnchor[3].Z = racerPos[2].Z - 20;
                cameraTrailPos[3].X = racerPos[2].X + (float)Math.Sin(racerBearing[2]) * -50f;
                cameraTrailPos[3].Z = racerPos[2].Z + (float)Math.Cos(racerBearing[2]) * -50f;
                cameraPos[3] = (cameraTrailPos[3] + cameraAnchor[3]) / 2;

                anchorChange = cameraAnchor[3] - cameraTrailPos[3];
                if (anchorChange.Length() > 1)
                    anchorChange.Normalize();
                cameraAnchor[3] -= anchorChange;

                gamepadState = GamePad.GetState(PIs[2]);
                if (gamepadState.ThumbSticks.Right.Length() > 0 && (avgStickRightX[2] != 0 || avgStickRightY[2] != 0))
                {
                    offset[3] = new Vector3(
                       (float)(Math.Sin(racerBearing[2]) * -avgStickRightY[2] + Math.Cos(racerBearing[2]) * avgStickRightX[2]),
                            0,
                       (float)(Math.Cos(racerBearing[2]) * -avgStickRightY[2] - Math.Sin(racerBearing[2]) * avgStickRightX[2]));
                    offset[3].Normalize();
                    cameraPos[3] = racerPos[2] + offset[3] * 25;
                }

                if (terrainHeightMapInfo.IsOnHeightmap(cameraPos[3]) && terrainHeightMapInfo.IsOnHeightmap(racerPos[2]))
                {
                    frameTrackerHeight[2, trackerFrameHeight[2]] =
                        terrainHeightMapInfo.GetHeight(cameraPos[3]) -
                        terrainHeightMapInfo.GetHeight(racerPos[2]) + playerHeight;
                    if (frameTrackerHeight[2, trackerFrameHeight[2]] < waterHeight + (playerHeight * 2f))
                        frameTrackerHeight[2, trackerFrameHeight[2]] = waterHeight + (playerHeight * 2f);
                }
                else
                    frameTrackerHeight[2, trackerFrameHeight[2]] = 0;
                trackerFrameHeight[2]++;
                if (trackerFrameHeight[2] >= framesToTrackHeight)
                    trackerFrameHeight[2] = 0;
                averageHeight[2] = 0;
                for (int j = 0; j < framesToTrackHeight; j++)
                {
                    averageHeight[2] += frameTrackerHeight[2, j];
                }
                averageHeight[2] = averageHeight[2] / framesToTrackHeight;

                cameraPos[3].Y = racerPos[2].Y + averageHeight[2];

                // Camera 2 is fixed above the map at (0, 200, 10) and looks at the mean of the
                // three racer positions. Its bottom-left viewport is overdrawn by the chalkboard
                // and minimap.
                cameraPos[2] = new Vector3(0, 200, 10);
                cameraLookAt[2] = (racerPos[0] + racerPos[1] + racerPos[2]) / 3;



                // Last, each chase camera is kept at least half of playerHeight, 5 units, above
                // its racer, which overrides the smoothed height when that is lower.
                if (cameraPos[0].Y < racerPos[0].Y + (playerHeight / 2))
                    cameraPos[0].Y = (racerPos[0].Y + (playerHeight / 2));
                if (cameraPos[1].Y < racerPos[1].Y + (playerHeight / 2))
                    cameraPos[1].Y = (racerPos[1].Y + (playerHeight / 2));
                if (cameraPos[3].Y < racerPos[2].Y + (playerHeight / 2))
                    cameraPos[3].Y = (racerPos[2].Y + (playerHeight / 2));
            }
        }

        /// <summary>
        /// TestSide to determine when players pass the line False & True are some defining sides, dont know or care which ones.
        /// </summary>
        /// <param name="testPoint">
        /// Position of the racer.
        /// </param>
        /// <returns></returns>
        public bool CheckWhichSidePointIsOn(Vector3 testPoint)
        {
            // Sign of the 2D cross product of Post1→Post2 and Post1→point in X and Z; points
            // exactly on the line give false. With the line along Z (posts at Z -50 and +50 from
            // the centre), the product is -100 × (point X − line X), so points with smaller X
            // return true.
            float crossProduct = (FinishLinePost2.X - FinishLinePost1.X) * (testPoint.Z - FinishLinePost1.Z) - (FinishLinePost2.Z - FinishLinePost1.Z) * (testPoint.X - FinishLinePost1.X);
            if (crossProduct > 0)
                return(true);
            else
                return(false);
        }

        /// <summary>
        /// Lets the user do stuff during the game... not much.
        /// </summary>
        /// <param name="input"></param>
        public override void HandleInput(InputState input)
        {
            if (input == null)
                throw new ArgumentNullException("input");

            // ControllingPlayer has to be set, because reading Value of an empty nullable throws.
            int playerIndex = (int)ControllingPlayer.Value;

            KeyboardState keyboardState = input.CurrentKeyboardStates[playerIndex];
            GamePadState gamePadState = input.CurrentGamePadStates[playerIndex];
            PlayerIndex player;

            // Any racer's right-stick click cycles that racer's own zoom.
            for (int i = 0; i < numPlayers; i++)
            {
                if (input.IsNewButtonPress(Buttons.RightStick, PIs[i], out player))
                {
                    racerCameraZoom[i] += 0.6f;
                    if (racerCameraZoom[i] > 2.5f)
                        racerCameraZoom[i] = 1f;
                }
            }

            // Only the controlling pad's disconnection opens the pause menu; the other racers'
            // pads aren't checked for this.
            bool gamePadDisconnected = !gamePadState.IsConnected &&
                                       input.GamePadWasConnected[playerIndex];

            if(gamePadDisconnected)
            {
                ScreenManager.AddScreen(new PauseMenuScreen(), ControllingPlayer);                
            }
            else
            {
                // Otherwise each racer's pause press opens a pause menu controlled by that racer,
                // and two presses in one update open two menus.
                for (int i = 0; i < numPlayers; i++)
                {
                    if (input.IsPauseGame(PIs[i]))
                    {
                        ScreenManager.AddScreen(new PauseMenuScreen(), PIs[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Lets the game draw stuff... all the drawing is done here.
        /// </summary>
        /// <param name="gameTime"></param>
        public override void Draw(GameTime gameTime)
        {
            // Advances per draw call, not per second; at 60 draws a second one full cycle takes
            // about 83 seconds.
            time += 0.0002f;
            if (time > 1.0f)
                time--;
            Vector3 direction = cameraPos[0] - cameraLookAt[0];
            direction.Normalize();

            // Uses the whole screen's ratio, which is close to each quarter's: 639/359 against
            // 1280/720.
            aspectRatio = (float)ScreenManager.GraphicsDevice.Viewport.Width / (float)ScreenManager.GraphicsDevice.Viewport.Height;
            // Zoom narrows the field of view: a zoom of 1.6 gives 45/1.6 ≈ 28 degrees.
            projection[0] = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45.0f) / racerCameraZoom[0], aspectRatio, 1.0f, farPlaneDist);
            viewMatrix[0] = Matrix.CreateLookAt(cameraPos[0], cameraLookAt[0], Vector3.Up);

            projection[1] = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45.0f) / racerCameraZoom[1], aspectRatio, 1.0f, farPlaneDist);
            viewMatrix[1] = Matrix.CreateLookAt(cameraPos[1], cameraLookAt[1], Vector3.Up);

            // The overhead camera has no zoom.
            projection[2] = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45.0f), aspectRatio, 1.0f, farPlaneDist);
            viewMatrix[2] = Matrix.CreateLookAt(cameraPos[2], cameraLookAt[2], Vector3.Up);

            projection[3] = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45.0f) / racerCameraZoom[2], aspectRatio, 1.0f, farPlaneDist);
            viewMatrix[3] = Matrix.CreateLookAt(cameraPos[3], cameraLookAt[3], Vector3.Up);

            // Mirrors camera 0 in the water plane, so y becomes 2·waterHeight − y. A camera at y
            // -70 over water at -95 is placed at -120, and its target is mirrored the same way.
            Vector3 reflCameraPosition = cameraPos[0];
            reflCameraPosition.Y = -cameraPos[0].Y + waterHeight * 2;
            Vector3 reflTargetPos = cameraLookAt[0];
            reflTargetPos.Y = -cameraLookAt[0].Y + waterHeight * 2;

            Vector3 reflCameraRight = -direction;
            reflCameraRight.Y = -direction.Y;
            reflCameraRight.Normalize();

            reflectionViewMatrix = Matrix.CreateLookAt(reflCameraPosition, reflTargetPos, Vector3.Up);

            // Both maps are rendered before the main pass because DrawWater samples them in every
            // viewport.
            if (waterOn)
            {
                DrawRefractionMap();
                DrawReflectionMap();
            }

            // SpriteBatch drawing changes these states, so before the 3D passes the full viewport,
            // depth testing, back-face culling, no blending and wrapped texture addressing are set
            // again.
            ScreenManager.GraphicsDevice.Viewport = fullViewport;
            ScreenManager.GraphicsDevice.Clear(ClearOptions.Target, Color.Black, 0, 0);
            ScreenManager.GraphicsDevice.RenderState.DepthBufferEnable = true;
            ScreenManager.GraphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
            ScreenManager.GraphicsDevice.RenderState.AlphaBlendEnable = false;
            ScreenManager.GraphicsDevice.RenderState.AlphaTestEnable = false;
            ScreenManager.GraphicsDevice.SamplerStates[0].AddressU = TextureAddressMode.Wrap;
            ScreenManager.GraphicsDevice.SamplerStates[0].AddressV = TextureAddressMode.Wrap;

            spriteBatch = ScreenManager.SpriteBatch;

            drawArtyFarty();

            ScreenManager.GraphicsDevice.Viewport = fullViewport;            
            spriteBatch.Begin();

            //Draw chalkboard for text boxes.
            spriteBatch.Draw(ScreenManager.blackboard, splitViewport[2].TitleSafeArea, Color.White);

            //DRAW THE MAP IN WINDOWS FIRST FOR ALL THE PLAYERS.
            spriteBatch.Draw(map, mapTangle, Color.White);
            // World X and Z from -1275 to 1275 span the 300-pixel map, so X 0 lands at 180 + 150 =
            // 330. Each marker is tinted with its racer's colour and turned by minus the bearing.
            Vector2 mapCoords = new Vector2();
            mapCoords.X = ((racerPos[0].X + 1275.0f) / 2550.0f) * mapTangle.Width + mapTangle.X;
            mapCoords.Y = ((racerPos[0].Z + 1275.0f) / 2550.0f) * mapTangle.Height + mapTangle.Y;
            Rectangle markerRectangle = new Rectangle((int)mapCoords.X, (int)mapCoords.Y, 30, 30);
            spriteBatch.Draw(marker, markerRectangle, null, playerColours[0],
                (-racerBearing[0]), new Vector2(30, 30), SpriteEffects.None, 0f);

            mapCoords.X = ((racerPos[1].X + 1275.0f) / 2550.0f) * mapTangle.Width + mapTangle.X;
            mapCoords.Y = ((racerPos[1].Z + 1275.0f) / 2550.0f) * mapTangle.Height + mapTangle.Y;
            markerRectangle = new Rectangle((int)mapCoords.X, (int)mapCoords.Y, 30, 30);
            spriteBatch.Draw(marker, markerRectangle, null, playerColours[1],
                (-racerBearing[1]), new Vector2(30, 30), SpriteEffects.None, 0f);
            
            mapCoords.X = ((racerPos[2].X + 1275.0f) / 2550.0f) * mapTangle.Width + mapTangle.X;
            mapCoords.Y = ((racerPos[2].Z + 1275.0f) / 2550.0f) * mapTangle.Height + mapTangle.Y;
            markerRectangle = new Rectangle((int)mapCoords.X, (int)mapCoords.Y, 30, 30);
            spriteBatch.Draw(marker, markerRectangle, null, playerColours[2],
                (-racerBearing[2]), new Vector2(30, 30), SpriteEffects.None, 0f);


            // Racer 0's label sits in the top-left quarter, racer 1's in the top-right, and racer
            // 2's just inside the bottom-right.
            int numberOfLaps = this.ScreenManager.multiplayerNumberOfLaps;

            spriteBatch.DrawString(gameFont, ScreenManager.multiplayerNames[0] + "  -  Lap  " + lap[0] + " / " + numberOfLaps,
                new Vector2(100, splitViewport[0].Height - 35), playerColours[0], 0, Vector2.Zero, 0.65f, SpriteEffects.None, 0);
            spriteBatch.DrawString(gameFont, ScreenManager.multiplayerNames[1] + "  -  Lap  " + lap[1] + " / " + numberOfLaps,
                new Vector2(splitViewport[0].Width + 100, splitViewport[0].Height - 35), playerColours[1], 0, Vector2.Zero, 0.65f, SpriteEffects.None, 0);
            spriteBatch.DrawString(gameFont, ScreenManager.multiplayerNames[2] + "  -  Lap  " + lap[2] + " / " + numberOfLaps,
                new Vector2(splitViewport[0].Width + 100, splitViewport[0].Height+ 10), playerColours[2], 0, Vector2.Zero, 0.65f, SpriteEffects.None, 0);
        
            // Place text uses the ranking colour at place − 1, so finishing places must stay
            // within ScreenManager.rankingColors.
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
                    new Vector2(splitViewport[3].X + 150, splitViewport[2].Y + 10), ScreenManager.rankingColors[finished[2] - 1]);
            }

            // During states 1 to 3, each racer's quarter shows 3, 2 or 1 in that racer's colour.
            if (state < 4 && state > 0)
            {
                spriteBatch.DrawString(bigFont, (4 - state).ToString(),
                    new Vector2(150, 10), playerColours[0]);
                spriteBatch.DrawString(bigFont, (4 - state).ToString(),
                    new Vector2(splitViewport[3].X + 150, 10), playerColours[1]);
                spriteBatch.DrawString(bigFont, (4 - state).ToString(),
                    new Vector2(splitViewport[3].X + 150, splitViewport[3].Y + 10), playerColours[2]);
            }
            spriteBatch.End();

            // If the game is transitioning on or off, fade it out to black.
            if (TransitionPosition > 0)
                ScreenManager.FadeBackBufferToBlack(255 - TransitionAlpha);
        }

        /// <summary>
        /// Any value other than 1, 2 or 3, 0 included, gives "4th".
        /// </summary>
        public string getPlaceString(int place)
        {
            if (place == 1)
                return ("1st");
            else if (place == 2)
                return ("2nd");
            else if (place == 3)
                return ("3rd");
            return ("4th");
        }

        #endregion

        #region ArtyFartyDrawMethods
        /// <summary>
        /// This is the main drawing function that coordinates the non-photo realistic
        /// rendering effects around clever use of normals and toon shading.
        /// </summary>
        public void drawArtyFarty()
        {
            // This runs once, on the first draw. Only track, bumpers and scenery get cartoon
            // effects. Terrain, finish line and sky keep BasicEffect, because drawPart sets no
            // technique on the converted models.
            if (changeEffect)
            {
                // When several parts fell back to the shared blankScenery model, the later calls
                // meet effects that are already clones and leave that model as first converted.
                ChangeEffectUsedByModel(track, cartoonEffect);
                ChangeEffectUsedByModel(bumpers, cartoonEffect);
                ChangeEffectUsedByModel(scenery, cartoonEffect);
                changeEffect = false;
            }

            // If we are using edge detection, first draw the scene normals and depth.
            ScreenManager.GraphicsDevice.SetRenderTarget(0, normalDepthRenderTarget);

            ScreenManager.GraphicsDevice.Clear(Color.Black);

            // Use the normal depth map technique when drawing models.
            int i = 0;
            // In each quarter, the converted track parts write normals and depth, while the finish
            // line, terrain, racers and water draw with their own effects into the same target.
            if (Settings.EnableEdgeDetect)
            {
                for (i = 0; i < 4; i++)
                {
                    ScreenManager.GraphicsDevice.Viewport = splitViewport[i];
                    drawPartArtyFarty(track, Vector3.Zero, 0, "NormalDepth",i);
                    drawPartArtyFarty(bumpers, Vector3.Zero, 0, "NormalDepth", i);
                    drawPartArtyFarty(scenery, Vector3.Zero, 0, "NormalDepth", i);
                    drawPart(FinishLine, FinishLinePos, FinishLineRot, i);
                    drawPart(terrain, Vector3.Zero, 0, i);
                    for (int j = 0; j < numPlayers; j++)
                    {
                         Matrix[] skinTransforms = racerAnimationPlayer[j].GetSkinTransforms();
                         // World and view are multiplied into one matrix and passed as View: the
                         // model is turned -90 degrees about X, then to its bearing, then moved to
                         // its position. The racer's effect also receives the current skin
                         // transforms.
                         Matrix racerWorldView = Matrix.CreateRotationX(MathHelper.ToRadians(-90)) * Matrix.CreateRotationY(racerBearing[j]) * Matrix.CreateTranslation(racerPos[j]) * Matrix.CreateLookAt(cameraPos[i], cameraLookAt[i], Vector3.Up);
                        foreach (ModelMesh mesh in racer[j].Meshes)
                        {
                            foreach (Effect effect in mesh.Effects)
                            {
                                    effect.Parameters["Bones"].SetValue(skinTransforms);
                                    effect.Parameters["View"].SetValue(racerWorldView);
                                    effect.Parameters["Projection"].SetValue(projection[i]);
                            }
                            mesh.Draw();
                        }
                    }

                    if (waterOn)
                        DrawWater(time, i);
                }
            }


            // Render the scene itself. We either draw it directly to the back buffer,
            // or to a rendertarget so we can postprocess it for additional effects.
            if (Settings.EnableEdgeDetect || Settings.EnableSketch)
                ScreenManager.GraphicsDevice.SetRenderTarget(0, sceneRenderTarget);
            else
                ScreenManager.GraphicsDevice.SetRenderTarget(0, null);

            ScreenManager.GraphicsDevice.Clear(Color.Black);

            // Pick a technique depending on whether we are doing toon shading.
            string techniqueName;

            if (Settings.EnableToonShading)
                techniqueName = "Toon";
            else
                techniqueName = "Lambert";
            // Colour pass per quarter: the converted parts with the chosen technique, then the
            // finish line, the terrain, the sky dome centred on that camera, the water, and the
            // racers last.
            for (i = 0; i < 4; i++)
            {
                ScreenManager.GraphicsDevice.Viewport = splitViewport[i];
                drawPartArtyFarty(track, Vector3.Zero, 0, techniqueName, i);
                drawPartArtyFarty(bumpers, Vector3.Zero, 0, techniqueName, i);
                drawPartArtyFarty(scenery, Vector3.Zero, 0, techniqueName, i);
                drawPart(FinishLine, FinishLinePos, FinishLineRot, i);
                drawPart(terrain, Vector3.Zero, 0, i);
                drawPart(skyDome, cameraPos[i], skyDomeRot, i);

                if (waterOn)
                    DrawWater(time, i);

                for (int j = 0; j < numPlayers; j++)
                {
                    Matrix[] skinTransforms = racerAnimationPlayer[j].GetSkinTransforms();
                    Matrix racerWorldView = Matrix.CreateRotationX(MathHelper.ToRadians(-90)) * Matrix.CreateRotationY(racerBearing[j]) * Matrix.CreateTranslation(racerPos[j]) * Matrix.CreateLookAt(cameraPos[i], cameraLookAt[i], Vector3.Up);
                    foreach (ModelMesh mesh in racer[j].Meshes)
                    {
                        foreach (Effect effect in mesh.Effects)
                        {
                            effect.Parameters["Bones"].SetValue(skinTransforms);
                            effect.Parameters["View"].SetValue(racerWorldView);
                            effect.Parameters["Projection"].SetValue(projection[i]);
                        }
                        mesh.Draw();
                    }
                }
            }

            // If we are using any postprocess effects, resolve the scene rendertarget
            // and apply them.
            if (Settings.EnableEdgeDetect || Settings.EnableSketch)
            {
                ScreenManager.GraphicsDevice.SetRenderTarget(0, null);

                ApplyPostprocess();
            }
        }
        /// <summary>
        /// Picks the technique from the two flags. Edge detection with sketch gives
        /// EdgeDetectColorSketch or EdgeDetectMonoSketch according to SketchInColor, edge detection
        /// alone gives EdgeDetect, and sketch alone gives ColorSketch or MonoSketch. It then draws
        /// the scene texture at the origin through the first pass of that technique. Both render
        /// targets must already be unset, because their textures are read here.
        /// </summary>
        private void ApplyPostprocess()
        {
            EffectParameterCollection parameters = postprocessEffect.Parameters;

            // Set effect parameters controlling the sketch look.
            if (Settings.EnableSketch)
            {
                parameters["SketchThreshold"].SetValue(Settings.SketchThreshold);
                parameters["SketchBrightness"].SetValue(Settings.SketchBrightness);
                parameters["SketchJitter"].SetValue(sketchJitter);
                parameters["SketchTexture"].SetValue(sketchTexture);
            }

            // Set effect parameters controlling the edge detection look.
            string technique;

            if (Settings.EnableEdgeDetect)
            {
                // The shader gets the scene target's size as the screen resolution, and the
                // normal/depth texture resolved from the earlier pass.
                Vector2 resolution = new Vector2(sceneRenderTarget.Width,
                                                 sceneRenderTarget.Height);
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
                    technique = "EdgeDetect";
            }
            else
            {
                if (Settings.SketchInColor)
                    technique = "ColorSketch";
                else
                    technique = "MonoSketch";
            }
            // Activate the appropriate effect technique.
            postprocessEffect.CurrentTechnique = postprocessEffect.Techniques[technique];

            // SpriteSortMode.Immediate sets the sprite batch's own shaders at Begin, so the effect
            // pass begun after it is the one the scene texture is drawn with. SpriteBlendMode.None
            // copies it without blending.
            spriteBatch.Begin(SpriteBlendMode.None, SpriteSortMode.Immediate, SaveStateMode.None);

            postprocessEffect.Begin();
            postprocessEffect.CurrentTechnique.Passes[0].Begin();

            // Draw a fullscreen sprite to apply the postprocessing effect.
            spriteBatch.Draw(sceneRenderTarget.GetTexture(), Vector2.Zero, Color.White);

            spriteBatch.End();

            postprocessEffect.CurrentTechnique.Passes[0].End();
            postprocessEffect.End();
        }

        // This is similar to the drawPart method, but rather than just drawing
        // with the existing effect we allow the caller to specify a
        // replacement technique. This is used to write entries into the
        // normal/depth rendertarget.

        public void drawPartArtyFarty(Model model, Vector3 modelPos, float modelBearing, string effectTechniqueName,int cameraNumber)
        {
            // Every model drawn here is drawn opaque and depth-tested, whatever state the previous
            // draw left.
            RenderState renderState = ScreenManager.GraphicsDevice.RenderState;
            renderState.AlphaBlendEnable = false;
            renderState.AlphaTestEnable = false;
            renderState.DepthBufferEnable = true;

            Matrix[] modelTransforms = new Matrix[model.Bones.Count];
            model.CopyAbsoluteBoneTransformsTo(modelTransforms);

            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (Effect meshEffect in mesh.Effects)
                {
                    // The named technique has to exist on each of the model's effects, so only
                    // models converted by ChangeEffectUsedByModel are drawn here.
                    meshEffect.CurrentTechnique = meshEffect.Techniques[effectTechniqueName];

                    // Bone transform first, then the Y rotation, then the move to modelPos.
                    Matrix world = modelTransforms[mesh.ParentBone.Index] * Matrix.CreateRotationY(modelBearing) * Matrix.CreateTranslation(modelPos);
                    meshEffect.Parameters["World"].SetValue(world);
                    meshEffect.Parameters["View"].SetValue(viewMatrix[cameraNumber]);
                    meshEffect.Parameters["Projection"].SetValue(projection[cameraNumber]);
                }

                mesh.Draw();
            }
        }
        /// <summary>
        /// Helper for changing the effect used by a model, to make it use
        /// a new shader while still preserving textures from the original
        /// BasicEffect settings.
        /// </summary>
        private static void ChangeEffectUsedByModel(Model model,
                                                      Effect replacementEffect)
        {
            // Any exception ends the conversion without a trace, including the cast failing on an
            // effect that isn't a BasicEffect. Meshes finished before it keep their clones, and
            // the rest keep their old effects.
            try
            {
                // Table mapping the original effects to our replacement versions.
                Dictionary<Effect, Effect> effectMapping =
                                             new Dictionary<Effect, Effect>();

                foreach (ModelMesh mesh in model.Meshes)
                {
                    foreach (BasicEffect oldEffect in mesh.Effects)
                    {
                        // First time we see this kind of effect?
                        if (!effectMapping.ContainsKey(oldEffect))
                        {
                            // Make a clone of our replacement effect. We can't just use
                            // it directly, because the same effect might need to be
                            // applied several times to different parts of the model using
                            // a different texture each time, so we need a fresh copy each
                            // time we want to set a different texture into it.
                            Effect newEffect = replacementEffect.Clone(
                                                        replacementEffect.GraphicsDevice);

                            // Copy the texture setting from the old effect.
                            newEffect.Parameters["Texture"].SetValue(oldEffect.Texture);
                            newEffect.Parameters["TextureEnabled"].SetValue(
                                                    oldEffect.TextureEnabled);

                            effectMapping.Add(oldEffect, newEffect);
                        }
                    }

                    foreach (ModelMeshPart meshPart in mesh.MeshParts)
                    {
                        // Every part's current effect is a key in the table, because the keys were
                        // taken from this same mesh's Effects collection.
                        meshPart.Effect = effectMapping[meshPart.Effect];
                    }
                }
            }
            catch { };
        }
        #endregion

        #region I can't think of a name that makes sense....

        /// <summary>
        /// Sets World, View and Projection by name, so a model sharing the blankScenery fallback
        /// with the converted ones is drawn too.
        /// </summary>
        public void drawPart(Model model, Vector3 modelPos, float modelBearing, int camNumber)
        {
            // Absolute bone transforms are copied into a new array on every call.
            Matrix[] modelTransforms = new Matrix[model.Bones.Count];
            model.CopyAbsoluteBoneTransformsTo(modelTransforms);

            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (Effect effect in mesh.Effects)
                {
                    // Uses the same world order as drawPartArtyFarty: bone, Y rotation,
                    // translation. The matrices of camNumber are read, so DrawReflectionMap's swap
                    // of viewMatrix[0] changes what camera 0 draws here.
                    effect.Parameters["World"].SetValue(modelTransforms[mesh.ParentBone.Index] * Matrix.CreateRotationY(modelBearing) * Matrix.CreateTranslation(modelPos));
                    effect.Parameters["View"].SetValue(viewMatrix[camNumber]);
                    effect.Parameters["Projection"].SetValue(projection[camNumber]);
                }
                mesh.Draw();
            }
        }
        #endregion
    }
}
