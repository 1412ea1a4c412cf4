/*
 * Shows a race track with a free-flying camera that one player steers with a gamepad, drawn in a
 * cartoon style over an optional animated water plane. LoadContent uses the track name to choose
 * the finish line and water settings. It then loads the track, ground, building and scenery
 * models, falling back to a blank model where an asset is missing, and creates the render targets
 * that Draw needs. Update turns the stick, shoulder and trigger input into camera bearing, pitch
 * and position, and keeps the camera inside a square box and above the ground. Draw builds the
 * view, projection and mirrored water view first. It then renders the refraction and reflection
 * maps, hands the scene to drawArtyFarty for the normal-depth, scene and post-process passes, and
 * draws the minimap last. The first drawArtyFarty call replaces the effects on the track,
 * buildings and scenery with clones of the cartoon effect, and UnloadContent disposes those
 * clones.
 */
#region Using Statements
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
#endregion

namespace PenyFarthingRacer
{
    /// <summary>
    /// This screen lets the player fly a free camera around a track to view it.
    /// </summary>
    class GameplayTrackViewerScreen : GameScreen
    {
        /// <summary>
        /// When true, HandleInput lets the left and right stick clicks flip the test HUD and
        /// camera-move flags, and lets the X button switch between ArtySettings and
        /// StandardSettings.
        /// </summary>
        bool DELETEMEdebugmode = false;

        /// <summary>
        /// Set by LoadContent from the track name; stays 0 for any name it does not list.
        /// </summary>
        private int trackNumber = 0;
        /// <summary>
        /// Bearing in radians given to drawPart for the sky dome, in both the reflection pass and
        /// the main scene pass.
        /// </summary>
        private float skyDomeRot = 0;

        // lap time stuff
        private Color lapRecordColour = Color.Tomato;
        private TimeSpan lapTime = new TimeSpan();
        private TimeSpan lapRecord = new TimeSpan();
        private TimeSpan bestTime = new TimeSpan();
        private TimeSpan lastLapTime = new TimeSpan();

        // these are for timing countdowns, etc. they are used to add a constant as an offset so lap time isn't really like 1 day or something
        private TimeSpan frameTime = new TimeSpan(166666);
        bool clockTicking = false;
        bool lineCrossed = false;

        private int lap = 0;


        /// <summary>
        /// Screen rectangle of the minimap; Draw scales world X and Z into it to place the
        /// finish-line marker.
        /// </summary>
        private Rectangle mapTangle = new Rectangle(30, 20, 300, 300);
        /// <summary>
        /// World position of the finish line, chosen per track in LoadContent; it is also the
        /// midpoint between the two finish-line posts.
        /// </summary>
        private Vector3 FinishLinePos = new Vector3();
        /// <summary>
        /// Finish-line bearing in radians; it rotates the finish-line model, places the posts and
        /// turns the minimap marker.
        /// </summary>
        private float FinishLineRot = 0;

        // this is for zooming on framerace camera 
        private float racer1CameraZoom = 1;

        // FOR RESETTING
        const int framesToTrack = 20;
        /// <summary>
        /// Length of the two right-stick ring buffers.
        /// </summary>
        const int framesToTrackRIGHT = 20;
        /// <summary>
        /// Length of the frameTrackerHeight buffer.
        /// </summary>
        const int framesToTrackHeight = 10;
        /// <summary>
        /// Next slot to write in stickTrackerLeftX; Update wraps it back to 0 when it reaches
        /// framesToTrack.
        /// </summary>
        int trackerFrame = 0;
        /// <summary>
        /// Next slot to write in the right-stick buffers; it wraps at framesToTrackRIGHT.
        /// </summary>
        int trackerFrameRIGHT = 0;

        /// <summary>
        /// Ring buffers of the most recent stick readings. They start as zeros, so an average that
        /// includes them ramps up over the first 20 frames after input begins.
        /// </summary>
        float[] stickTrackerLeftX = new float[framesToTrack];
        float[] stickTrackerRightX = new float[framesToTrackRIGHT];
        float[] stickTrackerRightY = new float[framesToTrackRIGHT];

        /// <summary>
        /// Recomputed from the ring buffers on every active Update.
        /// </summary>
        float avgStickLeftX = 0;
        float avgStickRightX = 0;
        float avgStickRightY = 0;

        int trackerFrameHeight = 0;
        float[] frameTrackerHeight = new float[framesToTrackHeight];
        float averageHeight = 0;

        /// <summary>
        /// Chooses the turn rate in Update: 2 is the slowest, 1 the middle rate, and any other
        /// value the fastest.
        /// </summary>
        int zoom = 0;

        /// <summary>
        /// Starting point of the free camera; Update moves it and clamps it to the map box and the
        /// ground.
        /// </summary>
        Vector3 cameraPos = new Vector3(-200, -0, 970);
        Vector3 cameraAnchor = new Vector3();
        Vector3 cameraTrailPos = new Vector3();
        Vector3 offset = new Vector3();
        /// <summary>
        /// Point 2 units ahead of cameraPos along the bearing and pitch, rebuilt in each active
        /// Update; Draw aims the view matrix at it.
        /// </summary>
        Vector3 cameraLookAt = new Vector3();
        /// <summary>
        /// Yaw in radians that Update keeps between 0 and 2π. The look X offset is sin(bearing) and
        /// the Z offset is cos(bearing), so 3.14 starts the camera facing roughly down negative Z.
        /// </summary>
        float cameraBearing = 3.14f;
        /// <summary>
        /// Pitch in radians, clamped by Update to between -1 and 1.5; positive values look upward
        /// because the look Y offset is sin(pitch).
        /// </summary>
        float cameraPitch = 0;
        /// <summary>
        /// Minimum height above the ground; Update sets it to 30 each frame before clamping.
        /// </summary>
        float playerHeight = 10f;

        /// <summary>
        /// Y of the water plane. LoadContent may change it per track before SetUpWaterVertices
        /// runs, so the water quad is built at that track's height.
        /// </summary>
        float waterHeight = -95;

        

        /// <summary>
        /// Created in LoadContent if absent; UnloadContent unloads everything loaded through it.
        /// </summary>
        ContentManager content;

        SpriteFont gameFont;
        /// <summary>
        /// Asset-name prefix for the models and minimap, given to the constructor.
        /// </summary>
        string trackName;

        Model track;
        Model terrain;
        Model bumpers;
        Model scenery;

        /// <summary>
        /// Height maps read from the Tag of the track and ground models; LoadContent throws if
        /// either is missing. Update and the finish-line posts use the terrain map.
        /// </summary>
        HeightMapInfo trackHeightMapInfo;
        HeightMapInfo terrainHeightMapInfo;
        HeightMapInfo passabilityHeightMapInfo1; // THIS is for the bumpers and scenery
        HeightMapInfo passabilityHeightMapInfo2; // you can have two layers of passability checking for little disjoint things in the tracks 

