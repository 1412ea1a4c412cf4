/*
 * Runs one bicycle race on a track chosen by name, from loading its assets to drawing each frame.
 * LoadContent builds the track from height-mapped models and puts the skinned racer behind the
 * finish line. Each Update smooths the gamepad input, steers and moves the racer with per-axis
 * collision tests against the height maps, applies gravity, times laps at the finish line and
 * places the trailing camera. Draw uses the racer and camera state that Update left behind. It
 * builds the view and projection matrices, renders the water's refraction and reflection maps when
 * water is on, then draws the cartoon-shaded scene through drawArtyFarty and the minimap and lap
 * HUD on top. The matrices are stored in fields that DrawWater, drawPart and drawPartArtyFarty
 * read, so they must be set before those run in a frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using SkinnedModel;

namespace PenyFarthingRacer
{
    /// <summary>
    /// A GameScreen driven by ScreenManager. LoadContent must run before Update or Draw, because
    /// both use the models, height maps and render targets it creates.
    /// </summary>
    class GameplayScreen : GameScreen
    {
        /// <summary>
        /// Created on first LoadContent and emptied by UnloadContent.
        /// </summary>
        ContentManager content;
        SpriteFont gameFont;

        /// <summary>
        /// Selects one of the start layouts in LoadContent and forms the prefix of every track
        /// asset name, as in "terrain\\" + trackName + "Track".
        /// </summary>
        string trackName;
        /// <summary>
        /// The drivable road surface. Its Tag must be a HeightMapInfo, which movement and gravity
        /// read.
        /// </summary>
        Model track;
        /// <summary>
        /// The ground around the road, also required to carry a HeightMapInfo. Any position over it
        /// counts as off-road.
        /// </summary>
        Model terrain;
        /// <summary>
        /// Obstacle models. Their height maps act as ceilings: a point is passable only where the
        /// road or ground height is above both of them.
        /// </summary>
        Model bumpers;
        Model scenery;
        /// <summary>
        /// Track and terrain maps give surface heights. The two passability maps come from bumpers
        /// and scenery.
        /// </summary>
        HeightMapInfo trackHeightMapInfo;
        HeightMapInfo terrainHeightMapInfo;
        HeightMapInfo passabilityHeightMapInfo1;
        HeightMapInfo passabilityHeightMapInfo2;


        Model skyDome;

        Texture2D chalkBoard;
        Texture2D map;
        Texture2D marker;
        Texture2D finishLineTEX;
        Model FinishLine;
        Vector3 FinishLinePost1;
        Vector3 FinishLinePost2;

        /// <summary>
        /// Key passed to hotLaps for submitting and reading records. It stays 0 when trackName
        /// matches none of the layouts in LoadContent.
        /// </summary>
        int trackNumber = 0;
        float skyDomeRot = 0;

        /// <summary>
        /// Colour of the lap-record line in the HUD. It changes to green when a completed lap is
        /// shorter than lapRecord.
        /// </summary>
        Color lapRecordColour = Color.LemonChiffon;
        TimeSpan lapTime = new TimeSpan();
        TimeSpan lapRecord = new TimeSpan();
        TimeSpan bestTime = new TimeSpan();
        TimeSpan lastLapTime = new TimeSpan();
        /// <summary>
        /// 166666 ticks is 16.6666 ms, so the lap clock advances one sixtieth of a second per
        /// Update, whatever the real elapsed time.
        /// </summary>
        TimeSpan frameTime = new TimeSpan(166666);
        bool clockTicking = false;
        bool lineCrossed = false;

        /// <summary>
        /// 0 before the clock first starts, 1 while the first timed lap runs, and one higher for
        /// each completed lap.
        /// </summary>
        int lap = 0;

        /// <summary>
        /// Screen area of the minimap. Draw maps world X and Z in the range -1275..1275 onto it.
        /// </summary>
        Rectangle mapTangle = new Rectangle(30, 20, 300, 300);

        Vector3 FinishLinePos = new Vector3();
        float FinishLineRot = 0;

        

        /// <summary>
        /// Asset name under Characters. The constructor replaces it with the chosen character.
        /// </summary>
        string racerModelName = "Prof";
        Model racer1;
        AnimationPlayer racer1AnimationPlayer;
        SkinningData racer1SkinningData;
        Matrix[] racer1BoneTransforms;

        /// <summary>
        /// This value is overwritten in LoadContent with a point behind the finish line.
        /// </summary>
        Vector3 racer1Pos = new Vector3(-20, 0, 80);
        /// <summary>
        /// In radians, kept within 0..2π by Update. Moving forward adds sin(bearing) to X and
        /// cos(bearing) to Z.
        /// </summary>
        float racer1Bearing = 0;
        /// <summary>
        /// Clamped by Update to the range -3..maxSpeed, so reverse is limited to 3.
        /// </summary>
        float racer1Speed = 0;
        float racer1Acceleration = 0;

        float maxSpeed = 20;
        /// <summary>
        /// While off-road above this speed, Update forces a braking acceleration of -2.
        /// </summary>
        int offRoadMaxSpeed = 8;
        SoundEffect peddle;

        bool racer1OffRoad = false;
        bool racer1Airbourn = false;
        /// <summary>
        /// Divides the π/4 field of view. A right-stick click steps it 1 → 1.6 → 2.2, and the next
        /// step (2.8) wraps back to 1.
        /// </summary>
        float racer1CameraZoom = 1;
        /// <summary>
        /// Counts frames in which neither axis could move. Above 10 it triggers the forced escape
        /// step in Update.
        /// </summary>
        int racer1StuckCounter = 0;

        /// <summary>
        /// Ring buffer of the last 10 positions. It gives the airborne drift direction and the
        /// previous position for the finish-line test.
        /// </summary>
        const int momentumFramesToTrack = 10;
        Vector3[] racer1MomentumTracker = new Vector3[momentumFramesToTrack];
        int momentumTrackIndex = 0;

        /// <summary>
        /// Grows each frame by (int)(speed/4). Passing peddleMax plays one pedal sound and resets
        /// it to 0.
        /// </summary>
        int peddleTimer = 0;
        int peddleMax = 40;
        
        /// <summary>
        /// Left-stick X is averaged over 20 frames and the right stick over another 20, so steering
        /// and camera orbit respond smoothly rather than instantly.
        /// </summary>
        const int framesToTrack = 20;
        const int framesToTrackRIGHT = 20;
        int trackerFrame = 0;
        int trackerFrameRIGHT = 0;
        float[] stickTrackerLeftX = new float[framesToTrack];
        float[] stickTrackerRightX = new float[framesToTrackRIGHT];
        float[] stickTrackerRightY = new float[framesToTrackRIGHT];

        float avgStickLeftX = 0;
        float avgStickRightX = 0;
        float avgStickRightY = 0;

        /// <summary>
        /// Rolling 10-frame average of the camera's height above the racer, which keeps the camera
        /// from bouncing over bumps.
        /// </summary>
        const int framesToTrackHeight = 10;
        int trackerFrameHeight = 0;
        float[] frameTrackerHeight = new float[framesToTrackHeight];
        float averageHeight = 0;

        int zoom = 0;
        /// <summary>
        /// Update writes cameraPos and cameraLookAt each frame, and Draw builds the view matrix
        /// from them.
        /// </summary>
        Vector3 cameraPos = new Vector3(-200, -0, 970);
        /// <summary>
        /// Lagging point that is pulled toward cameraTrailPos by at most one unit per frame. The
        /// camera sits halfway between the two.
        /// </summary>
        Vector3 cameraAnchor;
        Vector3 cameraTrailPos;
        Vector3 offset;
        Vector3 cameraLookAt;
        float cameraBearing = 3.14f;
        float cameraPitch = 0;

        /// <summary>
        /// Eye height above the racer's base. It is used for the look-at point and the camera's
        /// minimum height.
        /// </summary>
        float playerHeight = 10;
        float aspectRatio;
        /// <summary>
        /// Y of the water plane. It places the water quad and the mirror used for reflection, and
        /// blocks movement into water when waterOn.
        /// </summary>
        float waterHeight = -95;
        Vector3 windDirection = new Vector3(-1, 0, -1);
        Matrix projection;
        Matrix viewMatrix;
        float farPlaneDist = 10000;

        //refraction stuff
        Effect effect4;
        RenderTarget2D refractionRenderTarget;
        Texture2D refractionMap;

        //reflection stuff
        RenderTarget2D reflectionRenderTarget;
        Texture2D reflectionMap;
        Matrix reflectionViewMatrix;
        /// <summary>
        /// Water animation phase. Draw adds 0.0002 per frame and wraps it back into 0..1.
        /// </summary>
        float time = 0;


        //Water vertex drawing 
        VertexBuffer waterVertexBuffer;
        VertexDeclaration waterVertexDeclaration;
        Texture2D waterBumpMap;

        /// <summary>
        /// Set per track in LoadContent. When false, no water is drawn and water height is ignored
        /// by the passability tests.
        /// </summary>
        bool waterOn;

        /// <summary>
        /// The two preset rendering modes. Settings points at one of them and drawArtyFarty and
        /// ApplyPostprocess read its flags.
        /// </summary>
        NonPhotoRealisticSettings ArtySettings = new NonPhotoRealisticSettings(
            "Colored Hatching", false, true, 0.75f, 0.75f,
            true, true, -0.001f, 0.5f, 0.085f);

        NonPhotoRealisticSettings StandardSettings = new NonPhotoRealisticSettings(
            "Nothing Special", false, false, 0, 0, false, false, 0, 0, 0);


        /// <summary>
        /// The active preset. It starts as ArtySettings and the RightShoulder toggle in HandleInput
        /// swaps it.
        /// </summary>
        NonPhotoRealisticSettings Settings;
        bool artyFartyDrawOn = true;
        SpriteBatch spriteBatch;
        RenderTarget2D sceneRenderTarget;
        RenderTarget2D normalDepthRenderTarget;
        Effect cartoonEffect;
        Effect postprocessEffect;
        Texture2D sketchTexture;
        /// <summary>
        /// Random offset given to the sketch texture: X in 0..0.2 and Y in 0..0.5, redrawn every
        /// SketchJitterSpeed seconds.
        /// </summary>
        Vector2 sketchJitter;
        TimeSpan timeToNextJitter;


        Random random = new Random();
        /// <summary>
        /// True until the first drawArtyFarty call swaps the cartoon effect into track, bumpers and
        /// scenery.
        /// </summary>
        bool changeEffect = true;

        Model DELETEMEtestmarker;
        /// <summary>
        /// Gates the LeftShoulder, Y and RightShoulder toggles in HandleInput.
        /// </summary>
        bool DELETEMEdebugmode = false;
        Vector2 DELETEMEracer1Position = new Vector2(100, 100);
        Vector2 DELETEMEenemyPosition = new Vector2(100, 100);
        bool DELETEMEclip = false;
        bool DELETEMEmovecamera = false;
        float DELETEMEtestfloat = 0;
        bool DELETEMEdrawTestHud = false;

        /// <summary>
        /// fName selects the track layout and asset names. characterName selects the racer model
        /// loaded from Characters.
        /// </summary>
        public GameplayScreen(string fName, string characterName)
        {
            racerModelName = characterName;

            trackName = fName;

            TransitionOnTime = TimeSpan.FromSeconds(1.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);

            Settings = ArtySettings;
        }


        public override void LoadContent()
        {
            // The content manager is kept across reloads of this screen, and UnloadContent
            // releases everything it loaded.
            if (content == null)
                content = new ContentManager(ScreenManager.Game.Services, "Content");

            // Each known track sets its lap-record key, finish line pose, start bearing and water
            // level. A name matching none keeps the field defaults: finish at the origin, bearing
            // 0, no water.
            if (trackName.Equals("stBernardsPark"))
            {
                trackNumber = 1;
                FinishLineRot = MathHelper.ToRadians(270);
                FinishLinePos = new Vector3(-497.5f, -53, -557);

                // The racer1Pos set in these blocks is replaced below by a point 100 units behind
                // the finish line. Only the bearing carries through.
                racer1Bearing = MathHelper.ToRadians(270);
                racer1Pos = new Vector3(-497.5f, -53, -556);

                waterOn = false;
            }

            
            if (trackName.Equals("happyTown"))
            {
                trackNumber = 6;
                FinishLineRot = MathHelper.ToRadians(180);
                FinishLinePos = new Vector3(-322, -86, 444);

                racer1Bearing = MathHelper.ToRadians(180);
                racer1Pos = new Vector3(-322, -86, 444);

                waterOn = false;
            }
            

            // waterHeight must be set here, before SetUpWaterVertices builds the water quad at
            // that height further down.
            if (trackName.Equals("riverRun2"))
            {
                trackNumber = 4;
                FinishLineRot = MathHelper.ToRadians(180);
                FinishLinePos = new Vector3(-272, -70, 360);

                racer1Bearing = MathHelper.ToRadians(180);
                racer1Pos = new Vector3(-215, -87.71513f, -665);
                waterHeight = -95;

                waterOn = true;
            }
            
            if (trackName.Equals("hillTop"))
            {
                trackNumber = 2;
                FinishLineRot = MathHelper.ToRadians(0);
                FinishLinePos = new Vector3(-783, -109, -188);

                racer1Bearing = MathHelper.ToRadians(0);
                racer1Pos = new Vector3(-783, -59, -188);

                waterOn = false;
            }
            
            // The island's water sits lower, at -120, so both the water quad and the passability
            // cut-off change.
            if (trackName.Equals("island"))
            {
                trackNumber = 5;
                FinishLineRot = MathHelper.ToRadians(270);
                FinishLinePos = new Vector3(330, -68, 93);

                racer1Bearing = MathHelper.ToRadians(270);
                racer1Pos = new Vector3(330, -68, 93);           
                
                waterHeight = -120;
                waterOn = true;
            }
            
            if (trackName.Equals("city"))
            {
                trackNumber = 3;
                FinishLineRot = MathHelper.ToRadians(0);
                FinishLinePos = new Vector3(-593, -96, -287);

                racer1Bearing = MathHelper.ToRadians(0);
                racer1Pos = new Vector3(-593, -96, -287);

                waterOn = false;
            }
           

            // The racer must be a skinned model. Its Tag supplies the bind pose, bone names and
            // animation clips used in Update.
            racer1 = content.Load<Model>("Characters\\"+racerModelName);

            //R1 stuff
            racer1SkinningData = racer1.Tag as SkinningData;
            if (racer1SkinningData == null)
                throw new InvalidOperationException
                    ("This model does not contain a SkinningData tag.");

            // One matrix per bone. Update copies the animation pose into this array before bending
            // the steering bones.
            racer1BoneTransforms = new Matrix[racer1SkinningData.BindPose.Count];
            racer1AnimationPlayer = new AnimationPlayer(racer1SkinningData);
            // The clip is looked up by the name "Default Take", so a model without that clip fails
            // here.
            AnimationClip clip = racer1SkinningData.
                AnimationClips["Default Take"];
            racer1AnimationPlayer.StartClip(clip);

            peddle = content.Load<SoundEffect>("Sounds\\cycle2");



            //track stuff
            try
            {
                // Any load failure falls back to the shared blankScenery model, so a track may
                // leave out any of its parts.
                track = content.Load<Model>("terrain\\" + trackName + "Track");
            }
            catch
            {
                track = content.Load<Model>("terrain\\blankScenery");
            }

            // The fallback must also carry a HeightMapInfo, otherwise the check below throws and
            // loading stops.
            trackHeightMapInfo = track.Tag as HeightMapInfo;

            if (trackHeightMapInfo == null)
            {
                string message = "The terrain model did not have a HeightMapInfo " +
                    "object attached. Are you sure you are using the " +
                    "TerrainProcessor?";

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
                string message = "The terrain model did not have a HeightMapInfo " +
                    "object attached. Are you sure you are using the " +
                    "TerrainProcessor?";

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

            // Unlike track and terrain, these two maps are not checked here. Update compares
            // surface heights against them in every movement test.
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

            // Same role as passabilityHeightMapInfo1: surfaces must be higher than this map to be
            // passable.
            passabilityHeightMapInfo2 = scenery.Tag as HeightMapInfo;

            lightModel(scenery);

            try
            {
                map = content.Load<Texture2D>("Maps\\" + trackName + "Map");
            }
            catch
            {
                map = content.Load<Texture2D>("blank");
            }

            // The minimap marker and finish-line sprites are shared by all tracks. Only the map
            // image is looked up per track.
            marker = content.Load<Texture2D>("Maps\\marker");
            finishLineTEX = content.Load<Texture2D>("Maps\\finishLine");


            skyDome = content.Load<Model>("terrain\\blueSkyDome");
            // Sets BasicEffect.Alpha to 0.5 on every sky dome mesh.
            alphaModel(skyDome, 0.5f);

            gameFont = content.Load<SpriteFont>("gamefont");

            chalkBoard = content.Load<Texture2D>("Maps\\chalkBoard");
            FinishLine = content.Load<Model>("Scenery\\finishLine");
            lightModel(FinishLine);

            //put the racer at the finish line
            racer1Pos.X = FinishLinePos.X - (float)(Math.Sin(FinishLineRot) * 100);
            // The racer starts 100 units behind the line along its rotation. For stBernardsPark
            // (270°, sin = -1) X becomes -497.5 + 100 = -397.5, and moving forward decreases X
            // toward the line.
            racer1Pos.Z = FinishLinePos.Z - (float)(Math.Cos(FinishLineRot) * 100);
            // Height comes from the terrain map rather than the track map, so gravity in the first
            // Update settles the racer onto whichever surface is higher.
            racer1Pos.Y = terrainHeightMapInfo.GetHeight(racer1Pos);

            //establish the two post of the finish line
            FinishLinePost1.X = FinishLinePos.X - (float)(Math.Sin((float)(FinishLineRot + (Math.PI / 2))) * 50);
            // The posts sit 50 units either side of the centre, at right angles to the line's
            // rotation. For rotation 0, post 1 is at X - 50 and post 2 at X + 50, both at about
            // the centre's Z.
            FinishLinePost1.Z = FinishLinePos.Z - (float)(Math.Cos((float)(FinishLineRot + (Math.PI / 2))) * 50);
            FinishLinePost1.Y = terrainHeightMapInfo.GetHeight(FinishLinePost1);

            FinishLinePost2.X = FinishLinePos.X - (float)(Math.Sin((float)(FinishLineRot - (Math.PI / 2))) * 50);
            FinishLinePost2.Z = FinishLinePos.Z - (float)(Math.Cos((float)(FinishLineRot - (Math.PI / 2))) * 50);
            FinishLinePost2.Y = terrainHeightMapInfo.GetHeight(FinishLinePost2);

            // Filling every slot with the start point makes the first airborne drift and the first
            // finish-line comparison see zero motion instead of the origin.
            for (int f = 0; f < momentumFramesToTrack; f++)
            {
                racer1MomentumTracker[f] = racer1Pos;
            }
            // Series4Effects provides the "Water" technique used by DrawWater.
            effect4 = content.Load<Effect>("shaders\\Series4Effects");

            // Both water render targets match the back buffer size, so the water shader can sample
            // them with screen-aligned coordinates.
            PresentationParameters pp = ScreenManager.GraphicsDevice.PresentationParameters;
            refractionRenderTarget = new RenderTarget2D(ScreenManager.GraphicsDevice, pp.BackBufferWidth, pp.BackBufferHeight, 1, ScreenManager.GraphicsDevice.DisplayMode.Format);
            reflectionRenderTarget = new RenderTarget2D(ScreenManager.GraphicsDevice, pp.BackBufferWidth, pp.BackBufferHeight, 1, ScreenManager.GraphicsDevice.DisplayMode.Format);
            // Reads waterHeight, so it has to run after the track blocks above.
            SetUpWaterVertices();
            waterVertexDeclaration = new VertexDeclaration(ScreenManager.GraphicsDevice, VertexPositionTexture.VertexElements);
            waterBumpMap = content.Load<Texture2D>("shaders\\waterbump");


            // Targets for the post-process path: the shaded scene, plus the normal/depth image
            // used by edge detection.
            sceneRenderTarget = new RenderTarget2D(ScreenManager.GraphicsDevice, pp.BackBufferWidth, pp.BackBufferHeight, 1, pp.BackBufferFormat, pp.MultiSampleType, pp.MultiSampleQuality);
            normalDepthRenderTarget = new RenderTarget2D(ScreenManager.GraphicsDevice, pp.BackBufferWidth, pp.BackBufferHeight, 1, pp.BackBufferFormat, pp.MultiSampleType, pp.MultiSampleQuality);
            postprocessEffect = content.Load<Effect>("shaders\\PostprocessEffect");
            sketchTexture = content.Load<Texture2D>("shaders\\SketchTexture3");
            cartoonEffect = content.Load<Effect>("shaders\\CartoonEffect");

            // Reasserts the preset chosen in the constructor, so every load starts in the arty
            // mode.
            Settings = ArtySettings;

            DELETEMEtestmarker = content.Load<Model>("testMarker");

            // Stops the game from treating the load time as elapsed game time on the next Update.
            ScreenManager.Game.ResetElapsedTime();
        }

        /// <summary>
        /// Casts every mesh effect to BasicEffect. It only works on models that still hold their
        /// loaded effects, which is why LoadContent calls it before the cartoon swap.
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
        /// Sets the transparency on each BasicEffect of the model. Same BasicEffect requirement as
        /// lightModel.
        /// </summary>
        public void alphaModel(Model m,float alpha)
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
        /// Creates a clip plane at the given height, transformed by the given view and the projection.
        /// </summary>
        private Plane CreatePlane(float height, Vector3 planeNormalDirection, Matrix currentViewMatrix, bool clipSide)
        {
            // The plane is (normal, height), so with normal (0,-1,0) it is -y + height = 0, that
            // is y = height. The device keeps points on the side where this is not negative: y ≤
            // height unless clipSide flips the sign.
            planeNormalDirection.Normalize();
            Vector4 planeCoeffs = new Vector4(planeNormalDirection, height);
            if (clipSide)
                planeCoeffs *= -1;

            // Plane coefficients transform by the inverse transpose of the point transform. This
            // moves the plane into the clip space where the device tests it.
            Matrix worldViewProjection = currentViewMatrix * projection;
            Matrix inverseWorldViewProjection = Matrix.Invert(worldViewProjection);
            inverseWorldViewProjection = Matrix.Transpose(inverseWorldViewProjection);

            planeCoeffs = Vector4.Transform(planeCoeffs, inverseWorldViewProjection);
            Plane finalPlane = new Plane(planeCoeffs);

            return finalPlane;
        }

        private void DrawRefractionMap()
        {
            // Keeps only geometry below waterHeight + 1.5, the part seen through the water. The
            // extra 1.5 avoids a gap at the water's edge.
            Plane refractionPlane = CreatePlane(waterHeight + 1.5f, new Vector3(0, -1, 0), viewMatrix, false);
            ScreenManager.GraphicsDevice.ClipPlanes[0].Plane = refractionPlane;
            ScreenManager.GraphicsDevice.ClipPlanes[0].IsEnabled = true;

            ScreenManager.GraphicsDevice.SetRenderTarget(0, refractionRenderTarget);
            ScreenManager.GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.Black, 1.0f, 0);
            // Only the terrain is drawn into the refraction image. It uses the viewMatrix and
            // projection Draw has just set for this frame.
            drawPart(terrain, Vector3.Zero, 0);

            ScreenManager.GraphicsDevice.ClipPlanes[0].IsEnabled = false;
            // The clip plane must be off and the back buffer restored before the main pass, or
            // later drawing would be clipped or go into this target.
            ScreenManager.GraphicsDevice.SetRenderTarget(0, null);

            // Fetched after the target is unset. DrawWater reads this texture in the same frame.
            refractionMap = refractionRenderTarget.GetTexture();
        }

        private void DrawReflectionMap()
        {

            // With the sign flipped, this keeps geometry at or above waterHeight - 0.5, the part
            // the water mirrors, seen from the mirrored camera.
            Plane reflectionPlane = CreatePlane(waterHeight - 0.5f, new Vector3(0, -1, 0), reflectionViewMatrix, true);
            ScreenManager.GraphicsDevice.ClipPlanes[0].Plane = reflectionPlane;
            ScreenManager.GraphicsDevice.ClipPlanes[0].IsEnabled = true;

            ScreenManager.GraphicsDevice.SetRenderTarget(0, reflectionRenderTarget);
            ScreenManager.GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.Black, 1.0f, 0);
            // drawPart draws with viewMatrix, so it holds the mirrored view for this pass.
            Matrix cameraView = viewMatrix;
            viewMatrix = reflectionViewMatrix;
            drawPart(terrain, Vector3.Zero, 0);
            // The sky dome follows the racer in X and Z, so the reflection always shows sky above
            // the water.
            drawPart(skyDome, new Vector3(racer1Pos.X,0,racer1Pos.Z), skyDomeRot);
            viewMatrix = cameraView;



            ScreenManager.GraphicsDevice.ClipPlanes[0].IsEnabled = false;
            ScreenManager.GraphicsDevice.SetRenderTarget(0, null);

            reflectionMap = reflectionRenderTarget.GetTexture();

        }

        private void SetUpWaterVertices()
        {
            // Two triangles forming a square 2560 units wide centred on the origin at waterHeight,
            // with texture coordinates running 0..1 across it.
            VertexPositionTexture[] waterVertices = new VertexPositionTexture[6];
            float x = 1280;
            float z = 1280;



            waterVertices[0] = new VertexPositionTexture(new Vector3(-x, waterHeight, z), new Vector2(0, 1));
            waterVertices[2] = new VertexPositionTexture(new Vector3(x, waterHeight, -z), new Vector2(1, 0));
            waterVertices[1] = new VertexPositionTexture(new Vector3(-x, waterHeight, -z), new Vector2(0, 0));
            waterVertices[3] = new VertexPositionTexture(new Vector3(-x, waterHeight, z), new Vector2(0, 1));
            waterVertices[5] = new VertexPositionTexture(new Vector3(x, waterHeight, z), new Vector2(1, 1));
            waterVertices[4] = new VertexPositionTexture(new Vector3(x, waterHeight, -z), new Vector2(1, 0));
            // WriteOnly because the quad is filled once here and only read by the GPU afterwards.
            waterVertexBuffer = new VertexBuffer(ScreenManager.GraphicsDevice, waterVertices.Length * VertexPositionTexture.SizeInBytes, BufferUsage.WriteOnly);
            waterVertexBuffer.SetData<VertexPositionTexture>(waterVertices);

        }

        /// <summary>
        /// The reflection and refraction maps are the ones rendered earlier in this frame, so
        /// DrawReflectionMap and DrawRefractionMap must run before this.
        /// </summary>
        private void DrawWater(float time)
        {
            effect4.CurrentTechnique = effect4.Techniques["Water"];
            Matrix worldMatrix = Matrix.Identity;
            effect4.Parameters["xWorld"].SetValue(worldMatrix);
            effect4.Parameters["xView"].SetValue(viewMatrix);
            effect4.Parameters["xReflectionView"].SetValue(reflectionViewMatrix);
            effect4.Parameters["xProjection"].SetValue(projection);
            // The reflection view matrix lets the shader project each water pixel into the
            // mirrored render, matching how the reflection map was drawn.
            effect4.Parameters["xReflectionMap"].SetValue(reflectionMap);
            effect4.Parameters["xRefractionMap"].SetValue(refractionMap);
            effect4.Parameters["xWaterBumpMap"].SetValue(waterBumpMap);
            effect4.Parameters["xWaveLength"].SetValue(0.1f);
            effect4.Parameters["xWaveHeight"].SetValue(0.3f);
            effect4.Parameters["xCamPos"].SetValue(cameraPos);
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
                // 6 vertices give 6 / 3 = 2 triangles.
                int vertexCount = waterVertexBuffer.SizeInBytes / VertexPositionTexture.SizeInBytes;
                ScreenManager.GraphicsDevice.DrawPrimitives(PrimitiveType.TriangleList, 0, vertexCount / 3);
                pass.End();

            }

            effect4.End();
        }

        public override void UnloadContent()
        {
            // Frees every asset this screen loaded through the content manager.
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

        /// <summary>
        /// Advances one frame of the race. The order is: input smoothing, animation pose, steering
        /// and speed, horizontal movement with collision, escape from walls, gravity, then
        /// recording position, sound, lap timing and camera. Each step uses values the earlier
        /// steps wrote in this same call.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus,
                                                       bool coveredByOtherScreen)
        {
            // The base class runs the screen's transition timing, which fades it in and out.
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // Only the screen with focus simulates, so a pause menu on top freezes the race.
            if (IsActive)
            {
                {
                    //arty fart these is supposed to jitter around alot!
                    if (Settings.SketchJitterSpeed > 0)
                    {
                        // Counts down real elapsed time even though the lap clock uses fixed
                        // frames.
                        timeToNextJitter -= gameTime.ElapsedGameTime;

                        if (timeToNextJitter <= TimeSpan.Zero)
                        {
                            sketchJitter.X = (float)random.NextDouble()/5;
                            sketchJitter.Y = (float)random.NextDouble() / 2;

                            // Adding the interval instead of resetting keeps the jitter on a
                            // steady cadence when a frame overshoots.
                            timeToNextJitter += TimeSpan.FromSeconds(Settings.SketchJitterSpeed);
                        }
                    }
                }


                //read game pad for movement
                GamePadState gamepad = GamePad.GetState(ControllingPlayer.Value);

                //record the stick positions for last few frames
                stickTrackerLeftX[trackerFrame] = gamepad.ThumbSticks.Left.X;
                

                // Ring buffer write. After 5 frames of full left stick from rest the average is 5
                // / 20 = 0.25, and it only reaches 1 after 20 frames.
                trackerFrame += 1;
                if (trackerFrame >= framesToTrack) trackerFrame = 0;

                //total up the average stick position over the last few frames
                avgStickLeftX = 0;
                for (int t = 0; t < framesToTrack; t++)
                {
                    avgStickLeftX += stickTrackerLeftX[t];
                }
                // Unwritten slots are zero, so the average also eases in from zero at the start.
                avgStickLeftX /= framesToTrack;

                //record the stick positions for last few frames
                
                stickTrackerRightX[trackerFrameRIGHT] = gamepad.ThumbSticks.Right.X;
                // ControllingPlayer must be set for this screen: gamepad reading uses its value.
                stickTrackerRightY[trackerFrameRIGHT] = gamepad.ThumbSticks.Right.Y;

                // Separate index so the right-stick buffer can be a different length from the
                // left.
                trackerFrameRIGHT += 1;
                if (trackerFrameRIGHT >= framesToTrackRIGHT) trackerFrameRIGHT = 0;

                //total up the average stick position over the last few frames
                avgStickRightX = 0;
                avgStickRightY = 0;
                for (int t = 0; t < framesToTrackRIGHT; t++)
                {
                    avgStickRightX += stickTrackerRightX[t];
                    avgStickRightY += stickTrackerRightY[t];
                }
                avgStickRightX /= framesToTrackRIGHT;
                avgStickRightY /= framesToTrackRIGHT;

                //R display update speed
                TimeSpan movementTime = new TimeSpan(0, 0, 0, 0, (int)racer1Speed  * 2);

                // Animation time is the speed truncated to an int, times 2 ms: speed 20 plays 40
                // ms per frame. Below 1, or in reverse, the time is not positive and the pose
                // holds still.
                if (movementTime > TimeSpan.Zero)
                {
                    racer1AnimationPlayer.UpdateBoneTransforms(movementTime, true);
                }

                //copy original animation, adjust where needed and update world transforms for skinning
                racer1AnimationPlayer.GetBoneTransforms().CopyTo(racer1BoneTransforms, 0);

                //adjust for steering
                float steeringAngle = avgStickLeftX / 2;

                // Half the averaged stick X, so at most 0.5 rad of steering. The handlebar turns
                // by that, the wheels by half, and the lean grows with speed / maxSpeed.
                Matrix steeringRotation = Matrix.CreateRotationY(-steeringAngle);
                Matrix tiltRotation = Matrix.CreateRotationZ(steeringAngle * (racer1Speed / maxSpeed)); //tilt steering 
                Matrix wheelTurnRotation = Matrix.CreateRotationY(steeringAngle / 2); //turn wheels on steering

                // Bones are found by name in the skinning data, so the racer model must contain
                // these three bones.
                int steeringColumnBone = racer1SkinningData.BoneIndices["Bone.004"];//steering colum
                int wheelsBone = racer1SkinningData.BoneIndices["Bone"];//wheels 
                int steeringAssemblyBone = racer1SkinningData.BoneIndices["Bone.002"];//steering assembly

                racer1BoneTransforms[steeringColumnBone] = steeringRotation * racer1BoneTransforms[steeringColumnBone];
                racer1BoneTransforms[wheelsBone] = tiltRotation * racer1BoneTransforms[wheelsBone];
                racer1BoneTransforms[steeringAssemblyBone] = wheelTurnRotation * racer1BoneTransforms[steeringAssemblyBone];

                // World transforms must be rebuilt from the edited bone transforms before the skin
                // transforms, which are derived from them.
                racer1AnimationPlayer.UpdateWorldTransforms(Matrix.Identity,
                                                                 racer1BoneTransforms);

                racer1AnimationPlayer.UpdateSkinTransforms();

                // change bearing
                racer1Bearing -= (avgStickLeftX * (((maxSpeed * 1.2f) - racer1Speed) / maxSpeed) * 0.04f);
                // Turn rate is stick × ((24 - speed) / 20) × 0.04, so full stick turns 0.048 rad
                // per frame at rest and 0.008 at top speed. The two tests wrap the bearing back
                // into 0..2π.
                if (racer1Bearing < 0) racer1Bearing += (float)(Math.PI * 2);
                if (racer1Bearing > (Math.PI * 2)) racer1Bearing -= (float)(Math.PI * 2);

                // change speed
                racer1Acceleration = gamepad.Triggers.Right - (gamepad.Triggers.Left * 2);

                // Acceleration is the right trigger minus twice the left, so it ranges from -2 to
                // 1 and braking bites harder than pedalling. Moving forward also always loses 0.3.
                if (racer1Speed > 0)//slow if you let go of gas
                {
                    racer1Acceleration -= 0.3f;
                }
                // Reverse only continues while a trigger is held. With both exactly zero the racer
                // stops.
                if ((racer1Speed < 0) && (racer1Acceleration == 0)) racer1Speed = 0;

                // Off-road above 8 the acceleration is forced to -2. Speed then drops 0.2 per
                // frame until it is at or under the cap.
                if (racer1OffRoad)
                {
                    if(racer1Speed>offRoadMaxSpeed)
                    {
                        racer1Acceleration = -2;
                    }
                }

                //manipulate accelleration curve here
                //if accellerating, make accelleration slower with increaging velocity
                //if slowing down, apply break with constant decay
                
                
                if (racer1Acceleration > 0)
                {
                    // The gain fades as speed rises: sin((20 - speed) / 20) is sin(1) ≈ 0.84 at
                    // rest and 0 at top speed. So a full trigger adds 0.084 from rest and sin(0.5)
                    // × 0.1 ≈ 0.048 at speed 10.
                    racer1Speed += racer1Acceleration * (float)Math.Sin(((maxSpeed - racer1Speed) / maxSpeed)) * 0.1f;

                }
                else //(racer1Acceleration <= 0)
                {
                    // Braking and coasting are linear. Coasting forward with no trigger loses 0.03
                    // per frame.
                    racer1Speed += (racer1Acceleration) * 0.1f;
                }
                // Final clamp to -3..maxSpeed.
                if (racer1Speed > maxSpeed) racer1Speed = maxSpeed;
                if (racer1Speed < -3) racer1Speed = -3;


                // In the air, steering input does not move the racer. It drifts along the
                // direction it was travelling.
                if (racer1Airbourn)
                {
                    //work out bearing from last momentum tracker
                    int prevframe = momentumTrackIndex - 1;

                    // momentumTrackIndex is the next slot to write, which holds the oldest stored
                    // position. The slot before it is the newest.
                    if (prevframe < 0) prevframe = momentumFramesToTrack - 1;

                    // Oldest minus newest spans 9 frame steps. Subtracting 0.11 of it moves the
                    // racer forward by about 0.99 of its average recent step.
                    Vector3 distance = racer1MomentumTracker[momentumTrackIndex] - racer1MomentumTracker[prevframe];

                    // Drift is allowed only if the ground under the current position is passable.
                    // Otherwise just the vertical part of the momentum is kept.
                    if ((terrainHeightMapInfo.GetHeight(racer1Pos) > passabilityHeightMapInfo1.GetHeight(racer1Pos)) &&
                       (terrainHeightMapInfo.GetHeight(racer1Pos) > passabilityHeightMapInfo2.GetHeight(racer1Pos)) &&
                       (waterOn ? (terrainHeightMapInfo.GetHeight(racer1Pos) > waterHeight) : true))
                    {
                        racer1Pos -= distance*0.11f;

                    }
                    else
                    {
                        racer1Pos.Y -= distance.Y * 0.11f;
                    }
                }
                else
                {
                    // Collision tests sample a point 2.5 units off in both X and Z from the
                    // racer's position.
                    Vector3 offsetFromRacerBase = new Vector3(2.5f, 0, 2.5f);

                    // X and Z are tested and applied one at a time, so a blocked axis does not
                    // stop the other, and the racer slides along walls.
                    float dX = (float)Math.Sin(racer1Bearing) * racer1Speed * 0.1f;
                    Vector3 checkNewPos = racer1Pos;
                    checkNewPos.X += dX;

                    // A point is passable if terrain or track is above both passability maps, and
                    // also above waterHeight when waterOn.
                    if (
                        ((terrainHeightMapInfo.GetHeight(checkNewPos + offsetFromRacerBase) > passabilityHeightMapInfo1.GetHeight(checkNewPos + offsetFromRacerBase)) &&
                        (terrainHeightMapInfo.GetHeight(checkNewPos + offsetFromRacerBase) > passabilityHeightMapInfo2.GetHeight(checkNewPos + offsetFromRacerBase)) &&
                        (waterOn ? (terrainHeightMapInfo.GetHeight(checkNewPos + offsetFromRacerBase) > waterHeight) : true))

                        ||

                        ((trackHeightMapInfo.GetHeight(checkNewPos + offsetFromRacerBase) > passabilityHeightMapInfo1.GetHeight(checkNewPos + offsetFromRacerBase)) &&
                        (trackHeightMapInfo.GetHeight(checkNewPos + offsetFromRacerBase) > passabilityHeightMapInfo2.GetHeight(checkNewPos + offsetFromRacerBase)) &&
                        (waterOn ? (trackHeightMapInfo.GetHeight(checkNewPos + offsetFromRacerBase) > waterHeight) : true)))

                    {
                        racer1Pos.X += dX;

                        // The Z step is tested from the already moved X position, so a diagonal
                        // into a corner is checked where the racer will actually be.
                        float dZ = (float)Math.Cos(racer1Bearing) * racer1Speed * 0.1f;
                        checkNewPos = racer1Pos;
                        checkNewPos.Z += dZ;
                        if (
                            ((terrainHeightMapInfo.GetHeight(checkNewPos + offsetFromRacerBase) > passabilityHeightMapInfo1.GetHeight(checkNewPos + offsetFromRacerBase)) &&
                            (terrainHeightMapInfo.GetHeight(checkNewPos + offsetFromRacerBase) > passabilityHeightMapInfo2.GetHeight(checkNewPos + offsetFromRacerBase)) &&
                            (waterOn ? (terrainHeightMapInfo.GetHeight(checkNewPos + offsetFromRacerBase) > waterHeight) : true))

                            ||

                            ((trackHeightMapInfo.GetHeight(checkNewPos + offsetFromRacerBase) > passabilityHeightMapInfo1.GetHeight(checkNewPos + offsetFromRacerBase)) &&
                            (trackHeightMapInfo.GetHeight(checkNewPos + offsetFromRacerBase) > passabilityHeightMapInfo2.GetHeight(checkNewPos + offsetFromRacerBase)) &&
                            (waterOn ? (trackHeightMapInfo.GetHeight(checkNewPos + offsetFromRacerBase) > waterHeight) : true)))
                        {
                            racer1Pos.Z += dZ;
                        }
                        // Any successful X move counts as unstuck, even if the Z step was blocked.
                        racer1StuckCounter = 0;
                    }
                    else
                    {
                        //stopped by colision with scenery, be careful not to get stuck
                        float dZ = (float)Math.Cos(racer1Bearing) * racer1Speed * 0.1f;
                        // X was blocked, so Z is tried first here, then X again from the new Z.
                        // Only when both fail does the stuck count grow, and that also happens
                        // while stationary at an impassable spot.
                        checkNewPos = racer1Pos;
                        checkNewPos.Z += dZ;
                        if (
                            ((terrainHeightMapInfo.GetHeight(checkNewPos + offsetFromRacerBase) > passabilityHeightMapInfo1.GetHeight(checkNewPos + offsetFromRacerBase)) &&
                            (terrainHeightMapInfo.GetHeight(checkNewPos + offsetFromRacerBase) > passabilityHeightMapInfo2.GetHeight(checkNewPos + offsetFromRacerBase)) &&
                            (waterOn ? (terrainHeightMapInfo.GetHeight(checkNewPos + offsetFromRacerBase) > waterHeight) : true))

                            ||

                            ((trackHeightMapInfo.GetHeight(checkNewPos + offsetFromRacerBase) > passabilityHeightMapInfo1.GetHeight(checkNewPos + offsetFromRacerBase)) &&
                            (trackHeightMapInfo.GetHeight(checkNewPos + offsetFromRacerBase) > passabilityHeightMapInfo2.GetHeight(checkNewPos + offsetFromRacerBase)) &&
                            (waterOn ? (trackHeightMapInfo.GetHeight(checkNewPos + offsetFromRacerBase) > waterHeight) : true)))
                        {
                            // Moving in Z may have cleared the obstacle, so X is retried from the
                            // new position.
                            racer1Pos.Z += dZ;

                            dX = (float)Math.Sin(racer1Bearing) * racer1Speed * 0.1f;
                            checkNewPos = racer1Pos;
                            checkNewPos.X += dX;
                            if (
                                ((terrainHeightMapInfo.GetHeight(checkNewPos + offsetFromRacerBase) > passabilityHeightMapInfo1.GetHeight(checkNewPos + offsetFromRacerBase)) &&
                                (terrainHeightMapInfo.GetHeight(checkNewPos + offsetFromRacerBase) > passabilityHeightMapInfo2.GetHeight(checkNewPos + offsetFromRacerBase)) &&
                                (waterOn ? (terrainHeightMapInfo.GetHeight(checkNewPos + offsetFromRacerBase) > waterHeight) : true))

                                 ||

                                 ((trackHeightMapInfo.GetHeight(checkNewPos + offsetFromRacerBase) > passabilityHeightMapInfo1.GetHeight(checkNewPos + offsetFromRacerBase)) &&
                                 (trackHeightMapInfo.GetHeight(checkNewPos + offsetFromRacerBase) > passabilityHeightMapInfo2.GetHeight(checkNewPos + offsetFromRacerBase)) &&
                                 (waterOn ? (trackHeightMapInfo.GetHeight(checkNewPos + offsetFromRacerBase) > waterHeight) : true)))
                            {
                                racer1Pos.X += dX;
                            }
                            racer1StuckCounter = 0;     
                        }
                        else
                        {
                            //still stuck, increment stuck counter
                            racer1StuckCounter++;
                        }
                       

                    }
                }
                
                // After more than 10 blocked frames, the same two-axis test is tried with a step
                // of maxSpeed × 2 × 0.1 = 4 units, twice the full-speed step and in the bearing's
                // direction whatever the speed.
                if (racer1StuckCounter > 10)
                {

                    Vector3 offsetFromRacerBase = new Vector3(2.5f, 0, 2.5f);

                    // The escape does not need throttle: it uses the bearing alone.
                    float dX = (float)Math.Sin(racer1Bearing) * (maxSpeed*2) * 0.1f;
                    Vector3 checkNewPos = racer1Pos;
                    checkNewPos.X += dX;

                    if (
                        ((terrainHeightMapInfo.GetHeight(checkNewPos + offsetFromRacerBase) > passabilityHeightMapInfo1.GetHeight(checkNewPos + offsetFromRacerBase)) &&
                        (terrainHeightMapInfo.GetHeight(checkNewPos + offsetFromRacerBase) > passabilityHeightMapInfo2.GetHeight(checkNewPos + offsetFromRacerBase)) &&
                        (waterOn ? (terrainHeightMapInfo.GetHeight(checkNewPos + offsetFromRacerBase) > waterHeight) : true))

                        ||

                        ((trackHeightMapInfo.GetHeight(checkNewPos + offsetFromRacerBase) > passabilityHeightMapInfo1.GetHeight(checkNewPos + offsetFromRacerBase)) &&
                        (trackHeightMapInfo.GetHeight(checkNewPos + offsetFromRacerBase) > passabilityHeightMapInfo2.GetHeight(checkNewPos + offsetFromRacerBase)) &&
                        (waterOn ? (trackHeightMapInfo.GetHeight(checkNewPos + offsetFromRacerBase) > waterHeight) : true)))

                    {
                        racer1Pos.X += dX;

                        float dZ = (float)Math.Cos(racer1Bearing) * (maxSpeed*2) * 0.1f;
                        checkNewPos = racer1Pos;
                        checkNewPos.Z += dZ;
                        if (
                            ((terrainHeightMapInfo.GetHeight(checkNewPos + offsetFromRacerBase) > passabilityHeightMapInfo1.GetHeight(checkNewPos + offsetFromRacerBase)) &&
                            (terrainHeightMapInfo.GetHeight(checkNewPos + offsetFromRacerBase) > passabilityHeightMapInfo2.GetHeight(checkNewPos + offsetFromRacerBase)) &&
                            (waterOn ? (terrainHeightMapInfo.GetHeight(checkNewPos + offsetFromRacerBase) > waterHeight) : true))

                            ||

                            ((trackHeightMapInfo.GetHeight(checkNewPos + offsetFromRacerBase) > passabilityHeightMapInfo1.GetHeight(checkNewPos + offsetFromRacerBase)) &&
                            (trackHeightMapInfo.GetHeight(checkNewPos + offsetFromRacerBase) > passabilityHeightMapInfo2.GetHeight(checkNewPos + offsetFromRacerBase)) &&
                            (waterOn ? (trackHeightMapInfo.GetHeight(checkNewPos + offsetFromRacerBase) > waterHeight) : true)))
                        {
                            racer1Pos.Z += dZ;
                        }
                        // Resetting to 5 rather than 0 means only 6 more blocked frames bring the
                        // escape back. If both first axes fail, the count stays above 10 and the
                        // escape is tried again next frame.
                        racer1StuckCounter = 5;
                    }
                    else
                    {
                        //stopped by colision with scenery, be careful not to get stuck
                        float dZ = (float)Math.Cos(racer1Bearing) * (maxSpeed*2) * 0.1f;
                        checkNewPos = racer1Pos;
                        checkNewPos.Z += dZ;
                        if (
                            ((terrainHeightMapInfo.GetHeight(checkNewPos + offsetFromRacerBase) > passabilityHeightMapInfo1.GetHeight(checkNewPos + offsetFromRacerBase)) &&
                            (terrainHeightMapInfo.GetHeight(checkNewPos + offsetFromRacerBase) > passabilityHeightMapInfo2.GetHeight(checkNewPos + offsetFromRacerBase)) &&
                            (waterOn ? (terrainHeightMapInfo.GetHeight(checkNewPos + offsetFromRacerBase) > waterHeight) : true))

                            ||

                            ((trackHeightMapInfo.GetHeight(checkNewPos + offsetFromRacerBase) > passabilityHeightMapInfo1.GetHeight(checkNewPos + offsetFromRacerBase)) &&
                            (trackHeightMapInfo.GetHeight(checkNewPos + offsetFromRacerBase) > passabilityHeightMapInfo2.GetHeight(checkNewPos + offsetFromRacerBase)) &&
                            (waterOn ? (trackHeightMapInfo.GetHeight(checkNewPos + offsetFromRacerBase) > waterHeight) : true)))
                        {
                            racer1Pos.Z += dZ;

                            dX = (float)Math.Sin(racer1Bearing) * (maxSpeed*2) * 0.1f;
                            checkNewPos = racer1Pos;
                            checkNewPos.X += dX;
                            if (
                                ((terrainHeightMapInfo.GetHeight(checkNewPos + offsetFromRacerBase) > passabilityHeightMapInfo1.GetHeight(checkNewPos + offsetFromRacerBase)) &&
                                (terrainHeightMapInfo.GetHeight(checkNewPos + offsetFromRacerBase) > passabilityHeightMapInfo2.GetHeight(checkNewPos + offsetFromRacerBase)) &&
                                (waterOn ? (terrainHeightMapInfo.GetHeight(checkNewPos + offsetFromRacerBase) > waterHeight) : true))

                                 ||

                                 ((trackHeightMapInfo.GetHeight(checkNewPos + offsetFromRacerBase) > passabilityHeightMapInfo1.GetHeight(checkNewPos + offsetFromRacerBase)) &&
                                 (trackHeightMapInfo.GetHeight(checkNewPos + offsetFromRacerBase) > passabilityHeightMapInfo2.GetHeight(checkNewPos + offsetFromRacerBase)) &&
                                 (waterOn ? (trackHeightMapInfo.GetHeight(checkNewPos + offsetFromRacerBase) > waterHeight) : true)))
                            {
                                racer1Pos.X += dX;
                            }
                            racer1StuckCounter = 5;
                        }

                    }

                }

                // A fixed drop per frame rather than a growing fall speed. It is halved to 0.05
                // while airborne, which lengthens jumps.
                float gravity = 0.1f;
                if (racer1Airbourn) gravity*=0.5f;

                // Outside the track map's area, Y is set to 0 below.
                if (trackHeightMapInfo.IsOnHeightmap(racer1Pos))
                {
                    //track heightmap vs terrain heightmap
                    if (trackHeightMapInfo.GetHeight(racer1Pos) > terrainHeightMapInfo.GetHeight(racer1Pos))
                    {
                        // On the road whenever the track surface is higher than the terrain here.
                        // The off-road speed cap above depends on this.
                        racer1OffRoad = false;
                        //on ramp
                        //adjust position
                        racer1Pos.Y -= gravity;

                        // Falling below the surface snaps the racer onto it and lands it. Staying
                        // above it marks the racer airborne, so the next frame drifts on momentum.
                        if (racer1Pos.Y < trackHeightMapInfo.GetHeight(racer1Pos))
                        {
                            racer1Airbourn = false;
                            racer1Pos.Y = trackHeightMapInfo.GetHeight(racer1Pos);

                        }
                        else racer1Airbourn = true;
                    }
                    else
                    {
                        //on the ground
                        racer1OffRoad = true;
                        //adjust position
                        racer1Pos.Y -= gravity;

                        // Same landing rule against the terrain surface. Being on the ground also
                        // sets the off-road flag.
                        if (racer1Pos.Y < terrainHeightMapInfo.GetHeight(racer1Pos))
                        {
                            racer1Pos.Y = terrainHeightMapInfo.GetHeight(racer1Pos);
                            racer1Airbourn = false;
                        }
                        else racer1Airbourn = true;
                    }

                }
                else
                {
                    //dont really know what i should do if the car if off track
                    racer1Pos.Y = 0;
                }

                //record this as last position in momentum tracker
                racer1MomentumTracker[momentumTrackIndex].X = racer1Pos.X;
                // Overwrites the oldest slot with this frame's final position, then advances the
                // index. The airborne drift and the finish test both depend on this order.
                racer1MomentumTracker[momentumTrackIndex].Y = racer1Pos.Y;
                racer1MomentumTracker[momentumTrackIndex].Z = racer1Pos.Z;

                momentumTrackIndex += 1;
                if (momentumTrackIndex >= momentumFramesToTrack) momentumTrackIndex = 0; 

                //peddle sound
                peddleTimer += (int)(racer1Speed/4);
                // Below speed 4 the timer gains 0 and no sound plays. At 20 it gains 5 per frame,
                // so the sound repeats every 9 frames. Pitch is speed / 10 - 1, which is 0 at 10
                // and 1 at 20.
                if (peddleTimer > peddleMax)
                {
                    peddleTimer = 0;
                    peddle.Play(0.1f,(racer1Speed/10)-1,1);
                }

                //clock
                if(clockTicking)
                {
                    // Counts Updates, not real time. A lap of 3600 frames shows as one minute.
                    lapTime += frameTime;
                }

                //finish line
                Vector3 racerToFinishLine = FinishLinePos - racer1Pos;

                // Within 60 units of the line centre; comparing squared lengths avoids a square
                // root.
                if (racerToFinishLine.LengthSquared() < (60 * 60))
                {
                    // The current position was just written at momentumTrackIndex - 1, so index -
                    // 2 is last frame's position. The finish test compares this frame with the one
                    // before.
                    int prevframe = momentumTrackIndex - 2;

                    if (prevframe < 0) prevframe += momentumFramesToTrack;

                    // A crossing is a change of side between last frame's position and this one.
                    // Far from the line the test is skipped, so passing the line's extension
                    // elsewhere does not count.
                    bool whichSideNow = CheckWhichSidePointIsOn(racer1Pos);

                    bool whichSideWas = CheckWhichSidePointIsOn(racer1MomentumTracker[prevframe]);

                    if (whichSideNow != whichSideWas)
                    {
                        // The absolute bearing difference is forward when under π/2 or over 3π/2;
                        // the second case covers wraparound. With the line at 0 and bearing 6.0,
                        // the difference 6.0 is over 4.71, so it counts as forward.
                        float bearingDif = FinishLineRot - racer1Bearing;
                       
                        if (bearingDif < 0) bearingDif = -bearingDif;

                        if ((bearingDif < MathHelper.Pi * .5) || (bearingDif > (MathHelper.Pi * 1.5)))
                        {
                            {
                                // A forward crossing with the clock running completes a lap. The
                                // first forward crossing only starts the clock and moves lap from
                                // 0 to 1.
                                if (clockTicking)
                                {
                                    lap += 1;
                                    lastLapTime = lapTime;
                                    ScreenManager.bling.Play(); //woop woop!
                                    // Each completed lap plays the chime and is submitted under
                                    // trackNumber.
                                    if (lapTime < lapRecord) lapRecordColour = Color.Green;

                                    ScreenManager.hotLaps.submitTime(trackNumber, lapTime, ScreenManager.playerName);

                                    // bestTime starts at zero, so the lap == 2 case seeds it with
                                    // the first completed lap. Later laps replace it only when
                                    // faster.
                                    if ((lapTime < bestTime) || (lap == 2))bestTime = lapTime;
                                    lapTime = new TimeSpan(0, 0, 0, 0, 0);

                                }
                                else if(lap==0) lap += 1;
                                // After a wrong-way reset, lap is no longer 0, so the next forward
                                // crossing restarts the clock without adding a lap.
                                clockTicking = true;
                            }
                        }
                        else
                        {
                            // Crossing the wrong way cancels the lap in progress.
                            clockTicking = false;
                            lapTime = new TimeSpan(0, 0, 0, 0, 0);
                        }
                    }
                    
                }

                // The camera looks at a point playerHeight above the racer.
                cameraLookAt = racer1Pos;
                cameraLookAt.Y += playerHeight;

                // The anchor may lag at most 20 units from the racer on each of X and Z, which
                // stops the camera falling far behind in sharp turns.
                if (cameraAnchor.X > (racer1Pos.X + 20)) cameraAnchor.X = (racer1Pos.X + 20);
                if (cameraAnchor.X < (racer1Pos.X - 20)) cameraAnchor.X = (racer1Pos.X - 20);
                if (cameraAnchor.Z > (racer1Pos.Z + 20)) cameraAnchor.Z = (racer1Pos.Z + 20);
                if (cameraAnchor.Z < (racer1Pos.Z - 20)) cameraAnchor.Z = (racer1Pos.Z - 20);

                // Goal point 50 units behind the racer along its bearing.
                cameraTrailPos.X = racer1Pos.X + ((float)Math.Sin(racer1Bearing) * -50);
                cameraTrailPos.Z = racer1Pos.Z + ((float)Math.Cos(racer1Bearing) * -50);

                // Halfway between goal and anchor. Driving straight, the anchor reaches the goal
                // and the camera settles 50 units behind.
                cameraPos = (cameraTrailPos + cameraAnchor) / 2;

                //adjust the anchor point to match the goal position by trying to maintain a 20unit radious

                Vector3 anchorChange = cameraAnchor - cameraTrailPos;

                // Steps longer than 1 are cut to unit length, so the anchor moves at most 1 unit
                // per frame. A shorter gap is closed in one step.
                if (anchorChange.Length() > 1) anchorChange.Normalize();

                cameraAnchor -= anchorChange;

                // Any right-stick deflection replaces the trailing camera with one orbiting 25
                // units from the racer, placed by the smoothed stick relative to the bearing.
                // Pushing up puts it behind.
                if (gamepad.ThumbSticks.Right.Length() > 0)
                {
                    offset.X = (float)((Math.Sin(racer1Bearing)*-avgStickRightY)+(Math.Cos(racer1Bearing)*avgStickRightX));
                    offset.Z = (float)((Math.Cos(racer1Bearing) * -avgStickRightY) - (Math.Sin(racer1Bearing) * avgStickRightX));
                    offset.Y = 0;

                    offset.Normalize();

                    cameraPos = racer1Pos;
                    cameraPos += (offset * 25);
                }

                // Camera height above the racer is the ground difference between camera and racer
                // plus playerHeight. A sample where either point is off the terrain map counts as
                // 0.
                if (terrainHeightMapInfo.IsOnHeightmap(cameraPos) && terrainHeightMapInfo.IsOnHeightmap(racer1Pos))
                {
                    frameTrackerHeight[trackerFrameHeight] = terrainHeightMapInfo.GetHeight(cameraPos) -
                        terrainHeightMapInfo.GetHeight(racer1Pos) + playerHeight;

                    // Each stored sample is kept at or above waterHeight + 2 × playerHeight, which
                    // is -75 at the default water level.
                    if (frameTrackerHeight[trackerFrameHeight] < waterHeight + (playerHeight * 2))
                        frameTrackerHeight[trackerFrameHeight] = waterHeight + (playerHeight * 2);
                }
                else
                {
                    frameTrackerHeight[trackerFrameHeight] = 0;
                }

                trackerFrameHeight += 1;
                if (trackerFrameHeight >= framesToTrackHeight) trackerFrameHeight = 0;

                averageHeight = 0;
                for (int f = 0; f < framesToTrackHeight; f++)
                {
                    averageHeight += frameTrackerHeight[f];
                }
                // Averaging 10 frames smooths the camera height over bumps and ridges.
                averageHeight /= framesToTrackHeight;

                
                cameraPos.Y = racer1Pos.Y + averageHeight;

                // The camera never drops below half the player height above the racer.
                if (cameraPos.Y < racer1Pos.Y + (playerHeight/2))
                {
                    cameraPos.Y = racer1Pos.Y + (playerHeight / 2);
                }
            }
         }

        /// <summary>
        /// Sign of the 2D cross product, in X and Z, of post1→post2 with post1→point. With the line
        /// at rotation 0 this is 100 × (point Z - line Z), so it is true on the larger-Z side.
        /// Points exactly on the line give false.
        /// </summary>
        public bool CheckWhichSidePointIsOn(Vector3 testPoint)
        {
            float crossProduct = (FinishLinePost2.X - FinishLinePost1.X) * (testPoint.Z - FinishLinePost1.Z) - (FinishLinePost2.Z - FinishLinePost1.Z) * (testPoint.X - FinishLinePost1.X);

            if (crossProduct > 0) return true;
            else return false;
        }

        public override void HandleInput(InputState input)
        {
            // Input is required; ControllingPlayer must also be set, since its value indexes the
            // per-player states.
            if (input == null)
                throw new ArgumentNullException("input");
            int playerIndex = (int)ControllingPlayer.Value;
            KeyboardState keyboardState = input.CurrentKeyboardStates[playerIndex];
            GamePadState gamePadState = input.CurrentGamePadStates[playerIndex];




            //Toggle debug mode
            PlayerIndex player;

            // Debug toggles. RightShoulder switches between the arty and plain rendering presets.
            if (DELETEMEdebugmode)
            {
                if (input.IsNewButtonPress(Buttons.LeftShoulder, ControllingPlayer, out player))
                {
                    DELETEMEdrawTestHud = !DELETEMEdrawTestHud;
                }

                if (input.IsNewButtonPress(Buttons.Y, ControllingPlayer, out player))
                {
                    DELETEMEmovecamera = !DELETEMEmovecamera;
                }

                if (input.IsNewButtonPress(Buttons.RightShoulder, ControllingPlayer, out player))
                {
                    artyFartyDrawOn = !artyFartyDrawOn;

                    if (artyFartyDrawOn)
                    {
                        Settings = ArtySettings;
                    }
                    else
                    {
                        Settings = StandardSettings;
                    }

                }
               
            }


            // Zoom only changes on a fresh button press, so holding the stick click steps it once.
            if (input.IsNewButtonPress(Buttons.RightStick, ControllingPlayer, out player))
            {
                racer1CameraZoom += 0.6f;
                if(racer1CameraZoom > 2.5f)racer1CameraZoom=1;
            }
            
            
            
            
            // True only on the frame state where the pad is found disconnected after having been
            // connected. This opens the pause menu once rather than every frame.
            bool gamePadDisconnected = !gamePadState.IsConnected &&
                                          input.GamePadWasConnected[playerIndex];


            // check for pause key
            if (input.IsPauseGame(ControllingPlayer) || gamePadDisconnected)
            {
                // Adds the pause menu on top. While it has focus, IsActive is false and Update
                // stops the race.
                ScreenManager.AddScreen(new PauseMenuScreen(), ControllingPlayer);
            }
            else
            {
                // Keyboard arrows and the left stick are combined into one vector. Stick Y is
                // subtracted because screen Y grows downward. The racer itself is steered from the
                // gamepad in Update, not from this vector.
                Vector2 movement = Vector2.Zero;

                if (keyboardState.IsKeyDown(Keys.Left))
                    movement.X -= 1;

                if (keyboardState.IsKeyDown(Keys.Right))
                    movement.X += 1;

                if (keyboardState.IsKeyDown(Keys.Up))
                    movement.Y -= 1;

                if (keyboardState.IsKeyDown(Keys.Down))
                    movement.Y += 1;

                Vector2 stickControl = gamePadState.ThumbSticks.Left;

                movement.X += stickControl.X;
                movement.Y -= stickControl.Y;

                // Normalizing only lengths above 1 keeps diagonals from being faster while still
                // allowing partial stick input.
                if (movement.Length() > 1)
                    movement.Normalize();

                DELETEMEracer1Position += movement * 2;
            }
        }


        public override void Draw(GameTime gameTime)
        {
            // Advances by draw call rather than elapsed time, so the waves move at a rate tied to
            // frame rate.
            time += 0.0002f;


            if (time > 1) time -= 1;



            //arty farty

            Vector3 direction = cameraPos - cameraLookAt;
            direction.Normalize();

            aspectRatio = (float)ScreenManager.GraphicsDevice.Viewport.Width / (float)ScreenManager.GraphicsDevice.Viewport.Height;

            // Near plane 1, far plane 10000. Zoom 1.6 narrows the 45° field to about 28°.
            projection = Matrix.CreatePerspectiveFieldOfView(
                            MathHelper.PiOver4/racer1CameraZoom, aspectRatio, 1.0f, farPlaneDist);
            viewMatrix = Matrix.CreateLookAt(cameraPos, cameraLookAt, Vector3.Up);
            // Mirrors the camera and its target across the water plane: y' = 2 × waterHeight - y.
            // With water at -95, a camera at -70 becomes -120.
            Vector3 reflCameraPos = cameraPos;
            reflCameraPos.Y = -cameraPos.Y + (waterHeight * 2);
            Vector3 reflTarget = cameraLookAt;
            reflTarget.Y = -cameraLookAt.Y + (waterHeight * 2);
            Vector3 cameraRight = -direction;
            cameraRight.Y = -direction.Y;
            cameraRight.Normalize();
            reflectionViewMatrix = Matrix.CreateLookAt(reflCameraPos, reflTarget, Vector3.Up);

            // Both maps are rendered before the main pass because they change render targets and
            // clip planes, and DrawWater reads them later in this frame.
            if (waterOn)
            {
                DrawRefractionMap();
                DrawReflectionMap();
            }

            // Clear the render target buffer to black.
            ScreenManager.GraphicsDevice.Clear(ClearOptions.Target, Color.Black, 0, 0);

            // Set renderstate for 3d models drawing. These renderstates could also be set at the BasicEffect
            // level by using effect.DepthBufferEnable = true; etc etc.
            ScreenManager.GraphicsDevice.RenderState.DepthBufferEnable = true;
            // Counter-clockwise culling applies to drawPart models. drawPartArtyFarty sets
            // clockwise culling for its own models.
            ScreenManager.GraphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
            ScreenManager.GraphicsDevice.RenderState.AlphaBlendEnable = false;
            ScreenManager.GraphicsDevice.RenderState.AlphaTestEnable = false;

            // Wrap addressing lets textures tile, such as the water bump map when the shader
            // scrolls it.
            ScreenManager.GraphicsDevice.SamplerStates[0].AddressU = TextureAddressMode.Wrap;
            ScreenManager.GraphicsDevice.SamplerStates[0].AddressV = TextureAddressMode.Wrap;

            spriteBatch = ScreenManager.SpriteBatch;


            // Renders the 3D scene and any post-processing before the HUD, so the sprites below
            // land on the finished image.
            drawArtyFarty();

            // Draw the sprite effects over the top
            spriteBatch.Begin();

            // World X and Z in -1275..1275 map to 0..1 of the map rectangle. For example, X = 0
            // lands at 0.5 × 300 + 30 = 180.
            Vector2 markerPosition = new Vector2();
            markerPosition.X = (((racer1Pos.X + 1275) / (2550)) * mapTangle.Width) + mapTangle.X;
            markerPosition.Y = (((racer1Pos.Z + 1275) / (2550)) * mapTangle.Height) + mapTangle.Y;

            Vector2 finishLinePosition = new Vector2();
            finishLinePosition.X = (((FinishLinePos.X + 1275) / (2550)) * mapTangle.Width) + mapTangle.X;
            finishLinePosition.Y = (((FinishLinePos.Z + 1275) / (2550)) * mapTangle.Height) + mapTangle.Y;
            

            Rectangle markerRectangle = new Rectangle((int)markerPosition.X, (int)markerPosition.Y, 30, 30);
            Rectangle finishLineRectangle = new Rectangle((int)finishLinePosition.X, (int)finishLinePosition.Y, 10, 40);
            
            spriteBatch.Draw(map, mapTangle, Color.White);
            // The marker turns with -racer1Bearing about source pixel (30, 30), so it points the
            // way the racer faces on the map.
            spriteBatch.Draw(marker, markerRectangle, null, Color.Red, -racer1Bearing, new Vector2(30, 30), SpriteEffects.None, 0);
            // The finish-line sprite is rotated π/2 - FinishLineRot to lie across the track in map
            // space.
            spriteBatch.Draw(finishLineTEX, finishLineRectangle, null, Color.White, MathHelper.PiOver2 - FinishLineRot, new Vector2(0, 120), SpriteEffects.None, 0);

            spriteBatch.Draw(chalkBoard, new Rectangle(780, 65, 400, 200), Color.White);

            String lapFirstLine = "Lap#\nLap Time\nLast Lap";
            String lapSecondLine = "Best Time";
            string lapRecordLine = "Lap record";

            // TimeSpan text is hh:mm:ss, plus .fffffff when there are fractions. Appending ".000"
            // and taking 9 characters from index 3 gives mm:ss.fff: "00:01:23.4560000.000" becomes
            // "01:23.456", and "00:01:23.000" becomes "01:23.000".
            string displayLine = ":  " + lap + "\n:  " + (lapTime.ToString() + ".000").Substring(3,9) + "\n:  " + (lastLapTime.ToString() + ".000").Substring(3, 9) ;

            spriteBatch.DrawString(gameFont, lapFirstLine, new Vector2(800, 75), Color.White,
                                            0, Vector2.Zero, 0.75f, SpriteEffects.None, 0);
            spriteBatch.DrawString(gameFont, lapSecondLine, new Vector2(800, 190), Color.White,
                                            0, Vector2.Zero, 0.75f, SpriteEffects.None, 0);

            spriteBatch.DrawString(gameFont, displayLine, new Vector2(1000, 75), Color.White,
                                            0, Vector2.Zero, 0.75f, SpriteEffects.None, 0);

            // Best time is shown only after the first completed lap, the lap that seeds bestTime
            // in Update.
            if (lap > 1)
            {
                string displayLine2 = ":  " + (bestTime.ToString() + ".000").Substring(3, 9);
                spriteBatch.DrawString(gameFont, displayLine2, new Vector2(1000, 190), Color.White,
                                                0, Vector2.Zero, 0.75f, SpriteEffects.None, 0);
            }
            spriteBatch.DrawString(gameFont, lapRecordLine, new Vector2(800, 225), lapRecordColour,
                                            0, Vector2.Zero, 0.6f, SpriteEffects.None, 0);

            // hotLaps supplies the stored record text for this track number.
            spriteBatch.DrawString(gameFont, ScreenManager.hotLaps.getRecord(trackNumber), new Vector2(1000, 225), lapRecordColour,
                                            0, Vector2.Zero, 0.6f, SpriteEffects.None, 0);



            spriteBatch.End();

            // If the game is transitioning on or off, fade it out to black.
            if (TransitionPosition > 0)
                ScreenManager.FadeBackBufferToBlack(255 - TransitionAlpha);
        }

        /// <summary>
        /// Up to two scene passes. With edge detection on, the first pass writes normals and depth
        /// for the edge filter. The second renders the shaded scene to the screen, or to a target
        /// when a post effect is on.
        /// </summary>
        public void drawArtyFarty()
        {
            // This runs once, on the first draw. It replaces the BasicEffects of track, bumpers
            // and scenery with cartoon clones. After that, those three models must only go through
            // drawPartArtyFarty, which sets their technique: lightModel casts every effect to
            // BasicEffect and would throw on them. Terrain, FinishLine and skyDome keep BasicEffect.
            if (changeEffect)
            {

                ChangeEffectUsedByModel(track, cartoonEffect);

                ChangeEffectUsedByModel(bumpers, cartoonEffect);

                ChangeEffectUsedByModel(scenery, cartoonEffect);

                changeEffect = false;
            }

            if (Settings.EnableEdgeDetect)
            {
                // Render the scene, using our special cartoon shading effect.
                ScreenManager.GraphicsDevice.SetRenderTarget(0, normalDepthRenderTarget);

                // Clears the normal/depth target before drawing into it.
                ScreenManager.GraphicsDevice.Clear(Color.Black);

                // The cartoon-effect models draw their NormalDepth technique. FinishLine and
                // terrain keep BasicEffect and draw with ordinary lighting into this target.
                drawPartArtyFarty(track, Vector3.Zero, 0, "NormalDepth");
                drawPartArtyFarty(bumpers, Vector3.Zero, 0, "NormalDepth");
                drawPartArtyFarty(scenery, Vector3.Zero, 0, "NormalDepth");
                drawPart(FinishLine, FinishLinePos, FinishLineRot);
                drawPart(terrain, Vector3.Zero, 0);
                // A negative depth bias pulls the racer slightly toward the camera, so it is not
                // hidden where it touches the road.
                ScreenManager.GraphicsDevice.RenderState.DepthBias = -0.01f;

                Matrix[] skinTransforms = racer1AnimationPlayer.GetSkinTransforms();

                // The racer's world transform is folded into the View parameter: stand the model
                // up by -90° about X, turn it to the bearing, move it to the racer position, then
                // apply the camera look-at.
                Matrix racerWorldView = Matrix.CreateRotationX(MathHelper.Pi / -2) * Matrix.CreateRotationY(racer1Bearing) * Matrix.CreateTranslation(racer1Pos) * Matrix.CreateLookAt(cameraPos, cameraLookAt, Vector3.Up);
                foreach (ModelMesh mesh in racer1.Meshes)
                {
                    foreach (Effect effect in mesh.Effects)
                    {

                        // Bones receives this frame's skin transforms from the animation player
                        // that Update advanced.
                        effect.Parameters["Bones"].SetValue(skinTransforms);
                        effect.Parameters["View"].SetValue(racerWorldView);
                        effect.Parameters["Projection"].SetValue(projection);
                    }
                    mesh.Draw();
                }
                ScreenManager.GraphicsDevice.RenderState.DepthBias = 0;

                // Water is drawn here too, so edge detection sees the water surface.
                if (waterOn) DrawWater(time);
            }

            // If we are not using the normal rendering, we must be using some kind of
            // post-processing effect. This involves drawing the scene into a rendertarget
            // so later we can feed it through the effect.
            if ((Settings.EnableEdgeDetect) || (Settings.EnableSketch))
                ScreenManager.GraphicsDevice.SetRenderTarget(0, sceneRenderTarget);
            else
                ScreenManager.GraphicsDevice.SetRenderTarget(0, null);

            // Clear the current rendertarget.
            ScreenManager.GraphicsDevice.Clear(Color.Black);

            // Pick the appropriate model technique based on how lighting
            // should interact with the toon shader texture.

            string modelTechnique;

            // Toon picks the banded toon shading for the cartoon models; otherwise plain Lambert
            // lighting.
            if (Settings.EnableToonShading)
                modelTechnique = "Toon";
            else
                modelTechnique = "Lambert";

            // Draw the model, using these settings.

            drawPartArtyFarty(track, Vector3.Zero, 0, modelTechnique);
            drawPartArtyFarty(bumpers, Vector3.Zero, 0, modelTechnique);
            drawPartArtyFarty(scenery, Vector3.Zero, 0, modelTechnique);
            // FinishLine and terrain go through drawPart with their BasicEffects. Only track,
            // bumpers and scenery use the cartoon techniques.
            drawPart(FinishLine, FinishLinePos, FinishLineRot);
            drawPart(terrain, Vector3.Zero, 0);
            // Centred on the camera, so the dome stays around the viewer wherever the racer goes.
            drawPart(skyDome, cameraPos, skyDomeRot);
            if (waterOn) DrawWater(time);
            // Same forward bias for the racer as in the normal/depth pass.
            ScreenManager.GraphicsDevice.RenderState.DepthBias = -0.01f;

            if (Settings.EnableEdgeDetect)
            {
                // Use special cartoon shading effect, for edge detection.
                foreach (ModelMesh mesh in racer1.Meshes)
                {
                    // With edge detection on, the racer's effect parameters were already set in
                    // the normal/depth pass this frame, so its meshes are drawn directly.
                    mesh.Draw();
                }
            }

            else
            {
                // Without edge detection, the racer's bones and matrices are set here before
                // drawing.
                Matrix[] skinTransforms = racer1AnimationPlayer.GetSkinTransforms();

                Matrix racerWorldView = Matrix.CreateRotationX(MathHelper.Pi / -2) * Matrix.CreateRotationY(racer1Bearing) * Matrix.CreateTranslation(racer1Pos) * Matrix.CreateLookAt(cameraPos, cameraLookAt, Vector3.Up);
                foreach (ModelMesh mesh in racer1.Meshes)
                {
                    foreach (Effect effect in mesh.Effects)
                    {

                        effect.Parameters["Bones"].SetValue(skinTransforms);
                        effect.Parameters["View"].SetValue(racerWorldView);
                        effect.Parameters["Projection"].SetValue(projection);
                    }
                    mesh.Draw();
                }
            }

            // The bias is reset so later drawing is not shifted.
            ScreenManager.GraphicsDevice.RenderState.DepthBias = 0;
            // If we are using a post-processing effect, resolve the
            // rendering and apply screen-space processing.

            if ((Settings.EnableEdgeDetect) || (Settings.EnableSketch))
            {
                // Resolve the scene rendertarget.
                ScreenManager.GraphicsDevice.SetRenderTarget(0, null);

                ApplyPostprocess();
            }

        }
        /// <summary>
        /// Only called when edge detection or sketching is on. Its technique choice covers those
        /// three cases, and the final else branch is the sketch-only case.
        /// </summary>
        void ApplyPostprocess()
        {
            // Set effect parameters.
            EffectParameterCollection parameters = postprocessEffect.Parameters;

            // Sketch parameters are set only when sketching. The jitter offsets the hatching
            // texture, so the lines shimmer.
            if (Settings.EnableSketch)
            {
                parameters["SketchThreshold"].SetValue(Settings.SketchThreshold);
                parameters["SketchBrightness"].SetValue(Settings.SketchBrightness);
                parameters["SketchJitter"].SetValue(sketchJitter);
                parameters["SketchTexture"].SetValue(sketchTexture);
            }

            string technique;

            // Edge detection needs the screen size to step between neighbouring pixels of the
            // normal/depth image.
            if (Settings.EnableEdgeDetect)
            {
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

            // Techniques are picked by name, so the post-process effect must define all five
            // names.
            postprocessEffect.CurrentTechnique = postprocessEffect.Techniques[technique];

            // Activate the appropriate effect technique.
            spriteBatch.Begin(SpriteBlendMode.None,
                                   SpriteSortMode.Immediate,
                                   SaveStateMode.None);
            // Immediate sort mode draws the sprite at once, while the effect's pass is active, so
            // the effect shades the screen-sized image.
            postprocessEffect.Begin();
            postprocessEffect.CurrentTechnique.Passes[0].Begin();

            // Draw the sprite.
            spriteBatch.Draw(sceneRenderTarget.GetTexture(), Vector2.Zero, Color.White);

            spriteBatch.End();

            postprocessEffect.CurrentTechnique.Passes[0].End();
            postprocessEffect.End();


        }

        /// <summary>
        /// Draws a model whose effects have been swapped for the cartoon clones, choosing the
        /// technique by name for this pass. Its render states stay set for whatever is drawn next.
        /// </summary>
        public void drawPartArtyFarty(Model model, Vector3 modelPos, float modelBearing, string effectTechniqueName)
        {
            RenderState rs = ScreenManager.GraphicsDevice.RenderState;
            rs.AlphaBlendEnable = false;
            rs.AlphaTestEnable = false;
            rs.DepthBufferEnable = true;
            // Clockwise culling for these models, the opposite of the state Draw sets before
            // drawArtyFarty.
            rs.CullMode = CullMode.CullClockwiseFace;

            Matrix[] transforms = new Matrix[model.Bones.Count];
            // Absolute bone transforms put each mesh where it sits in the model's hierarchy before
            // the model's own rotation and position are applied.
            model.CopyAbsoluteBoneTransformsTo(transforms);

            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (Effect effect in mesh.Effects)
                {
                    effect.CurrentTechnique = effect.Techniques[effectTechniqueName];

                    // The mesh's bone transform comes first, then the Y rotation, then the
                    // translation, so the model turns about its own origin before moving.
                    Matrix world = transforms[mesh.ParentBone.Index] * Matrix.CreateRotationY(modelBearing) * Matrix.CreateTranslation(modelPos);

                    effect.Parameters["World"].SetValue(world);
                    effect.Parameters["View"].SetValue(viewMatrix);
                    effect.Parameters["Projection"].SetValue(projection);
                }
                mesh.Draw();
            }
        }
        /// <summary>
        /// Each distinct BasicEffect gets one clone of the replacement effect, carrying over its
        /// texture and texture flag. Mesh parts that shared an effect keep sharing one clone.
        /// </summary>
        static void ChangeEffectUsedByModel(Model model, Effect replacementEffect)
        {
            // Any exception ends the swap for the rest of the model without a report, and parts
            // not yet reached keep their old effect.
            try
            {
                Dictionary<Effect, Effect> effectMapping = new Dictionary<Effect, Effect>();

                foreach (ModelMesh mesh in model.Meshes)
                {
                    foreach (BasicEffect oldEffect in mesh.Effects)
                    {
                        // The dictionary keeps one clone per original effect, even when it appears
                        // in more than one mesh.
                        if (!effectMapping.ContainsKey(oldEffect))
                        {
                            Effect newEffect = replacementEffect.Clone(replacementEffect.GraphicsDevice);
                            newEffect.Parameters["Texture"].SetValue(oldEffect.Texture);
                            newEffect.Parameters["TextureEnabled"].SetValue(oldEffect.TextureEnabled);

                            effectMapping.Add(oldEffect, newEffect);
                        }
                    }
                    // Each part's effect is replaced through the mapping, so the part draws with
                    // its own texture under the cartoon shader.
                    foreach (ModelMeshPart part in mesh.MeshParts)
                    {
                        part.Effect = effectMapping[part.Effect];
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Sets World, View and Projection by parameter name and draws every mesh. It uses the
        /// viewMatrix and projection fields current at call time, which lets DrawReflectionMap swap
        /// in the mirrored view.
        /// </summary>
        public void drawPart(Model model, Vector3 modelPos, float modelBearing)
        {
            Matrix[] transforms = new Matrix[model.Bones.Count];
            model.CopyAbsoluteBoneTransformsTo(transforms);

            foreach (ModelMesh mesh in model.Meshes)
            {
                // Set by name, so a model that shares the blankScenery fallback with a swapped
                // part is drawn with its cartoon clone.
                foreach (Effect effect in mesh.Effects)
                {
                    // World is the mesh's bone transform, then the Y rotation by modelBearing,
                    // then the translation to modelPos.
                    effect.Parameters["World"].SetValue(transforms[mesh.ParentBone.Index] * Matrix.CreateRotationY(modelBearing) * Matrix.CreateTranslation(modelPos));
                    effect.Parameters["View"].SetValue(viewMatrix);
                    effect.Parameters["Projection"].SetValue(projection);
                    
                }
                mesh.Draw();
            }
        }
    }
}