        /// <summary>
        /// Drawn around the camera after alphaModel sets its effects' Alpha to 0.5.
        /// </summary>
        Model skyDome;
        Texture2D chalkBoard;
        /// <summary>
        /// Minimap texture drawn into mapTangle; it falls back to the "blank" texture.
        /// </summary>
        Texture2D map;

        Texture2D marker;
        private float aspectRatio;
        /// <summary>
        /// Rebuilt at the start of each Draw; CreatePlane reads it, so it has to be current before
        /// the water passes.
        /// </summary>
        private Matrix projection;
        /// <summary>
        /// Read by drawPart and drawPartArtyFarty; DrawReflectionMap swaps it for the mirrored view
        /// and then restores it.
        /// </summary>
        private Matrix viewMatrix;
        /// <summary>
        /// Minimap marker for the finish line.
        /// </summary>
        Texture2D finishLineTEX;
        Model FinishLine;
        /// <summary>
        /// Ends of the finish line, 50 units either side of FinishLinePos and placed on the ground
        /// height; CheckWhichSidePointIsOn tests points against the line between them.
        /// </summary>
        Vector3 FinishLinePost1;
        Vector3 FinishLinePost2;

        // Water stuff 
        private SpriteBatch spriteBatch;
        /// <summary>
        /// Set per track; it enables the refraction and reflection passes and the DrawWater calls.
        /// </summary>
        bool waterOn = false;
        /// <summary>
        /// Direction the water shader moves the waves.
        /// </summary>
        Vector3 windDirection = new Vector3(-1, 0, -1);
        /// <summary>
        /// Shader that holds the "Water" technique used by DrawWater.
        /// </summary>
        Effect effect4;
        /// <summary>
        /// Holds the view below the water surface; refractionMap is its texture, taken after each
        /// pass.
        /// </summary>
        RenderTarget2D refractionRenderTarget;
        Texture2D refractionMap;
        /// <summary>
        /// Holds the mirrored view above the water; reflectionMap is its texture.
        /// </summary>
        RenderTarget2D reflectionRenderTarget;
        Texture2D reflectionMap;
        /// <summary>
        /// Camera mirrored in the water plane, rebuilt in each Draw and used both to render the
        /// reflection map and inside the water shader.
        /// </summary>
        Matrix reflectionViewMatrix;
        /// <summary>
        /// Six vertices, two triangles, built once by SetUpWaterVertices.
        /// </summary>
        VertexBuffer waterVertexBuffer;
        VertexDeclaration waterVertexDeclaration;
        Texture2D waterBumpMap;

        // Post process stuff
        bool artyFartyDrawOn = true;

        // arty farty stuff
        NonPhotoRealisticSettings ArtySettings = new NonPhotoRealisticSettings("Colored Hatching",
                                                                    false, true, .75f,
                                                                    .75f, true, true, -.001f, .5f, .085f);
        /// <summary>
        /// Every effect off; selected only through the debug X-button toggle.
        /// </summary>
        NonPhotoRealisticSettings StandardSettings = new NonPhotoRealisticSettings("Nothing Special",
                                                                   false, false, 0, 0,
                                                                   false, false, 0, 0, 0);

        /// <summary>
        /// Receives the lit scene when edge detection or sketching is on; ApplyPostprocess then
        /// draws it to the back buffer through the post-process shader.
        /// </summary>
        RenderTarget2D sceneRenderTarget;
        /// <summary>
        /// Receives the normal and depth pass that the edge detection shader reads.
        /// </summary>
        RenderTarget2D normalDepthRenderTarget;

        /// <summary>
        /// Template effect; ChangeEffectUsedByModel clones it once for each distinct BasicEffect it
        /// replaces.
        /// </summary>
        Effect cartoonEffect;
        /// <summary>
        /// True until the first drawArtyFarty call has swapped the model effects.
        /// </summary>
        bool changeEffect = true;
        Effect postprocessEffect;
        Texture2D sketchTexture;

        /// <summary>
        /// Random offset for the sketch texture, redrawn in Update each time timeToNextJitter runs
        /// out.
        /// </summary>
        Vector2 sketchJitter;
        /// <summary>
        /// Countdown to the next jitter. It starts at zero, so the first active Update with a
        /// positive jitter speed picks a jitter at once.
        /// </summary>
        TimeSpan timeToNextJitter;

        Random random = new Random();

        /// <summary>
        /// Active settings read by Update, drawArtyFarty and ApplyPostprocess; it starts as
        /// ArtySettings.
        /// </summary>
        NonPhotoRealisticSettings Settings;

        // THIS IS FOR DEBUGGING STUFF
        Model DELETEMEtestmarker;

        // THIS IS to fix debugging clipping 
        Vector2 DELETEMEracer1Position = new Vector2(100, 100);
        Vector2 DELETEMEenemyPosition = new Vector2(100, 100);

        /// <summary>
        /// When true, Update sets the camera height to the ground plus playerHeight instead of
        /// using the triggers.
        /// </summary>
        bool DELETEMEclip = false;
        bool DELETEMEmovecamera = false;
        float DELETEMEtestfloat = 0;
        bool DELETEMEdrawTestHud = false;

        /// <summary>
        /// Far clip distance of the projection built in Draw.
        /// </summary>
        float farPlaneDist = 10000;
        /// <summary>
        /// Water animation phase that Draw advances by 0.0002 each frame and wraps into the range 0
        /// to 1.
        /// </summary>
        float time = 0.0f;

        /// <summary>
        /// fName has to match one of the names tested in LoadContent to get a finish line and
        /// water. Any other name leaves the finish line at the origin with a bearing of 0 and the
        /// water off.
        /// </summary>
        public GameplayTrackViewerScreen(string fName)
        {
            trackName = fName;

            TransitionOnTime = TimeSpan.FromSeconds(1.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);

            Settings = ArtySettings;
        }

        /// <summary>
        /// Order matters here: the per-track values come first because SetUpWaterVertices bakes
        /// waterHeight into the vertices, and lightModel has to run before drawArtyFarty swaps the
        /// effects.
        /// </summary>
        public override void LoadContent()
        {
            // Keeps an existing content manager if LoadContent runs again.
            if (content == null)
                content = new ContentManager(ScreenManager.Game.Services, "Content");
            // Every known name sets trackNumber, the finish line and the water. For example,
            // "island" puts the water at -120, while "riverRun2" keeps it at -95.
            if (trackName.Equals("stBernardsPark"))
            {
                trackNumber = 1;
                FinishLineRot = MathHelper.ToRadians(270);
                FinishLinePos = new Vector3(-497.5f, -53, -557);
                waterOn = false;
            }
            if (trackName.Equals("happyTown"))
            {
                trackNumber = 6;
                FinishLineRot = MathHelper.ToRadians(180);
                FinishLinePos = new Vector3(-322, -86, 444);
                waterOn = false;
            }
            if (trackName.Equals("riverRun2"))
            {
                trackNumber = 4;
                FinishLineRot = MathHelper.ToRadians(180);
                FinishLinePos = new Vector3(-272, -70, 360);
                waterHeight = -95;
                waterOn = true;
            }
            if (trackName.Equals("hillTop"))
            {
                trackNumber = 2;
                FinishLineRot = (0);
                FinishLinePos = new Vector3(-783, -109, -188);
                waterOn = false;
            }
            if (trackName.Equals("island"))
            {
                trackNumber = 5;
                FinishLineRot = MathHelper.ToRadians(270);
                FinishLinePos = new Vector3(330, -68, 93);
                waterHeight = -120;
                waterOn = true;
            }
            if (trackName.Equals("city"))
            {
                trackNumber = 3;
                FinishLineRot = 0;
                FinishLinePos = new Vector3(-593, -96, -287);
                waterOn = false;
            }
            // A missing track asset falls back to blankScenery, which also has to carry a
            // HeightMapInfo or the check below throws.
            try
            {
                track = content.Load<Model>("terrain\\" + trackName + "Track");
            }
            catch
            {
                track = content.Load<Model>("terrain\\blankScenery");
            }
            // The as-cast gives null when the Tag is not a HeightMapInfo, and that case throws.
            trackHeightMapInfo = track.Tag as HeightMapInfo;
            if (trackHeightMapInfo == null)
            {
                string message = "The terrain model did not have a HeightMapInfo " +
                    "object attached. Are you sure you are using the " +
                    "TerrainProcessor?";

                throw new InvalidOperationException(message);
            }
            lightModel(track);


            // Same fallback and height-map check as the track, for the ground model.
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


            // The buildings and scenery may have no HeightMapInfo in their Tag; these two fields
            // are then null and nothing here throws.
            try
            {
                bumpers = content.Load<Model>("terrain\\" + trackName + "Buildings");
            }
            catch
            {
                bumpers = content.Load<Model>("terrain\\blankScenery");
            }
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

            // Falls back to the "blank" texture when this track has no minimap.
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
           
                // The sky dome gets half opacity on each of its effects.
                skyDome = content.Load<Model>("terrain\\blueSkyDome");
                alphaModel(skyDome, 0.5f);



            gameFont = content.Load<SpriteFont>("gamefont");
            chalkBoard = content.Load<Texture2D>("Maps\\" + "chalkBoard");

            // Worked example for stBernardsPark (bearing 270°, so 3π/2): post 1 uses the angle 2π,
            // where sin is 0 and cos is 1, giving X -497.5 and Z -607; post 2 uses π, giving Z
            // -507. The posts are 100 units apart along Z.
            FinishLine = content.Load<Model>("Scenery\\" + "finishLine");
            lightModel(FinishLine);
            FinishLinePost1.X = FinishLinePos.X - (float)Math.Sin(FinishLineRot + Math.PI / 2) * 50;
            FinishLinePost1.Z = FinishLinePos.Z - (float)Math.Cos(FinishLineRot + Math.PI / 2) * 50;
            FinishLinePost1.Y = terrainHeightMapInfo.GetHeight(FinishLinePost1);

            FinishLinePost2.X = FinishLinePos.X - (float)Math.Sin(FinishLineRot - Math.PI / 2) * 50;
            FinishLinePost2.Z = FinishLinePos.Z - (float)Math.Cos(FinishLineRot - Math.PI / 2) * 50;
            FinishLinePost2.Y = terrainHeightMapInfo.GetHeight(FinishLinePost2);


            // The water shader effect, used with the "Water" technique.
            effect4 = content.Load<Effect>("shaders\\Series4Effects");

            PresentationParameters pp = ScreenManager.GraphicsDevice.PresentationParameters;

            // Both water targets match the back-buffer size, so the shader can sample them at the
            // projected screen positions.
            refractionRenderTarget = new RenderTarget2D(ScreenManager.GraphicsDevice,
                pp.BackBufferWidth, pp.BackBufferHeight, 1,
                ScreenManager.GraphicsDevice.DisplayMode.Format);

            reflectionRenderTarget = new RenderTarget2D(ScreenManager.GraphicsDevice,
               pp.BackBufferWidth, pp.BackBufferHeight, 1,
               ScreenManager.GraphicsDevice.DisplayMode.Format);


            // Runs after the per-track block so that the vertices sit at this track's waterHeight.
            SetUpWaterVertices();
            waterVertexDeclaration = new VertexDeclaration(this.ScreenManager.GraphicsDevice, VertexPositionTexture.VertexElements);

            waterBumpMap = content.Load<Texture2D>("shaders\\waterbump");


            // THIS IS FOR ARTY FARTY
            sceneRenderTarget = new RenderTarget2D(ScreenManager.GraphicsDevice,
                                                   pp.BackBufferWidth, pp.BackBufferHeight, 1,
                                                   pp.BackBufferFormat, pp.MultiSampleType,
                                                   pp.MultiSampleQuality);

            // The scene and normal-depth targets share the back buffer's size, format and
            // multisample settings; ApplyPostprocess passes the scene target's size to the shader
            // as ScreenResolution.
            normalDepthRenderTarget = new RenderTarget2D(ScreenManager.GraphicsDevice,
                                                   pp.BackBufferWidth, pp.BackBufferHeight, 1,
                                                   pp.BackBufferFormat, pp.MultiSampleType,
                                                   pp.MultiSampleQuality);

            // Post-process shader and sketch texture used by ApplyPostprocess; the cartoon effect
            // is cloned onto models in drawArtyFarty.
            postprocessEffect = content.Load<Effect>("shaders\\PostprocessEffect");
            sketchTexture = content.Load<Texture2D>("shaders\\SketchTexture3");
            cartoonEffect = content.Load<Effect>("shaders\\CartoonEffect");

                Settings = ArtySettings;
            
                DELETEMEtestmarker = content.Load<Model>("testMarker");

            // Keeps the time spent loading from being reported as the next frame's elapsed time.
            ScreenManager.Game.ResetElapsedTime();
        }
        // light a model up
        public void lightModel(Model m)
        {
            // EnableDefaultLighting switches on the standard three-light rig of each BasicEffect;
            // this has to happen before any effect swap.
            foreach (ModelMesh mesh in m.Meshes)
            {
                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.EnableDefaultLighting();
                    
                }
            }
        }

        /// <summary>
        /// Alpha scales the opacity of each effect's output, from 0 (fully transparent) to 1
        /// (opaque).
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
        /// The plane starts in world space as (normal, height). The inverse transpose of view times
        /// projection moves its coefficients into clip space, where the device keeps the side with
        /// a non-negative dot product. With normal (0,-1,0), height h and clipSide false, it keeps
        /// y at or below h; clipSide true keeps y at or above h.
        /// </summary>
        Plane CreatePlane(float height, Vector3 planeNormalDirection, Matrix currentViewMatrix, bool clipSide)
        {
            // Normalizing first means that height counts as a distance along a unit normal.
            planeNormalDirection.Normalize();
            Vector4 planeCoeffs = new Vector4(planeNormalDirection, height);
            if (clipSide)
                planeCoeffs *= -1;

            // No world matrix is applied because the clipped geometry is placed in world space.
            Matrix worldViewProjection = currentViewMatrix * projection;
            Matrix inverseWorldViewProjection = Matrix.Invert(worldViewProjection);
            inverseWorldViewProjection = Matrix.Transpose(inverseWorldViewProjection);

            planeCoeffs = Vector4.Transform(planeCoeffs, inverseWorldViewProjection);
            Plane finalPlane = new Plane(planeCoeffs);
            return finalPlane;
        }





        /// <summary>
        /// Renders only the ground below the surface, plus a 1.5-unit margin, into the refraction
        /// target. It uses the current viewMatrix, so Draw must build that matrix first.
        /// </summary>
        void DrawRefractionMap()
        {
            Plane refractionClipPlane = CreatePlane(waterHeight + 1.5f  , new Vector3(0, -1, 0), viewMatrix, false);

            // Clip plane 0 stays on only for this pass.
            ScreenManager.GraphicsDevice.ClipPlanes[0].Plane = refractionClipPlane;
            ScreenManager.GraphicsDevice.ClipPlanes[0].IsEnabled = true;
            ScreenManager.GraphicsDevice.SetRenderTarget(0, refractionRenderTarget);
            ScreenManager.GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer,
                              Color.Black, 1.0f, 0);
            drawPart(terrain, Vector3.Zero, 0);
            // Turned off before the target is unset so that later passes are not clipped.
            ScreenManager.GraphicsDevice.ClipPlanes[0].IsEnabled = false;
            ScreenManager.GraphicsDevice.SetRenderTarget(0, null);

            // The texture is taken after the target has been unset; DrawWater samples it.
            refractionMap = refractionRenderTarget.GetTexture();
        }

        /// <summary>
        /// Renders the ground and sky seen by the mirrored camera, keeping only what lies above the
        /// water minus 0.5, into the reflection target.
        /// </summary>
        void DrawReflectionMap()
        {
            // clipSide true flips the plane, so the side above the water is the one kept.
            Plane reflectionClipPlane = CreatePlane(waterHeight - .5f, new Vector3(0, -1, 0), reflectionViewMatrix, true);
            ScreenManager.GraphicsDevice.ClipPlanes[0].Plane = reflectionClipPlane;
            ScreenManager.GraphicsDevice.ClipPlanes[0].IsEnabled = true;
            ScreenManager.GraphicsDevice.SetRenderTarget(0, reflectionRenderTarget);
            ScreenManager.GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer,
                              Color.Black, 1.0f, 0);
            // drawPart draws with viewMatrix, so it holds the mirrored view for this pass.
            Matrix cameraView = viewMatrix;
            viewMatrix = reflectionViewMatrix;
            drawPart(terrain, Vector3.Zero, 0);
            // The dome is centred on the camera's X and Z at Y 0, so it surrounds the viewer in
            // the mirrored view.
            drawPart(skyDome, new Vector3(cameraPos.X, 0, cameraPos.Z), skyDomeRot);
            viewMatrix = cameraView;
            
            ScreenManager.GraphicsDevice.ClipPlanes[0].IsEnabled = false;
            ScreenManager.GraphicsDevice.SetRenderTarget(0, null);

            reflectionMap = reflectionRenderTarget.GetTexture();
        }


        /// <summary>
        /// Builds two triangles, vertices 0–2 and 3–5, that cover a square 2560 units wide at
        /// waterHeight, with texture coordinates running from 0 to 1 across the square.
        /// </summary>
        void SetUpWaterVertices()
        {
            VertexPositionTexture[] waterVertices = new VertexPositionTexture[6];

            // A half-size of 1280 is slightly beyond the ±1200 box that Update clamps the camera
            // to.
            float x = 1280;
            float z = 1280;

            waterVertices[0] = new VertexPositionTexture(new Vector3(-x, waterHeight, z),
                                                           new Vector2(0, 1));
            waterVertices[2] = new VertexPositionTexture(new Vector3(x, waterHeight, - z),
                                                           new Vector2(1, 0));
            waterVertices[1] = new VertexPositionTexture(new Vector3(-x, waterHeight,- z),
                                                           new Vector2(0, 0));

            waterVertices[3] = new VertexPositionTexture(new Vector3(-x, waterHeight, z),
                                                           new Vector2(0, 1));
            waterVertices[5] = new VertexPositionTexture(new Vector3(x, waterHeight, z),
                                                           new Vector2(1, 1));
            waterVertices[4] = new VertexPositionTexture(new Vector3(x, waterHeight, -z),
                                                           new Vector2(1, 0));

            // The buffer is sized for 6 vertices and written once with SetData.
            waterVertexBuffer = new VertexBuffer(ScreenManager.GraphicsDevice, waterVertices.Length *
                VertexPositionTexture.SizeInBytes, BufferUsage.WriteOnly);

            waterVertexBuffer.SetData<VertexPositionTexture>(waterVertices);        
        }

        /// <summary>
        /// time is the 0–1 phase from Draw that animates the waves.
        /// </summary>
        void DrawWater(float time)
        {
            effect4.CurrentTechnique = effect4.Techniques["Water"];

            // the poolside water shader code: 

            Matrix worldMatrix = Matrix.Identity;
            // The vertices are already in world coordinates, so the world matrix is the identity.
            effect4.Parameters["xWorld"].SetValue(worldMatrix);
            effect4.Parameters["xView"].SetValue(viewMatrix);
            // The reflection view lets the shader project each water pixel into reflectionMap.
            effect4.Parameters["xReflectionView"].SetValue(reflectionViewMatrix);
            effect4.Parameters["xProjection"].SetValue(projection);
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
            effect4.Parameters["xLightDirection"].SetValue(new Vector3(-0.5f, -1f, -0.5f));
            effect4.Parameters["xOvercast"].SetValue(1.1f);


            // Every pass of the technique draws the same quad.
            effect4.Begin();
            foreach (EffectPass pass in effect4.CurrentTechnique.Passes)
            {
                pass.Begin();

                ScreenManager.GraphicsDevice.Vertices[0].SetSource(waterVertexBuffer, 0, VertexPositionTexture.SizeInBytes);
                ScreenManager.GraphicsDevice.VertexDeclaration = waterVertexDeclaration;
                // 6 vertices divided by 3 gives 2 triangles for the triangle list.
                int noVertices = waterVertexBuffer.SizeInBytes / VertexPositionTexture.SizeInBytes;
                ScreenManager.GraphicsDevice.DrawPrimitives(PrimitiveType.TriangleList, 0, noVertices / 3);

                pass.End();
            }
            effect4.End();
            // END OF SHADER CODE FOR POOLSIDE METHOD
        }

        public override void UnloadContent()
        {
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
        /// base.Update runs the screen transitions; the jitter and camera logic run only while the
        /// screen is active.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus,
                                                       bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            if (IsActive)
            {
                // With a jitter speed of 0 or less, sketchJitter keeps its last value.
                if (Settings.SketchJitterSpeed > 0)
                {
                    timeToNextJitter -= gameTime.ElapsedGameTime;

                    if (timeToNextJitter <= TimeSpan.Zero)
                    {
                        // X is picked in [0, 0.2) and Y in [0, 0.5).
                        sketchJitter.X = (float)random.NextDouble() / 5;
                        sketchJitter.Y = (float)random.NextDouble() / 2;
                        // The interval is added rather than reset, so any overshoot carries into
                        // the next countdown.
                        timeToNextJitter += TimeSpan.FromSeconds(Settings.SketchJitterSpeed);
                    }
                }

                // Camera stuff.
                GamePadState gamepad = GamePad.GetState(ControllingPlayer.Value);

                // Stores the newest reading, then moves on to the next slot, wrapping after slot
                // 19.
                stickTrackerLeftX[trackerFrame] = gamepad.ThumbSticks.Left.X;
                trackerFrame++;
                if (!(trackerFrame < framesToTrack))
                    trackerFrame = 0;

                // get the average of the 20 most recent frames on the left stick's x axis
                avgStickLeftX = 0;
                // Example: the stick held fully right, starting from rest, gives an average of
                // 5/20 = 0.25 after 5 frames.
                for (int i = 0; i < framesToTrack; i++)
                {
                    avgStickLeftX += stickTrackerLeftX[i];
                }
                avgStickLeftX /= framesToTrack;

                // The right stick gets the same ring-buffer treatment, on both axes.
                stickTrackerRightX[trackerFrameRIGHT] = gamepad.ThumbSticks.Right.X;
                stickTrackerRightY[trackerFrameRIGHT] = gamepad.ThumbSticks.Right.Y;
                trackerFrameRIGHT++;
                if (!(trackerFrameRIGHT < framesToTrackRIGHT))
                    trackerFrameRIGHT = 0;

                // get the average of the 20 most recent frames on the right stick's x and y axes
                avgStickRightX = 0;
                avgStickRightY = 0;
                for (int i = 0; i < framesToTrackRIGHT; i++)
                {
                    avgStickRightX += stickTrackerRightX[i];
                    avgStickRightY += stickTrackerRightY[i];
                }
                avgStickRightX /= framesToTrackRIGHT;
                avgStickRightY /= framesToTrackRIGHT;

                // Movement per Update, in world units at full stick deflection.
                float moveSpeed = 15;

                float sensitivty = 8f;

                // how high from the ground the player watches from
                playerHeight = 30;

                // Speed and turn rate are halved unless the left shoulder button is held: 7.5 and
                // 4 normally, 15 and 8 while held.
                if (gamepad.Buttons.LeftShoulder != ButtonState.Pressed)
                {
                    moveSpeed *= 0.5f;
                    sensitivty *= 0.5f;
                }


                // Turning reads the current stick values. Example with zoom 0, shoulder not held
                // and the stick fully right: the bearing drops by 4/200 = 0.02 rad per Update.
                if (zoom == 2)
                {
                    cameraBearing -= gamepad.ThumbSticks.Right.X * sensitivty / 2000;
                    cameraPitch -= gamepad.ThumbSticks.Right.Y * sensitivty / 2000;
                }
                else if (zoom == 1)
                {
                    cameraBearing -= gamepad.ThumbSticks.Right.X * sensitivty / 500;
                    cameraPitch -= gamepad.ThumbSticks.Right.Y * sensitivty / 500;
                }
                else
                {
                    cameraBearing -= gamepad.ThumbSticks.Right.X * sensitivty / 200;
                    cameraPitch -= gamepad.ThumbSticks.Right.Y * sensitivty * 0.8f / 200;
                }

                // keep the bearing within 0 to 2 pi
                if (cameraBearing < 0)
                    cameraBearing += MathHelper.TwoPi;
                // One add or subtract is enough, because a single Update changes the bearing by at
                // most 8/200 = 0.04 rad.
                if (cameraBearing > MathHelper.TwoPi)
                    cameraBearing -= MathHelper.TwoPi;

                // 1.5 stays below π/2 (about 1.571), so the look direction never lines up with the
                // Vector3.Up that Draw gives to CreateLookAt.
                if (cameraPitch < -1)
                    cameraPitch = -1;
                if (cameraPitch > 1.5f)
                    cameraPitch = 1.5f;


                // Move the camera
                float delta = gamepad.ThumbSticks.Left.Y * (float)Math.Sin(cameraBearing) * moveSpeed;
                // The left stick's Y moves along the bearing at full speed; its X strafes at half
                // speed, 90° from the bearing.
                cameraPos.X += delta;
                // Example: at bearing π/2 with the stick fully right and the shoulder not held, X
                // gains -sin(π)·… = 0, and Z gains -(1)·cos(π)·7.5/2 = +3.75.
                delta = -gamepad.ThumbSticks.Left.X * (float)Math.Sin(cameraBearing + (Math.PI / 2)) * moveSpeed / 2;
                cameraPos.X += delta;

                delta = gamepad.ThumbSticks.Left.Y * (float)Math.Cos(cameraBearing) * moveSpeed;
                cameraPos.Z += delta;
                delta = -gamepad.ThumbSticks.Left.X * (float)Math.Cos(cameraBearing + (Math.PI / 2)) * moveSpeed / 2;
                cameraPos.Z += delta;

                // check if the camera is hitting the map
                if (DELETEMEclip)
                {

                    // Off the height map, the height is set to 0.
                    if (terrainHeightMapInfo.IsOnHeightmap(cameraPos))
                        cameraPos.Y = terrainHeightMapInfo.GetHeight(cameraPos) + playerHeight;
                    else
                        cameraPos.Y = 0;
                }
                else
                {
                    // The right trigger raises the camera and the left trigger lowers it, by up to
                    // moveSpeed per Update.
                    cameraPos.Y += (gamepad.Triggers.Right - gamepad.Triggers.Left) * moveSpeed;
                }
                // start with x
                float aRealNiceSquareMapYouHave = 300 * 4;
                // X and Z are held within ±1200.
                if (cameraPos.X > aRealNiceSquareMapYouHave)
                    cameraPos.X = aRealNiceSquareMapYouHave;
                if (cameraPos.X < -aRealNiceSquareMapYouHave)
                    cameraPos.X = -aRealNiceSquareMapYouHave;
                // now z
                if (cameraPos.Z > aRealNiceSquareMapYouHave)
                    cameraPos.Z = aRealNiceSquareMapYouHave;
                if (cameraPos.Z < -aRealNiceSquareMapYouHave)
                    cameraPos.Z = -aRealNiceSquareMapYouHave;
                // and finally y
                if (cameraPos.Y < terrainHeightMapInfo.GetHeight(cameraPos) + playerHeight)
                    cameraPos.Y = terrainHeightMapInfo.GetHeight(cameraPos) + playerHeight;
                // Together with the lower clamp, Y stays between ground + 30 and ground + 600,
                // measured at the clamped X and Z. For example, ground at -90 gives a range from
                // -60 to 510.
                if (cameraPos.Y > terrainHeightMapInfo.GetHeight(cameraPos) + (aRealNiceSquareMapYouHave / 2))
                    cameraPos.Y = terrainHeightMapInfo.GetHeight(cameraPos) + (aRealNiceSquareMapYouHave / 2);


                // The look-at point lies on a sphere of radius 2; cos(pitch) shortens the
                // horizontal part. Example: bearing π and pitch 0 look at (x, y, z - 2).
                cameraLookAt.X = cameraPos.X + (float)Math.Sin(cameraBearing) * (float)Math.Cos(cameraPitch) * 2;
                cameraLookAt.Z = cameraPos.Z + (float)Math.Cos(cameraBearing) * (float)Math.Cos(cameraPitch) * 2;
                cameraLookAt.Y = cameraPos.Y + (float)Math.Sin(cameraPitch) * 2;

            }
        }

        /// <summary>
        /// The sign of the 2D cross product of post1→post2 and post1→testPoint in the X/Z plane; Y
        /// is ignored. With the stBernardsPark posts the direction is (0, 100), so area = -100·(X +
        /// 497.5), and the method returns true exactly when X &lt; -497.5.
        /// </summary>
        public bool CheckWhichSidePointIsOn(Vector3 testPoint)
        {

            var area = (FinishLinePost2.X - FinishLinePost1.X) * (testPoint.Z - FinishLinePost1.Z) - (FinishLinePost2.Z - FinishLinePost1.Z) * (testPoint.X - FinishLinePost1.X);

            if (area > 0)
                return true; // the test point is to the "left" of the line
            else
                return false; // the test point touches or is to the "right" of the line


        }

        public override void HandleInput(InputState input)
        {
            // Input states are indexed by the controlling player, which must be set for this
            // screen.
            if (input == null)
                throw new ArgumentNullException("input");

            // Look up inputs for the active player profile.
            int playerIndex = (int)ControllingPlayer.Value;

            // The keyboard and gamepad states belong to the controlling player only.
            KeyboardState keyboardState = input.CurrentKeyboardStates[playerIndex];
            GamePadState gamePadState = input.CurrentGamePadStates[playerIndex];


            // debug toggles
            PlayerIndex player;
            // IsNewButtonPress is true only on the frame a button goes down, so each toggle flips
            // once per press.
            if (DELETEMEdebugmode)
            {
                if (input.IsNewButtonPress(Buttons.LeftStick, ControllingPlayer, out player))
                {
                    DELETEMEdrawTestHud = !DELETEMEdrawTestHud;
                }
                if (input.IsNewButtonPress(Buttons.RightStick, ControllingPlayer, out player))
                {
                    DELETEMEmovecamera = !DELETEMEmovecamera;
                }
                if (input.IsNewButtonPress(Buttons.X, ControllingPlayer, out player))
                {
                    // Switches the settings that drawArtyFarty and ApplyPostprocess read on the
                    // next frame.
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



            // The game pauses either if the user presses the pause button, or if
            // they unplug the active gamepad. This requires us to keep track of
            // whether a gamepad was ever plugged in, because we don't want to pause
            // on PC if they are playing with a keyboard and have no gamepad at all!
            bool gamePadDisconnected = !gamePadState.IsConnected &&
                                       input.GamePadWasConnected[playerIndex];

            // Pausing pushes a PauseMenuScreen on top; no movement is applied that frame.
            if (input.IsPauseGame(ControllingPlayer) || gamePadDisconnected)
            {
                ScreenManager.AddScreen(new PauseMenuScreen(), ControllingPlayer);
            }
            else
            {

                // Otherwise move the player position.
                Vector2 movement = Vector2.Zero;

                // The arrow keys and the left stick are combined in screen-style axes, with up as
                // negative Y, so the stick's Y is subtracted.
                if (keyboardState.IsKeyDown(Keys.Left))
                    movement.X--;

                if (keyboardState.IsKeyDown(Keys.Right))
                    movement.X++;

                if (keyboardState.IsKeyDown(Keys.Up))
                    movement.Y--;

                if (keyboardState.IsKeyDown(Keys.Down))
                    movement.Y++;

                Vector2 thumbstick = gamePadState.ThumbSticks.Left;

                movement.X += thumbstick.X;
                movement.Y -= thumbstick.Y;

                // Caps the length at 1, so Right plus Up, (1, -1), becomes about (0.707, -0.707)
                // rather than 1.414 long.
                if (movement.Length() > 1)
                    movement.Normalize();

                // Moves up to 2 units per call.
                DELETEMEracer1Position += movement * 2;


            }
        }

        /// <summary>
        /// Builds the projection, view and mirrored view before the water passes, because
        /// CreatePlane and both map passes read them. The refraction and reflection maps are
        /// rendered before the main scene, which samples them.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // stuff for water stuff
            time += .0002f;
            // Wraps the phase back into 0 to 1.
            if (time > 1)
                time--;

            Vector3 reflCamPos = cameraPos;
            Vector3 viewDir = cameraPos - cameraLookAt;
            viewDir.Normalize();

            // Recomputed each frame from the current viewport.
            aspectRatio = (float)ScreenManager.GraphicsDevice.Viewport.Width / (float)ScreenManager.GraphicsDevice.Viewport.Height;
            // racer1CameraZoom divides the field of view; at 1 it is π/4 (45°), with a near plane
            // of 1.
            projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4 / racer1CameraZoom, aspectRatio, 1, farPlaneDist);

            viewMatrix = Matrix.CreateLookAt(cameraPos, cameraLookAt, Vector3.Up);

            // camera stuff for water shader
            reflCamPos.Y = -cameraPos.Y + waterHeight * 2;
            // Mirrors through the plane y = waterHeight: y' = 2h - y. For example, h = -95 and a
            // camera Y of -50 give -140.
            Vector3 reflTargetPos = cameraLookAt;
            reflTargetPos.Y = -cameraLookAt.Y + waterHeight * 2;
            Vector3 reflViewDir = -viewDir;
            reflViewDir.Y = -viewDir.Y;
            reflViewDir.Normalize();

            reflectionViewMatrix = Matrix.CreateLookAt(reflCamPos, reflTargetPos, Vector3.Up);

            // Both water maps have to exist before DrawWater runs inside drawArtyFarty.
            if (this.waterOn)
            {
                DrawRefractionMap();
                DrawReflectionMap();
            }

            // Only the colour target is cleared; the depth and stencil values passed are ignored
            // for this option.
            ScreenManager.GraphicsDevice.Clear(ClearOptions.Target, Color.Black, 0, 0);
            // SpriteBatch drawing changes these render states, so they are set back before the 3D
            // passes.
            ScreenManager.GraphicsDevice.RenderState.DepthBufferEnable = true;
            ScreenManager.GraphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
            ScreenManager.GraphicsDevice.RenderState.AlphaBlendEnable = false;
            ScreenManager.GraphicsDevice.RenderState.AlphaTestEnable = false;

            // Wrap addressing lets texture coordinates beyond 0–1 repeat.
            ScreenManager.GraphicsDevice.SamplerStates[0].AddressU = TextureAddressMode.Wrap;
            ScreenManager.GraphicsDevice.SamplerStates[0].AddressV = TextureAddressMode.Wrap;


            // The ScreenManager's shared sprite batch, also used by ApplyPostprocess.
            spriteBatch = ScreenManager.SpriteBatch;

            // draw arty farty: makes the game have an outlined effect that looks really cartoon-y

            
                drawArtyFarty();
            

            
            spriteBatch.Begin();
            Vector2 finishLinePosition = new Vector2();
            // Maps world X and Z from the range -1275..1275 onto the minimap. For stBernardsPark,
            // X -497.5 gives 777.5/2550·300 + 30 ≈ 121, and Z -557 gives 718/2550·300 + 20 ≈ 104.
            finishLinePosition.X = ((FinishLinePos.X + 1275) / 2550) * mapTangle.Width + mapTangle.X;
            finishLinePosition.Y = ((FinishLinePos.Z + 1275) / 2550) * mapTangle.Height + mapTangle.Y;
            // The marker is 10 by 40 pixels.
            Rectangle finishLineRectangle = new Rectangle((int)finishLinePosition.X, (int)finishLinePosition.Y, 10, 40);
            spriteBatch.Draw(map, mapTangle, Color.White);

            // The marker turns by π/2 minus the finish-line bearing, about an origin of (0, 120)
            // in texture pixels.
            spriteBatch.Draw(finishLineTEX, finishLineRectangle, null, Color.White, MathHelper.PiOver2 - FinishLineRot,
                                    new Vector2(0, 120), SpriteEffects.None, 0);

            spriteBatch.End();

            // Fades the screen while the transition is still running.
            if (TransitionPosition > 0)
                ScreenManager.FadeBackBufferToBlack(255 - TransitionAlpha);
        }

        /// <summary>
        /// The passes run in this order: a normal-depth pass when edge detection is on, then the
        /// scene pass, then the post-process that copies the scene to the screen.
        /// </summary>
        public void drawArtyFarty()
        {
            // The swap runs only once. Afterwards these three models carry the cartoon effect and
            // cannot go through lightModel or alphaModel, which cast to BasicEffect.
            if (changeEffect)
            {
                ChangeEffectUsedByModel(track, cartoonEffect);
                ChangeEffectUsedByModel(bumpers, cartoonEffect);
                ChangeEffectUsedByModel(scenery, cartoonEffect);
        
                changeEffect = false;
            }
            // Track, buildings and scenery use the "NormalDepth" technique on their cloned
            // effects; the finish line and ground draw with their own effects.
            if (Settings.EnableEdgeDetect)
            {
                ScreenManager.GraphicsDevice.SetRenderTarget(0, normalDepthRenderTarget);
                ScreenManager.GraphicsDevice.Clear(Color.Black);

                drawPartArtyFarty(track, Vector3.Zero, 0, "NormalDepth");
                drawPartArtyFarty(bumpers, Vector3.Zero, 0, "NormalDepth");
                drawPartArtyFarty(scenery, Vector3.Zero, 0, "NormalDepth");
                drawPart(FinishLine, FinishLinePos, FinishLineRot);
                drawPart(terrain, Vector3.Zero, 0);


                if (waterOn)
                    DrawWater(time);
            }

            // The scene goes to an off-screen target only when a post-process will read it;
            // otherwise it is drawn straight to the back buffer.
            if (Settings.EnableEdgeDetect || Settings.EnableSketch)
                ScreenManager.GraphicsDevice.SetRenderTarget(0, sceneRenderTarget);
            else
                ScreenManager.GraphicsDevice.SetRenderTarget(0, null);

            ScreenManager.GraphicsDevice.Clear(Color.Black);

            // Work out which scene rendering technique to use: toon shading
            // or regular Lambert shading.
            string technique;

            // Technique names belong to the cloned cartoon effect.
            if (Settings.EnableToonShading)
                technique = "Toon";
            else
                technique = "Lambert";


            drawPartArtyFarty(track, Vector3.Zero, 0, technique);
            drawPartArtyFarty(bumpers, Vector3.Zero, 0, technique);
            drawPartArtyFarty(scenery, Vector3.Zero, 0, technique);
            drawPart(FinishLine, FinishLinePos, FinishLineRot);
            drawPart(terrain, Vector3.Zero, 0);
            // In the main pass the dome sits at the full camera position, including Y.
            drawPart(skyDome, cameraPos, skyDomeRot);

            
            if (waterOn)
                DrawWater(time);

            // Unsets the scene target so that ApplyPostprocess can both read it and draw to the
            // back buffer.
            if (Settings.EnableEdgeDetect || Settings.EnableSketch)
            {
                ScreenManager.GraphicsDevice.SetRenderTarget(0, null);

                ApplyPostprocess();
            }
        }

        /// <summary>
        /// Chooses a technique from Settings, binds its inputs and draws the scene texture
        /// full-screen through pass 0.
        /// </summary>
        private void ApplyPostprocess()
        {
            // Look up the effect parameter bindings.
            EffectParameterCollection parameters = postprocessEffect.Parameters;

            // Sketch inputs are bound only when sketching is on.
            if (Settings.EnableSketch)
            {
                parameters["SketchThreshold"].SetValue(Settings.SketchThreshold);
                parameters["SketchBrightness"].SetValue(Settings.SketchBrightness);
                parameters["SketchJitter"].SetValue(sketchJitter);
                parameters["SketchTexture"].SetValue(sketchTexture);
            }

            // Pick the appropriate postprocess technique. Four different
            // techniques exist depending on whether edge detection is enabled
            // (to find outlines) and sketching (to look like a hand drawn
            // sketch or black and white newspaper cartoon).
            string technique;

            // Example: edge detection on and sketching off selects "EdgeDetect"; with both on and
            // colour sketching on, it selects "EdgeDetectColorSketch".
            if (Settings.EnableEdgeDetect)
            {
                // Setup values for the edge detection shader.
                Vector2 resolution = new Vector2(sceneRenderTarget.Width,
                                                 sceneRenderTarget.Height);

                // The normal-depth target was unset when the scene target replaced it, so its
                // texture is available here.
                Texture2D normalDepthTexture = normalDepthRenderTarget.GetTexture();

                parameters["EdgeWidth"].SetValue(Settings.EdgeWidth);
                parameters["EdgeIntensity"].SetValue(Settings.EdgeIntensity);
                parameters["ScreenResolution"].SetValue(resolution);
                parameters["NormalDepthTexture"].SetValue(normalDepthTexture);

                // Choose the appropriate edge detection technique.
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
                // This branch is reached only with sketching on, because drawArtyFarty calls this
                // method only when edge detection or sketching is enabled.
                if (Settings.SketchInColor)
                    technique = "ColorSketch";
                else
                    technique = "MonoSketch";
            }

            // Apply the postprocess effect.

            postprocessEffect.CurrentTechnique = postprocessEffect.Techniques[technique];

            // SpriteBlendMode.None copies the scene with no blending. In immediate mode the sprite
            // batch sets its own shaders at Begin, so the pass begun after it is the one used; it
            // must end after spriteBatch.End.
            spriteBatch.Begin(SpriteBlendMode.None,
                          SpriteSortMode.Immediate,
                          SaveStateMode.None);

            postprocessEffect.Begin();

            // Only pass 0 of the chosen technique is used.
            postprocessEffect.CurrentTechnique.Passes[0].Begin();

            // Even though the final result is generated by a pixel shader, we
            // still use the sprite batch to draw it. This is the easiest way
            // to make sure the image fills the entire screen, stays aligned
            // with the original texture coordinates, etc.
            spriteBatch.Draw(sceneRenderTarget.GetTexture(), Vector2.Zero, Color.White);

            spriteBatch.End();

            postprocessEffect.CurrentTechnique.Passes[0].End();

            postprocessEffect.End();
        }

        /// <summary>
        /// Expects effects that have the named technique and World, View and Projection parameters,
        /// which holds only after ChangeEffectUsedByModel has swapped them in. It also resets the
        /// blend and depth states on each call.
        /// </summary>
        public void drawPartArtyFarty(Model model, Vector3 modelPos, float modelBearing, string effectTechniqueName)
        {
            RenderState renderState = ScreenManager.GraphicsDevice.RenderState;
            renderState.AlphaBlendEnable = false;
            renderState.AlphaTestEnable = false;
            renderState.DepthBufferEnable = true;
            // Absolute bone transforms place each mesh in model space; the model's bearing and
            // position are applied after them.
            Matrix[] transforms = new Matrix[model.Bones.Count];
            model.CopyAbsoluteBoneTransformsTo(transforms);


            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (Effect effect in mesh.Effects)
                {
                    // Clones shared between meshes get the same technique and matrices again for
                    // each mesh before it draws.
                    effect.CurrentTechnique = effect.Techniques[effectTechniqueName];
                    Matrix world = transforms[mesh.ParentBone.Index] * Matrix.CreateRotationY(modelBearing) * Matrix.CreateTranslation(modelPos);
                    effect.Parameters["World"].SetValue(world);
                    effect.Parameters["View"].SetValue(viewMatrix);
                    effect.Parameters["Projection"].SetValue(projection);
                 
                }

                mesh.Draw();
            }
        }
        
        /// <summary>
        /// Gives each distinct BasicEffect in the model one clone of the replacement effect,
        /// copying its texture and texture flag, then points every mesh part at its clone. Any
        /// exception, such as an effect that is not a BasicEffect, ends the swap silently and
        /// leaves the model unchanged from that point onward.
        /// </summary>
        private static void ChangeEffectUsedByModel(Model model, Effect replacementEffect)
        {
            try
            {
                Dictionary<Effect, Effect> effectMapping = new Dictionary<Effect, Effect>();

                foreach (ModelMesh mesh in model.Meshes)
                {
                    foreach (BasicEffect oldEffect in mesh.Effects)
                    {
                        // Meshes that share one BasicEffect also share one clone.
                        if (!effectMapping.ContainsKey(oldEffect))
                        {
                            Effect newEffect = replacementEffect.Clone(replacementEffect.GraphicsDevice);

                            newEffect.Parameters["Texture"].SetValue(oldEffect.Texture);
                            newEffect.Parameters["TextureEnabled"].SetValue(oldEffect.TextureEnabled);

                            effectMapping.Add(oldEffect, newEffect);
                        }
                    }

                    foreach (ModelMeshPart meshPart in mesh.MeshParts)
                    {
                        // The part's current effect is the old BasicEffect, which keys the
                        // mapping.
                        meshPart.Effect = effectMapping[meshPart.Effect];
                    }
                }
            }
            catch
            { }
        }

        // so this is not arty farty (above) so it just normal drawing stuff 
        public void drawPart(Model model, Vector3 modelPos, float modelBearing)
        {
            // Works with both BasicEffect and the cloned cartoon effects, because it sets only the
            // World, View and Projection parameters and leaves the technique as it is.
            Matrix[] transforms = new Matrix[model.Bones.Count];
            model.CopyAbsoluteBoneTransformsTo(transforms);


            foreach (ModelMesh mesh in model.Meshes)
            {
                // Set by name, so terrain still draws when it shares the blankScenery fallback
                // with the swapped parts.
                foreach (Effect effect in mesh.Effects)
                {
                    // World is bone transform, then rotation about Y by the bearing, then
                    // translation to the position.
                    effect.Parameters["World"].SetValue(transforms[mesh.ParentBone.Index] * Matrix.CreateRotationY(modelBearing) * Matrix.CreateTranslation(modelPos));
                    effect.Parameters["View"].SetValue(viewMatrix);
                    effect.Parameters["Projection"].SetValue(projection);
                }

                mesh.Draw();
            }
        }
    }
}
