/*
 * Runs a two-player split-screen race. LoadContent picks the track's models, heightmaps, finish
 * line and water from the track name and places both racers behind the line. Update runs a
 * countdown; then, for each racer, it smooths gamepad input, steers, moves with heightmap
 * collision tests, counts laps at the finish line and aims the chase and overhead cameras. Draw
 * turns those camera positions into matrices, renders water maps from camera 0, draws four panes
 * through the cartoon effect and a post-process, and overlays minimaps and lap text. The four-slot
 * camera arrays are written by Update and read by Draw. The race phase in state drives both the
 * countdown and the return to the menus.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using System.Xml.Serialization;
using SkinnedModel;


namespace PenyFarthingRacer
{
	/// <summary>
	/// Per-player arrays are indexed by racer, 0 or 1. The camera, view and projection arrays have
	/// four slots, one per split-screen pane: 0 is racer 0's chase camera, 1 an overhead view of
	/// racer 1, 2 an overhead view of racer 0, and 3 racer 1's chase camera.
	/// </summary>
	class TwoPlayerGameplayScreen : GameScreen
	{
		private ContentManager content;
		SpriteFont gameFont;
		
		const int numPlayers = 2;
		
		/// <summary>
		/// Race phase. Phases 0 to 3 count down in 60-update steps, 4 is racing, and 5 starts the
		/// 360-update wait before the menus load. Racing input keeps running in phase 5, because
		/// Update only skips it below 4.
		/// </summary>
		int state = 0;
		int stateCounter = 0;

		/// <summary>
		/// lapTime grows while clockTicking is set. On each counted lap it is copied to lastLapTime
		/// and reset to zero; a backward crossing of the line also zeroes it.
		/// </summary>
		TimeSpan[] lapTime = new TimeSpan[numPlayers];
		TimeSpan[] bestTime = new TimeSpan[numPlayers];
		TimeSpan[] lastLapTime = new TimeSpan[numPlayers];

		/// <summary>
		/// Lap time gains this fixed step on each racing Update, so it counts updates rather than
		/// measured time.
		/// </summary>
		TimeSpan frameTime = new TimeSpan(166666); //this is the elapsed gametime - 1/60th of a second roughly. Used for lapTimer increment.

		bool[] clockTicking = new bool[numPlayers];
		bool[] lineCrossed = new bool[numPlayers];
		/// <summary>
		/// Stays 0 until the first forward crossing, then runs from 1 up to
		/// ScreenManager.multiplayerNumberOfLaps, where it is held once the racer finishes.
		/// </summary>
		int[] lap = new int[numPlayers];

		/// <summary>
		/// Tint for each racer's lap text, map marker and countdown, chosen from its PlayerIndex in
		/// the constructor.
		/// </summary>
		Color[] playerColours = new Color[numPlayers];

		string trackName;
		int trackNumber = 0;
		Model track;
		Model terrain;
		Model bumpers;
		Model scenery;
		/// <summary>
		/// Ground heights sampled by world X and Z. A spot is passable when the terrain or the
		/// track surface there is higher than both passability maps, which come from the Buildings
		/// and Scenery models, and, on tracks with water, higher than waterHeight.
		/// </summary>
		HeightMapInfo trackHeightMapInfo;
		HeightMapInfo terrainHeightMapInfo;
		HeightMapInfo passabilityHeightMapInfo1;
		HeightMapInfo passabilityHeightMapInfo2;

		Model skyDome;
		float skyDomeRot = 0;

        Texture2D chalkBoard;

        Texture2D map;
        /// <summary>
        /// Minimap destinations in back-buffer pixels. Draw scales world X and Z from -1275 to 1275
        /// onto each 300-pixel square.
        /// </summary>
        Rectangle mapTangle = new Rectangle(180,380,300,300);
        Rectangle mapTangle2 = new Rectangle(800, 50, 300, 300);
        Texture2D marker;
        Texture2D finishLineTEX;

        SpriteFont bigFont;

		Model FinishLine;
		/// <summary>
		/// Finish line centre and heading. The two posts sit 50 units either side of the centre, at
		/// right angles to FinishLineRot, and form the segment the lap test checks sides against.
		/// </summary>
		Vector3 FinishLinePos = new Vector3();
		float FinishLineRot = 0;
		Vector3 FinishLinePost1;
		Vector3 FinishLinePost2;

		SoundEffect peddle;

		/// <summary>
		/// Controller for each racer, in racer order. Input, colours and pause requests all go
		/// through this mapping.
		/// </summary>
		PlayerIndex[] PIs = new PlayerIndex[numPlayers];

		string[] racerModelName = new string[numPlayers];
		Model[] racer = new Model[numPlayers];
		AnimationPlayer[] racerAnimationPlayer = new AnimationPlayer[numPlayers];
		SkinningData[] racerSkinningData = new SkinningData[numPlayers];
		Matrix[][] racerBoneTransforms = new Matrix[numPlayers][];

		Vector3[] racerPos = new Vector3[numPlayers];
		float[] racerBearing = new float[numPlayers];
		float[] racerSpeed = new float[numPlayers];
		float[] racerAcceleration = new float[numPlayers];
		/// <summary>
		/// Update clamps forward speed to 20 and reverse to -3. Off-road, any speed above 8 is
		/// braked at -2 per update until it drops below.
		/// </summary>
		float maxSpeed = 20;
        int offRoadMaxSpeed = 8;
		bool[] racerOffRoad = new bool[numPlayers];
		bool[] racerAirbourn = new bool[numPlayers];

		/// <summary>
		/// Field-of-view divisor for each racer's chase camera. Y steps it 1, 1.6, 2.2 and back to
		/// 1, giving views of 45, about 28 and about 20 degrees.
		/// </summary>
		float[] racerCameraZoom = new float[]{1,1};

        /// <summary>
        /// Counts consecutive updates in which neither axis the movement code tried first was
        /// passable. Above 10, the forced escape move runs.
        /// </summary>
        int[] racerStuckCounter = new int[numPlayers];


		/// <summary>
		/// Ring of each racer's last ten positions. momentumTrackIndex is the next slot to write,
		/// so it also holds the oldest entry and the slot before it holds the newest. Airborne
		/// drift and the finish-line side test both read the ring that way.
		/// </summary>
		Vector3[,] racerMomentumTracker = new Vector3[numPlayers, momentumFramesToTrack];
		int[] momentumTrackIndex = new int[numPlayers];
		const int momentumFramesToTrack = 10;

        /// <summary>
        /// Finishing place per racer, 0 while still racing. nextFinisher is the place the next
        /// finisher receives, starting at 1.
        /// </summary>
        int[] finished = new int[numPlayers];
        int nextFinisher = 1;

		/// <summary>
		/// A single pedal-sound timer fed by both racers' speeds in turn. The sound plays when it
		/// passes peddleMax.
		/// </summary>
		int peddleTimer = 0;
		int peddleMax = 40;

		/// <summary>
		/// Ring buffers of the last 20 stick readings per racer. Their averages smooth steering and
		/// the camera orbit, so a sudden stick movement ramps in over 20 updates.
		/// </summary>
		int[] trackerFrame = new int[numPlayers];
		int[] trackerFrameRIGHT = new int[numPlayers];
		float[,] stickTrackerLeftX = new float[numPlayers, framesToTrack];
		float[,] stickTrackerRightX = new float[numPlayers, framesToTrackRIGHT];
		float[,] stickTrackerRightY = new float[numPlayers, framesToTrackRIGHT];

		float[] avgStickLeftX = new float[numPlayers];
		float[] avgStickRightX = new float[numPlayers];
		float[] avgStickRightY = new float[numPlayers];

		const int framesToTrack = 20;
		const int framesToTrackRIGHT = 20;

		/// <summary>
		/// Ring of the last ten chase-camera heights relative to the racer, averaged to smooth the
		/// camera's vertical motion.
		/// </summary>
		int[] trackerFrameHeight = new int[numPlayers];
		float[,] frameTrackerHeight = new float[numPlayers, framesToTrackHeight];
		float[] averageHeight = new float[numPlayers];

		const int framesToTrackHeight = 10;

		/// <summary>
		/// Four slots, indexed by pane rather than by racer.
		/// </summary>
		int[] zoom = new int[4];
		Vector3[] cameraPos = new Vector3[4];
		Vector3[] cameraAnchor = new Vector3[4];
		Vector3[] cameraTrailPos = new Vector3[4];
		Vector3[] offset = new Vector3[4];
		Vector3[] cameraLookAt = new Vector3[4];
		float[] cameraBearing = new float[4];
		float[] cameraPitch = new float[4];
		/// <summary>
		/// Also sets the floor on chase-camera height: the camera never sits less than half of this
		/// above its racer.
		/// </summary>
		float playerHeight = 10; //used for offsetting camera lookAt

		float farPlaneDist = 10000;
		
		Matrix[] projection = new Matrix[4];
		Matrix[] viewMatrix = new Matrix[4];

        float aspectRatio;

		/// <summary>
		/// Full back-buffer viewport and the four quarter panes, captured at load time, in the
		/// order top-left, top-right, bottom-left, bottom-right.
		/// </summary>
		Viewport fullViewport;
		Viewport[] splitViewport = new Viewport[4];

		SpriteBatch spriteBatch;

		// Water stuff
		bool waterOn;
		/// <summary>
		/// Water plane height. LoadContent sets it per track before the water vertices are built.
		/// It also places the reflection camera and both clip planes.
		/// </summary>
		float waterHeight = -95;
		Effect effect4;

		// Refraction
		RenderTarget2D refractionRenderTarget;
		Texture2D refractionMap;

		// Reflection
		RenderTarget2D reflectionRenderTarget;
		Texture2D reflectionMap;
		Matrix reflectionViewMatrix;

		// Water surfaces
		VertexBuffer waterVertexBuffer;
		VertexDeclaration waterVertexDeclaration;

		Texture2D waterBumpMap;

		// Wind
		Vector3 windDirection = new Vector3(-1, 0, -1);

		/// <summary>
		/// Wave phase for the water shader. It advances 0.0002 per Draw and wraps at 1, so one
		/// cycle lasts 5000 frames.
		/// </summary>
		float time = 0.0f;


        //Non photorealistic rendering stuff

        RenderTarget2D sceneRenderTarget;
        RenderTarget2D normalDepthRenderTarget;
        Effect cartoonEffect;
        Effect postprocessEffect;
        Texture2D sketchTexture;

        /// <summary>
        /// Offset fed to the sketch post-process. Update re-rolls it every SketchJitterSpeed
        /// seconds while the screen is active.
        /// </summary>
        Vector2 sketchJitter;
        TimeSpan timeToNextJitter;

        bool artyFartyDrawOn = true;

        /// <summary>
        /// Settings decides which passes drawArtyFarty and ApplyPostprocess run. The constructor
        /// and LoadContent both select ArtySettings.
        /// </summary>
        NonPhotoRealisticSettings ArtySettings = new NonPhotoRealisticSettings("Colored Hatching", false, true, 0.75f, 0.75f, true, true, -0.001f, 0.5f, 0.085f);
        NonPhotoRealisticSettings StandardSettings = new NonPhotoRealisticSettings("Nothing Special", false, false, 0f, 0f,
			false, false, 0f, 0f, 0f);

        NonPhotoRealisticSettings Settings;

        /// <summary>
        /// One-shot flag: the first drawArtyFarty call swaps the cartoon effect onto track, bumpers
        /// and scenery, then clears this flag.
        /// </summary>
        bool changeEffect = true;

		Random random = new Random();

        //a bit of testing
        Vector2 DELETEMEracer1Position = new Vector2(100, 100);
        Vector2 DELETEMEenemyPosition = new Vector2(100, 100);

        bool DELETEMEclip = false;

        Model DELETEMEtestmarker;

        bool DELETEMEmovecamera = false;

        float DELETEMEtestfloat = 0;

        bool DELETEMEdrawTestHud = false;

		/// <summary>
		/// Keeps the caller's player-index and character-name arrays themselves, not copies. If the
		/// index array is null or shorter than numPlayers, the empty catch swallows the failure and
		/// the remaining colours keep their default value.
		/// </summary>
		public TwoPlayerGameplayScreen(string TName, PlayerIndex[] playerIndexes, string[] charFNames)
		{
			PIs = playerIndexes;
			racerModelName = charFNames;

			try
			{
				for (int i = 0; i < numPlayers; i++)
				{
					if (PIs[i].Equals(PlayerIndex.One))
					{
						playerColours[i] = Color.Firebrick;
					}
					if (PIs[i].Equals(PlayerIndex.Two))
					{
						playerColours[i] = Color.Navy;
					}
					if (PIs[i].Equals(PlayerIndex.Three))
					{
						playerColours[i] = Color.Green;
					}
					if (PIs[i].Equals(PlayerIndex.Four))
					{
						playerColours[i] = Color.Yellow;
					}
					
					
				}
			}
			catch
			{
			}
			
			trackName = TName;
			TransitionOnTime = TimeSpan.FromSeconds(1.5);
			TransitionOffTime = TimeSpan.FromSeconds(0.5);

            Settings = ArtySettings;
		}

		/// <summary>
		/// Order matters here. The track name sets waterHeight before SetUpWaterVertices bakes it
		/// into the vertex buffer. The finish posts need the terrain heightmap. lightModel must run
		/// on the scenery models before drawArtyFarty replaces their BasicEffects.
		/// </summary>
		public override void LoadContent()
		{
			// Created only once, so a repeated LoadContent reuses the same manager and its cached
			// assets.
			if (content == null)
				content = new ContentManager(ScreenManager.Game.Services, "Content");

			// Each known track name sets the finish pose, start bearing and water. An unknown name
			// leaves the finish line at the origin with rotation 0 and water off. The start
			// positions written in these blocks are overwritten once the finish posts exist; only
			// the bearings survive.
			if (trackName.Equals("stBernardsPark"))
			{
				trackNumber = 1;

				FinishLineRot = MathHelper.ToRadians(270);
				FinishLinePos = new Vector3(-497.5f, -53f, -557f);

				for (int i = 0; i < numPlayers; i++)
				{
					racerBearing[i] = MathHelper.ToRadians(270);
					racerPos[i] = new Vector3(-497.5f, -53f, -556f);
				}
                waterOn = false;
			}
			if (trackName.Equals("happyTown"))
			{
				trackNumber = 6;

				FinishLineRot = MathHelper.ToRadians(180);
				FinishLinePos = new Vector3(-322f, -86f, 444f);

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
					racerPos[i] = new Vector3(-215f, -87.71513f, -665f);
				}
				waterHeight = -95;
				waterOn = true;
			}
			if (trackName.Equals("hillTop"))
			{
				trackNumber = 2;

				FinishLineRot = 0;
				FinishLinePos = new Vector3(-783, -109, -188);

				for (int i = 0; i < numPlayers; i++)
				{
					racerBearing[i] = 0;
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

				FinishLineRot = 0;
				FinishLinePos = new Vector3(-593, -96, -287);
				
				for (int i = 0; i < numPlayers; i++)
				{
					racerBearing[i] = 0;
					racerPos[i] = new Vector3(-593, -96, -287);
				}
                waterOn = false;
			}

			// Each racer needs a skinned model whose Tag is SkinningData with a clip named Default
			// Take. The zero-time Update poses the model, so Draw has skin transforms during the
			// countdown, when Update does not animate the racers.
			for (int playerNum = 0; playerNum < numPlayers; playerNum++)
			{
				racer[playerNum] = content.Load<Model>("Characters\\" + racerModelName[playerNum]);
				racerSkinningData[playerNum] = racer[playerNum].Tag as SkinningData;
				if (racerSkinningData[playerNum] == null)
					throw new InvalidOperationException("This model does not contain a SkinningData tag.");

				racerBoneTransforms[playerNum] = new Matrix[racerSkinningData[playerNum].BindPose.Count];

				racerAnimationPlayer[playerNum] = new AnimationPlayer(racerSkinningData[playerNum]);

				AnimationClip clip = racerSkinningData[playerNum].AnimationClips["Default Take"];

				racerAnimationPlayer[playerNum].StartClip(clip);
				racerAnimationPlayer[playerNum].Update(new TimeSpan(0, 0, 0), false, Matrix.Identity);
			}

			peddle = content.Load<SoundEffect>("Sounds\\cycle2");


			// A missing track-specific model falls back to blankScenery. Track and Ground must
			// still carry a HeightMapInfo, or loading stops with an exception. The Buildings and
			// Scenery tags are not checked here, yet every movement test samples them.
			try
			{
				track = content.Load<Model>("terrain\\" + trackName + "Track");
			}
			catch
			{
				track = content.Load<Model>("terrain\\blankScenery");
			}
			trackHeightMapInfo = track.Tag as HeightMapInfo;
			if (trackHeightMapInfo == null)
			{
                String message = "The terrain model did not have a HeightMapInfo object attached. Are you sure you are using " +
                                 "the TerrainProcessor?";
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
                String message = "The terrain model did not have a HeightMapInfo object attached. Are you sure you are using " +
                                 "the TerrainProcessor?";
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

			// The minimap texture falls back to the blank texture when the track has none.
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
			alphaModel(skyDome, 0.5f);

            bigFont = content.Load<SpriteFont>("SpriteFont1");

			gameFont = content.Load<SpriteFont>("gamefont");

			chalkBoard = content.Load<Texture2D>("Maps\\chalkBoard");

			FinishLine = content.Load<Model>("Scenery\\finishLine");
            lightModel(FinishLine);
			// Posts are 50 units from the centre along the perpendicular to FinishLineRot. At
			// rotation 0 the sin and cos terms are 1 and 0 for post 1, and -1 and 0 for post 2. So
			// the posts sit at X minus 50 and X plus 50 on the line's Z, each dropped onto the
			// terrain height there.
			FinishLinePost1.X = FinishLinePos.X - (float)Math.Sin(FinishLineRot + MathHelper.PiOver2) * 50;
			FinishLinePost1.Z = FinishLinePos.Z - (float)Math.Cos(FinishLineRot + MathHelper.PiOver2) * 50;
			FinishLinePost1.Y = terrainHeightMapInfo.GetHeight(FinishLinePost1);
			FinishLinePost2.X = FinishLinePos.X - (float)Math.Sin(FinishLineRot - MathHelper.PiOver2) * 50;
			FinishLinePost2.Z = FinishLinePos.Z - (float)Math.Cos(FinishLineRot - MathHelper.PiOver2) * 50;
			FinishLinePost2.Y = terrainHeightMapInfo.GetHeight(FinishLinePost2);

			// lineDif is a quarter of the centre-to-post1 span, 12.5 units sideways. The racers start
			// 100 units behind the line along its rotation, 12.5 either side of centre, at ground
			// height.
			Vector3 lineDif = (FinishLinePos - FinishLinePost1) / 4f;

			// On hillTop the line is at (-783, -109, -188) with rotation 0. Racer 0 starts at X
			// -770.5, Z -288 and racer 1 at X -795.5, Z -288.
			racerPos[0].X = FinishLinePos.X - (float)Math.Sin(FinishLineRot) * 100 + lineDif.X;
			racerPos[0].Z = FinishLinePos.Z - (float)Math.Cos(FinishLineRot) * 100 + lineDif.Z;
			racerPos[0].Y = terrainHeightMapInfo.GetHeight(racerPos[0]);
			racerPos[1].X = FinishLinePos.X - (float)Math.Sin(FinishLineRot) * 100 - lineDif.X;
			racerPos[1].Z = FinishLinePos.Z - (float)Math.Cos(FinishLineRot) * 100 - lineDif.Z;
			racerPos[1].Y = terrainHeightMapInfo.GetHeight(racerPos[1]);

			// Filling every slot with the start position makes the first airborne drift zero and
			// gives the finish-line side test a real previous point.
			for (int i = 0; i < numPlayers; i++)
			{
				for (int j = 0; j < momentumFramesToTrack; j++)
				{
					racerMomentumTracker[i, j] = racerPos[i];
				}
			}

            //****renders the game windows correctly for minimise/reset/springClean memes
            fullViewport = ScreenManager.GraphicsDevice.Viewport;

            // Each pane is (width - 1) / 2 by (height - 1) / 2, and the right and lower panes
            // start one pixel past the middle. At 1280 by 720 the panes are 639 by 359, with the
            // right column at X 641 and the lower row at Y 361, leaving a two-pixel seam between
            // them.
            for (int i = 0; i < 4; i++) {
                splitViewport[i] = fullViewport;
                splitViewport[i].Height = (fullViewport.Height - 1) / 2;
                splitViewport[i].Width = (fullViewport.Width - 1) / 2;
            }

            splitViewport[1].X = (fullViewport.Width / 2) + 1;
            splitViewport[3].X = (fullViewport.Width / 2) + 1;

            splitViewport[2].Y = (fullViewport.Height / 2) + 1;
            splitViewport[3].Y = (fullViewport.Height / 2) + 1;
            //****Renders the game windows correctly for minimise/reset/springClean memes

			effect4 = content.Load<Effect>("shaders\\Series4Effects");
			// Both water targets are the size of the back buffer and are refilled from camera 0 on
			// every Draw when the track has water.
			PresentationParameters pp = ScreenManager.GraphicsDevice.PresentationParameters;
			refractionRenderTarget = new RenderTarget2D(ScreenManager.GraphicsDevice, pp.BackBufferWidth, pp.BackBufferHeight,
			1, ScreenManager.GraphicsDevice.DisplayMode.Format);
			reflectionRenderTarget = new RenderTarget2D(ScreenManager.GraphicsDevice, pp.BackBufferWidth, pp.BackBufferHeight,
			1, ScreenManager.GraphicsDevice.DisplayMode.Format);

			// Uses the waterHeight chosen for the track above.
			SetUpWaterVertices();

			waterVertexDeclaration = new VertexDeclaration(ScreenManager.GraphicsDevice, VertexPositionTexture.VertexElements);
			waterBumpMap = content.Load<Texture2D>("shaders\\waterbump");

			// oh fuck you I'm doing this art thang whether it works or not (creates a big-ass renderTargets, please don't specify them as "null" render targets like everywhere else)
			sceneRenderTarget = new RenderTarget2D(ScreenManager.GraphicsDevice, pp.BackBufferWidth, pp.BackBufferHeight, 1, pp.BackBufferFormat, pp.MultiSampleType, pp.MultiSampleQuality);
			normalDepthRenderTarget = new RenderTarget2D(ScreenManager.GraphicsDevice, pp.BackBufferWidth, pp.BackBufferHeight, 1, pp.BackBufferFormat, pp.MultiSampleType, pp.MultiSampleQuality);
			
			postprocessEffect = content.Load<Effect>("shaders\\PostprocessEffect");
			sketchTexture = content.Load<Texture2D>("shaders\\SketchTexture3");
			cartoonEffect = content.Load<Effect>("shaders\\CartoonEffect");

            Settings = ArtySettings;

			DELETEMEtestmarker = content.Load<Model>("testMarker");

			// Keeps the time spent loading from arriving as one long first update.
			ScreenManager.Game.ResetElapsedTime();
		}

		/// <summary>
		/// Turns on the BasicEffect default lights for every mesh. The foreach cast requires every
		/// effect of the model to still be a BasicEffect, so this must run before the cartoon swap.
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
		/// Sets the same alpha on every BasicEffect of the model, with the same cast requirement as
		/// lightModel.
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
		/// Builds a horizontal world plane at the given height and carries it into projection space
		/// with the inverse transpose of view times projection, since a plane transforms by the
		/// inverse transpose of the point transform. It always uses camera 0's projection, the only
		/// camera the water maps are drawn from.
		/// </summary>
		private Plane CreatePlane(float height, Vector3 planeNormalDirection, Matrix currentViewMatrix, bool clipSide)
		{
			planeNormalDirection.Normalize();
			Vector4 planeCoeffs = new Vector4(planeNormalDirection, height);
			
			// The coefficients are (normal, height), and a point is kept where its dot product
			// with (x, y, z, 1) is not negative. With water at -95, the refraction call passes
			// normal (0, -1, 0) and height -93.5, keeping y at or below -93.5. The reflection
			// call's (0, -1, 0, -95.5) is flipped to (0, 1, 0, 95.5), keeping y at or above -95.5.
			if (clipSide)
			{
				planeCoeffs *= -1;
			}
			
			Matrix worldViewProjection = currentViewMatrix * projection[0];
			
			Matrix inverseWorldViewProjection = Matrix.Invert(worldViewProjection);
			inverseWorldViewProjection = Matrix.Transpose(inverseWorldViewProjection);
			
			planeCoeffs = Vector4.Transform(planeCoeffs, inverseWorldViewProjection);
			
			Plane finalPlane = new Plane(planeCoeffs);
			return finalPlane;
		}

		/// <summary>
		/// Renders only the terrain below a plane 1.5 units above the water, seen from camera 0.
		/// The clip plane is switched off and the target unbound before its texture is taken.
		/// </summary>
		private void DrawRefractionMap()
		{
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
		/// Renders the terrain and the sky dome through the mirrored camera, keeping only what lies
		/// above a plane half a unit under the water. The dome is centred over racer 0.
		/// </summary>
		private void DrawReflectionMap()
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
			drawPart(skyDome, new Vector3(racerPos[0].X, 0, racerPos[0].Z), skyDomeRot, 0);
			viewMatrix[0] = cameraView;
			
			ScreenManager.GraphicsDevice.ClipPlanes[0].IsEnabled = false;
			ScreenManager.GraphicsDevice.SetRenderTarget(0, null);
			
			reflectionMap = reflectionRenderTarget.GetTexture();
		}

		/// <summary>
		/// Builds two triangles covering X and Z from -1280 to 1280 at waterHeight, with texture
		/// coordinates 0 to 1 across the square. waterHeight is baked in here, so changing it later
		/// does not move the surface.
		/// </summary>
		private void SetUpWaterVertices()
		{
			VertexPositionTexture[] waterVertices = new VertexPositionTexture[6];
			
			float waterX = 1280;
			float waterZ = 1280;
			
			// lower-left
			waterVertices[0] = new VertexPositionTexture(new Vector3(-waterX, waterHeight, waterZ), new Vector2(0, 1));
			// upper-right
			waterVertices[2] = new VertexPositionTexture(new Vector3(waterX, waterHeight, -waterZ), new Vector2(1, 0));
			// upper-left
			waterVertices[1] = new VertexPositionTexture(new Vector3(-waterX, waterHeight, -waterZ), new Vector2(0, 0));
			// lower-left
			waterVertices[3] = new VertexPositionTexture(new Vector3(-waterX, waterHeight, waterZ), new Vector2(0, 1));
			// lower-right
			waterVertices[5] = new VertexPositionTexture(new Vector3(waterX, waterHeight, waterZ), new Vector2(1, 1));
			// upper-right
			waterVertices[4] = new VertexPositionTexture(new Vector3(waterX, waterHeight, -waterZ), new Vector2(1, 0));
			
			waterVertexBuffer = new VertexBuffer(ScreenManager.GraphicsDevice, waterVertices.Length * VertexPositionTexture.SizeInBytes, BufferUsage.WriteOnly);
			waterVertexBuffer.SetData(waterVertices);
		}

		/// <summary>
		/// Draws the water quad for one pane with that pane's view, projection and camera position.
		/// The reflection view and both maps come from camera 0. The vertex count is read back from
		/// the buffer size: 6 vertices give 2 triangles.
		/// </summary>
		private void DrawWater(float time, int cameraNumber)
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
				
				int noVertices = waterVertexBuffer.SizeInBytes / VertexPositionTexture.SizeInBytes;
				ScreenManager.GraphicsDevice.DrawPrimitives(PrimitiveType.TriangleList, 0, noVertices / 3);
				
				pass.End();
			}
			effect4.End();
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
		/// Does nothing unless the screen is active. The countdown advances first. From phase 4 on,
		/// each racer in index order reads its pad, smooths the sticks, animates and steers, moves
		/// with per-axis collision tests, falls onto the track or ground, records its position and
		/// checks the finish line. Camera placement for the four panes follows and runs in every
		/// phase.
		/// </summary>
		public override void Update(GameTime gameTime, bool otherScreenHasFocus,
			bool coveredByOtherScreen)
		{
			base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

			if (IsActive)
			{
				//More Arty stuff
				if (Settings.SketchJitterSpeed > 0)
				{
					timeToNextJitter -= gameTime.ElapsedGameTime;
					if (timeToNextJitter <= TimeSpan.Zero)
					{
						sketchJitter.X = (float)random.NextDouble() / 5f;
						sketchJitter.Y = (float)random.NextDouble() / 2.0f;
						timeToNextJitter += TimeSpan.FromSeconds(Settings.SketchJitterSpeed);
					}
				}

				// The counter was last reset when the countdown reached phase 4 and does not move
				// during phase 4. So the menus load 360 updates after phase 5 begins, about six
				// seconds at 60 updates a second. The equality test fires the load only once.
				if (state > 4)
				{
					stateCounter++;
					if (stateCounter == 360)
					{
						//end level stuff

						LoadingScreen.Load(ScreenManager, false, ControllingPlayer,
							new BackgroundScreen(),
							new MainMenuScreen(),
							new MultiPlayerCharacterSelect(),
							new MultiPlayerTrackSelect(numPlayers, PIs, racerModelName));
					}
				}

				// Four 60-update steps. Phase 0 shows nothing, phases 1 to 3 show 3, 2 and 1 in
				// Draw, and reaching 4 plays the start sound and hands control to the racers.
				if (state < 4)
				{
					stateCounter++;

					if (stateCounter == 60)
					{
						stateCounter = 0;
						state++;
						if (state == 4)
						{
							ScreenManager.bling.Play();
						}
					}
				}
				else
				{
					for (int i = 0; i < numPlayers; i++)
					{
						GamePadState gamePadState = GamePad.GetState(PIs[i]);

						//******************FRAME-BY-FRAME AVERAGER FOR RIGHT STICK ETC

						stickTrackerLeftX[i, trackerFrame[i]] = gamePadState.ThumbSticks.Left.X;
						trackerFrame[i]++;
						if (trackerFrame[i] >= framesToTrack)
						{
							trackerFrame[i] = 0;
						}

						avgStickLeftX[i] = 0;
						for (int j = 0; j < framesToTrack; j++)
						{
							avgStickLeftX[i] += stickTrackerLeftX[i, j];
						}
						avgStickLeftX[i] = avgStickLeftX[i] / framesToTrack;

						stickTrackerRightX[i, trackerFrameRIGHT[i]] = gamePadState.ThumbSticks.Right.X;
						stickTrackerRightY[i, trackerFrameRIGHT[i]] = gamePadState.ThumbSticks.Right.Y;
						trackerFrameRIGHT[i]++;
						if (trackerFrameRIGHT[i] >= framesToTrackRIGHT)
						{
							trackerFrameRIGHT[i] = 0;
						}

						avgStickRightX[i] = 0;
						avgStickRightY[i] = 0;
						for (int j = 0; j < framesToTrackRIGHT; j++)
						{
							avgStickRightX[i] += stickTrackerRightX[i, j];
							avgStickRightY[i] += stickTrackerRightY[i, j];
						}
						avgStickRightX[i] = avgStickRightX[i] / framesToTrackRIGHT;
						avgStickRightY[i] = avgStickRightY[i] / framesToTrackRIGHT;

						//******************/////////

						//make the model run on the spot!
						TimeSpan movementTime = new TimeSpan(0,0,0,0,(int)racerSpeed[i] * 2);
						if (movementTime > TimeSpan.Zero)
						{
							racerAnimationPlayer[i].UpdateBoneTransforms(movementTime, true);
						}

						// The pose is copied into racerBoneTransforms so the steering rotations
						// below are applied to a fresh copy each update instead of building on the
						// previous update's result.
						racerAnimationPlayer[i].GetBoneTransforms().CopyTo(racerBoneTransforms[i], 0);

						// An averaged left-stick X of ±1 gives ±0.5 rad of steering. The lean
						// scales that by the fraction of top speed, and the wheel turns half as
						// far. Each rotation is multiplied in before the bone's own transform, so
						// it acts in that bone's local frame.
						float steeringAngle = avgStickLeftX[i] / 2;

						Matrix steeringRotation = Matrix.CreateRotationY(-steeringAngle);
						Matrix tiltRotation = Matrix.CreateRotationZ(steeringAngle * (racerSpeed[i] / maxSpeed));
						Matrix wheelTurnRotation = Matrix.CreateRotationY(steeringAngle / 2);

						int steeringColumnBone = racerSkinningData[i].BoneIndices["Bone.004"];
						int wheelsBone = racerSkinningData[i].BoneIndices["Bone"];
						int steeringAssemblyBone = racerSkinningData[i].BoneIndices["Bone.002"];
						racerBoneTransforms[i][steeringColumnBone] = steeringRotation * racerBoneTransforms[i][steeringColumnBone];
						racerBoneTransforms[i][wheelsBone] = tiltRotation * racerBoneTransforms[i][wheelsBone];
						racerBoneTransforms[i][steeringAssemblyBone] = wheelTurnRotation * racerBoneTransforms[i][steeringAssemblyBone];

						racerAnimationPlayer[i].UpdateWorldTransforms(Matrix.Identity, racerBoneTransforms[i]);
						racerAnimationPlayer[i].UpdateSkinTransforms();


						//spin the ground
						racerBearing[i] -= avgStickLeftX[i] * ((maxSpeed * 1.2f) - racerSpeed[i]) / maxSpeed * 0.04f;

						// Keeps the bearing in 0 to 2π, which the finish-line direction test
						// depends on.
						if (racerBearing[i] < 0)
						{
							racerBearing[i] += MathHelper.TwoPi;
						}
						if (racerBearing[i] > MathHelper.TwoPi)
						{
							racerBearing[i] -= MathHelper.TwoPi;
						}

						// The right trigger pushes up to +1 and the left brakes at twice that
						// rate, so acceleration runs from -2 to 1 before drag. Moving forward
						// always costs 0.3.
						racerAcceleration[i] = gamePadState.Triggers.Right - (gamePadState.Triggers.Left * 2);

						if (racerSpeed[i] > 0)
						{
							racerAcceleration[i] -= 0.3f;
						}

						// The racer is stopped only when it is moving backwards and the triggers
						// cancel out, most simply when neither is pressed. Every other case keeps
						// its speed for the step below.
						if ((racerSpeed[i] >= 0) || (racerAcceleration[i] != 0))
						{
						}
						else
						{
							racerSpeed[i] = 0;
						}

						if (racerOffRoad[i])
						{
							if (racerSpeed[i] > offRoadMaxSpeed)
							{
								racerAcceleration[i] = -2;
							}
						}

						// Forward thrust fades toward top speed through sin((20 - speed) / 20).
						// From rest, a full right trigger adds 1 × sin(1) × 0.1 ≈ 0.084. At speed
						// 10, drag leaves 0.7 and the gain is 0.7 × sin(0.5) × 0.1 ≈ 0.034.
						// Braking and drag are linear, so coasting loses 0.03 per update.
						if (racerAcceleration[i] > 0)
						{
							racerSpeed[i] += racerAcceleration[i] * (float)(Math.Sin((maxSpeed - racerSpeed[i]) / maxSpeed)) * 0.1f;
						}
						else
						{
							racerSpeed[i] += racerAcceleration[i] * 0.1f;
						}

						if (racerSpeed[i] > maxSpeed)
						{
							racerSpeed[i] = maxSpeed;
						}
						if (racerSpeed[i] < -3)
						{
							racerSpeed[i] = -3;
						}

						// In the air, the racer carries on along its recent path. The slot at
						// momentumTrackIndex is the position from ten updates ago and prevframe
						// the last one stored. Subtracting 0.11 × (oldest − newest) adds 0.11 of
						// nine updates of travel, about one average step. Where the terrain below
						// fails the passability test, only the vertical part is kept.
						if (racerAirbourn[i])
						{
							int prevframe = momentumTrackIndex[i] - 1;
							if (prevframe < 0)
							{
								prevframe = momentumFramesToTrack - 1;
							}

							Vector3 hoverboost = racerMomentumTracker[i, momentumTrackIndex[i]] - racerMomentumTracker[i, prevframe];
							if (terrainHeightMapInfo.GetHeight(racerPos[i]) > passabilityHeightMapInfo1.GetHeight(racerPos[i]) &&
								terrainHeightMapInfo.GetHeight(racerPos[i]) > passabilityHeightMapInfo2.GetHeight(racerPos[i])
                                && (!waterOn || terrainHeightMapInfo.GetHeight(racerPos[i]) > waterHeight))
							{
								racerPos[i] -= hoverboost * 0.11f;
							}
							else
							{
								racerPos[i].Y -= hoverboost.Y * 0.11f;
							}
						}
						else
						{
							// On the ground, the X step is tried first, sampling 2.5 units out on
							// X and Z from the racer. If it passes, Z is tried from the new X; if
							// not, Z is tried and then X. A blocked axis is skipped, so the racer
							// slides along walls.
							Vector3 offsetFromRacerBase = new Vector3(2.5f, 0, 2.5f);

							float deltaX = (float)Math.Sin(racerBearing[i]) * racerSpeed[i] * 0.1f;
							Vector3 testPos = racerPos[i];
							testPos.X = testPos.X + deltaX;
							if (terrainHeightMapInfo.GetHeight(testPos + offsetFromRacerBase) > passabilityHeightMapInfo1.GetHeight(testPos + offsetFromRacerBase) &&
                                terrainHeightMapInfo.GetHeight(testPos + offsetFromRacerBase) > passabilityHeightMapInfo2.GetHeight(testPos + offsetFromRacerBase) &&
                                (!waterOn || terrainHeightMapInfo.GetHeight(testPos + offsetFromRacerBase) > waterHeight) ||
                                trackHeightMapInfo.GetHeight(testPos + offsetFromRacerBase) > passabilityHeightMapInfo1.GetHeight(testPos + offsetFromRacerBase) &&
                                trackHeightMapInfo.GetHeight(testPos + offsetFromRacerBase) > passabilityHeightMapInfo2.GetHeight(testPos + offsetFromRacerBase) &&
                                (!waterOn || trackHeightMapInfo.GetHeight(testPos + offsetFromRacerBase) > waterHeight))
							{
								racerPos[i].X = racerPos[i].X + deltaX;
								float deltaZ = (float)Math.Cos(racerBearing[i]) * racerSpeed[i] * 0.1f;
								testPos = racerPos[i];
								testPos.Z = testPos.Z + deltaZ;
								if (terrainHeightMapInfo.GetHeight(testPos + offsetFromRacerBase) > passabilityHeightMapInfo1.GetHeight(testPos + offsetFromRacerBase) &&
									terrainHeightMapInfo.GetHeight(testPos + offsetFromRacerBase) > passabilityHeightMapInfo2.GetHeight(testPos + offsetFromRacerBase) &&
                                    (!waterOn || terrainHeightMapInfo.GetHeight(testPos + offsetFromRacerBase) > waterHeight) ||
									trackHeightMapInfo.GetHeight(testPos + offsetFromRacerBase) > passabilityHeightMapInfo1.GetHeight(testPos + offsetFromRacerBase) &&
                                    trackHeightMapInfo.GetHeight(testPos + offsetFromRacerBase) > passabilityHeightMapInfo2.GetHeight(testPos + offsetFromRacerBase) &&
                                    (!waterOn || trackHeightMapInfo.GetHeight(testPos + offsetFromRacerBase) > waterHeight))
								{
									racerPos[i].Z = racerPos[i].Z + deltaZ;
								}
                                // Reset whenever the first-tried axis moved, whatever happened on
                                // the second.
                                racerStuckCounter[i] = 0;
							}
							else
							{
								float deltaZ = (float)Math.Cos(racerBearing[i]) * racerSpeed[i] * 0.1f;
								testPos = racerPos[i];
								testPos.Z = testPos.Z + deltaZ;
								if (terrainHeightMapInfo.GetHeight(testPos + offsetFromRacerBase) > passabilityHeightMapInfo1.GetHeight(testPos + offsetFromRacerBase) &&
									terrainHeightMapInfo.GetHeight(testPos + offsetFromRacerBase) > passabilityHeightMapInfo2.GetHeight(testPos + offsetFromRacerBase) &&
                                    (!waterOn || terrainHeightMapInfo.GetHeight(testPos + offsetFromRacerBase) > waterHeight) ||
									trackHeightMapInfo.GetHeight(testPos + offsetFromRacerBase) > passabilityHeightMapInfo1.GetHeight(testPos + offsetFromRacerBase) &&
                                    trackHeightMapInfo.GetHeight(testPos + offsetFromRacerBase) > passabilityHeightMapInfo2.GetHeight(testPos + offsetFromRacerBase) &&
                                    (!waterOn || trackHeightMapInfo.GetHeight(testPos + offsetFromRacerBase) > waterHeight))
								{
									racerPos[i].Z = racerPos[i].Z + deltaZ;
									deltaX = (float)Math.Sin(racerBearing[i]) * racerSpeed[i] * 0.1f;
									testPos = racerPos[i];
									testPos.X = testPos.X + deltaX;
									//could be replaced with Get2DPassability, but then wouldn't be able to put the other two in too
									if (terrainHeightMapInfo.GetHeight(testPos + offsetFromRacerBase) > passabilityHeightMapInfo1.GetHeight(testPos + offsetFromRacerBase) &&
										terrainHeightMapInfo.GetHeight(testPos + offsetFromRacerBase) > passabilityHeightMapInfo2.GetHeight(testPos + offsetFromRacerBase) &&
                                        (!waterOn || terrainHeightMapInfo.GetHeight(testPos + offsetFromRacerBase) > waterHeight) ||
										trackHeightMapInfo.GetHeight(testPos + offsetFromRacerBase) > passabilityHeightMapInfo1.GetHeight(testPos + offsetFromRacerBase) &&
                                        trackHeightMapInfo.GetHeight(testPos + offsetFromRacerBase) > passabilityHeightMapInfo2.GetHeight(testPos + offsetFromRacerBase) &&
                                        (!waterOn || trackHeightMapInfo.GetHeight(testPos + offsetFromRacerBase) > waterHeight))
									{
										racerPos[i].X = racerPos[i].X + deltaX;
									}
								    racerStuckCounter[i] = 0;
								}
                                else
                                {
                                    // Reached only when the first tries on both axes fail, so the
                                    // counter counts updates that moved the racer not at all.
                                    // Standing still on a spot that fails the test also counts.
                                    racerStuckCounter[i] += 1;
                                }
							}
						}

                        //Put together a "back alley" to help people get out of tricky situations
                        if (racerStuckCounter[i] > 10) {

                            Vector3 offsetFromRacerBase = new Vector3(2.5f, 0, 2.5f);

                            float deltaX = (float)Math.Sin(racerBearing[i]) * (maxSpeed * 2) * 0.1f;
                            Vector3 testPos = racerPos[i];
                            testPos.X = testPos.X + deltaX;
                            if (terrainHeightMapInfo.GetHeight(testPos + offsetFromRacerBase) > passabilityHeightMapInfo1.GetHeight(testPos + offsetFromRacerBase) &&
                                terrainHeightMapInfo.GetHeight(testPos + offsetFromRacerBase) > passabilityHeightMapInfo2.GetHeight(testPos + offsetFromRacerBase) &&
                                               (!waterOn || terrainHeightMapInfo.GetHeight(testPos + offsetFromRacerBase) > waterHeight) ||
                                               trackHeightMapInfo.GetHeight(testPos + offsetFromRacerBase) > passabilityHeightMapInfo1.GetHeight(testPos + offsetFromRacerBase) &&
                                               trackHeightMapInfo.GetHeight(testPos + offsetFromRacerBase) > passabilityHeightMapInfo2.GetHeight(testPos + offsetFromRacerBase) &&
                                               (!waterOn || trackHeightMapInfo.GetHeight(testPos + offsetFromRacerBase) > waterHeight)) {
                                racerPos[i].X = racerPos[i].X + deltaX;
                                float deltaZ = (float)Math.Cos(racerBearing[i]) * (maxSpeed * 2) * 0.1f;
                                testPos = racerPos[i];
                                testPos.Z = testPos.Z + deltaZ;
                                if (terrainHeightMapInfo.GetHeight(testPos + offsetFromRacerBase) > passabilityHeightMapInfo1.GetHeight(testPos + offsetFromRacerBase) &&
                                    terrainHeightMapInfo.GetHeight(testPos + offsetFromRacerBase) > passabilityHeightMapInfo2.GetHeight(testPos + offsetFromRacerBase) &&
                                               (!waterOn || terrainHeightMapInfo.GetHeight(testPos + offsetFromRacerBase) > waterHeight) ||
                                               trackHeightMapInfo.GetHeight(testPos + offsetFromRacerBase) > passabilityHeightMapInfo1.GetHeight(testPos + offsetFromRacerBase) &&
                                               trackHeightMapInfo.GetHeight(testPos + offsetFromRacerBase) > passabilityHeightMapInfo2.GetHeight(testPos + offsetFromRacerBase) &&
                                               (!waterOn || trackHeightMapInfo.GetHeight(testPos + offsetFromRacerBase) > waterHeight)) {
                                    racerPos[i].Z = racerPos[i].Z + deltaZ;
                                }
                                racerStuckCounter[i] = 5;
                            } else {
                                float deltaZ = (float)Math.Cos(racerBearing[i]) * (maxSpeed * 2) * 0.1f;
                                testPos = racerPos[i];
                                testPos.Z = testPos.Z + deltaZ;
                                if (terrainHeightMapInfo.GetHeight(testPos + offsetFromRacerBase) > passabilityHeightMapInfo1.GetHeight(testPos + offsetFromRacerBase) &&
                                    terrainHeightMapInfo.GetHeight(testPos + offsetFromRacerBase) > passabilityHeightMapInfo2.GetHeight(testPos + offsetFromRacerBase) &&
                                               (!waterOn || terrainHeightMapInfo.GetHeight(testPos + offsetFromRacerBase) > waterHeight) ||
                                               trackHeightMapInfo.GetHeight(testPos + offsetFromRacerBase) > passabilityHeightMapInfo1.GetHeight(testPos + offsetFromRacerBase) &&
                                               trackHeightMapInfo.GetHeight(testPos + offsetFromRacerBase) > passabilityHeightMapInfo2.GetHeight(testPos + offsetFromRacerBase) &&
                                               (!waterOn || trackHeightMapInfo.GetHeight(testPos + offsetFromRacerBase) > waterHeight)) {
                                    racerPos[i].Z = racerPos[i].Z + deltaZ;
                                    deltaX = (float)Math.Sin(racerBearing[i]) * (maxSpeed * 2) * 0.1f;
                                    testPos = racerPos[i];
                                    testPos.X = testPos.X + deltaX;
                                    //could be replaced with Get2DPassability, but then wouldn't be able to put the other two in too
                                    if (terrainHeightMapInfo.GetHeight(testPos + offsetFromRacerBase) > passabilityHeightMapInfo1.GetHeight(testPos + offsetFromRacerBase) &&
                                        terrainHeightMapInfo.GetHeight(testPos + offsetFromRacerBase) > passabilityHeightMapInfo2.GetHeight(testPos + offsetFromRacerBase) &&
                                               (!waterOn || terrainHeightMapInfo.GetHeight(testPos + offsetFromRacerBase) > waterHeight) ||
                                               trackHeightMapInfo.GetHeight(testPos + offsetFromRacerBase) > passabilityHeightMapInfo1.GetHeight(testPos + offsetFromRacerBase) &&
                                               trackHeightMapInfo.GetHeight(testPos + offsetFromRacerBase) > passabilityHeightMapInfo2.GetHeight(testPos + offsetFromRacerBase) &&
                                               (!waterOn || trackHeightMapInfo.GetHeight(testPos + offsetFromRacerBase) > waterHeight)) {
                                        racerPos[i].X = racerPos[i].X + deltaX;
                                    }
                                    racerStuckCounter[i] = 5;
                                }
                            }
                        }


						//terrain guy

						float gravity = 0.1f;
						if (racerAirbourn[i])
							gravity = gravity * 0.5f;

						// Whichever of track and ground is higher decides the surface the racer
						// rides and whether it counts as off-road. Outside the track heightmap,
						// the racer is put at height 0.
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
						{
							racerPos[i].Y = 0;
						}

						// Stored after the fall so the ring holds final positions. The index then
						// points at the oldest slot again.
						racerMomentumTracker[i, momentumTrackIndex[i]].X = racerPos[i].X;
						racerMomentumTracker[i, momentumTrackIndex[i]].Y = racerPos[i].Y;
						racerMomentumTracker[i, momentumTrackIndex[i]].Z = racerPos[i].Z;
						momentumTrackIndex[i]++;
						if (momentumTrackIndex[i] >= momentumFramesToTrack)
						{
							momentumTrackIndex[i] = 0;
						}

						// Speeds below 4 add nothing after truncation. A lone racer at 20 adds 5
						// per update and triggers the sound every ninth update. Pitch runs from -1
						// at speed 0 to +1 at speed 20, so speed 10 plays at normal pitch.
						peddleTimer += (int)(racerSpeed[i] / 4f);

						if (peddleTimer > peddleMax)
						{
							peddleTimer = 0;
							peddle.Play(0.1f, (racerSpeed[i] / 10f) - 1, 1);
						}

						if (clockTicking[i])
						{
							lapTime[i] += frameTime;
						}

						Vector3 racerToFinishLine = FinishLinePos - racerPos[i];
						// Crossing is tested only within 60 units of the line centre, using the
						// squared distance to avoid a square root.
						if (racerToFinishLine.LengthSquared() < 60 * 60)
						{

							//momentum adjustment to check which side of line last crossed from
							int prevframe = momentumTrackIndex[i] - 2;
							if (prevframe < 0)
							{
								prevframe = prevframe + momentumFramesToTrack;
							}

							bool whichSideNow = CheckWhichSidePointIsOn(racerPos[i]);
							bool whichSideWas = CheckWhichSidePointIsOn(racerMomentumTracker[i, prevframe]);

							if (whichSideNow != whichSideWas)
							{
								// A side change counts as forward when the bearing is within 90
								// degrees of the line's rotation. The difference is not wrapped,
								// so a difference above 270 also counts. With rotation 270,
								// bearing 300 gives 30 and counts, while bearing 10 gives 260 and
								// stops the clock.
								float angle = FinishLineRot - racerBearing[i];

								if (angle < 0)
								{
									angle = -angle;
								}

								if ((angle < MathHelper.PiOver2) || (angle > MathHelper.ToRadians(270)))
								{
									// With the clock running, a forward crossing counts a lap,
									// stores the lap time and restarts it. The crossing that would
									// take lap past multiplayerNumberOfLaps instead holds it there
									// and hands out the next place. With three laps, that is the
									// fourth forward crossing, counting the one that starts lap 1.
									// nextFinisher reaches numPlayers after the first finisher, so
									// that first finish already moves the race into phase 5.
									if (clockTicking[i])
									{
										lap[i]++;
										if (lap[i] > ScreenManager.multiplayerNumberOfLaps)
										{
											lap[i] = ScreenManager.multiplayerNumberOfLaps;
                                            if (finished[i] == 0) {
                                                finished[i] = nextFinisher;
                                                nextFinisher++;
                                                if (nextFinisher == numPlayers) {
                                                    state++;
                                                }
                                            }
										}
										lastLapTime[i] = lapTime[i];
										ScreenManager.bling.Play();
										lapTime[i] = new TimeSpan(0, 0, 0, 0, 0);
									}
									else
									{
										//if on a fresh lap - first time across.
										if (lap[i] == 0)
										{
											// A forward crossing with the clock stopped only
											// restarts timing, and it counts lap 1 only at the
											// start. A racer who backs over the line and returns
											// gains no lap.
											lap[i]++;
										}
									}
									clockTicking[i] = true;
								}
								else
								{
									clockTicking[i] = false;
									lapTime[i] = new TimeSpan(0, 0, 0, 0, 0);
								}
							}
						}
					}
				}

				//****************CAMERAS BELOW!ABOVE be racers

				//aharhar in glorious 1st person
				cameraLookAt[0] = racerPos[0];
				cameraLookAt[0].Y += playerHeight; //+ bit so focussing at face-height

				//CLAMP the anchor points - stops the tilting
				if (cameraAnchor[0].X > racerPos[0].X + 20)
					cameraAnchor[0].X = racerPos[0].X + 20;
				if (cameraAnchor[0].X < racerPos[0].X - 20)
					cameraAnchor[0].X = racerPos[0].X - 20;
				if (cameraAnchor[0].Z > racerPos[0].Z + 20)
					cameraAnchor[0].Z = racerPos[0].Z + 20;
				if (cameraAnchor[0].Z < racerPos[0].Z - 20)
					cameraAnchor[0].Z = racerPos[0].Z - 20;

				//calculate a straight-ahead position for the camera
				cameraTrailPos[0].X = racerPos[0].X + (float)Math.Sin(racerBearing[0]) * -50;
				cameraTrailPos[0].Z = racerPos[0].Z + (float)Math.Cos(racerBearing[0]) * -50;
				//calc a point that is halfway between camera's anchor and trail pos - more rotation but also look ahead

				cameraPos[0] = (cameraTrailPos[0] + cameraAnchor[0]) / 2;

				//then move it past the original anchor
				Vector3 anchorChange = (cameraAnchor[0] - cameraTrailPos[0]);

				//set length of vector to 1 - helps an angled trajectory.
				if (anchorChange.Length() > 1)
				{
					anchorChange.Normalize();
				}

				cameraAnchor[0] = cameraAnchor[0] - anchorChange;

				//Get Camera offset from RIGHT STICK
				GamePadState currentGamePadState = GamePad.GetState(PIs[0]);

				// Any right stick deflection replaces the chase position with a fixed 25-unit
				// orbit, in the averaged stick direction turned by the bearing. The countdown
				// leaves the average at zero, which has no direction.
				if (currentGamePadState.ThumbSticks.Right.Length() > 0 && (avgStickRightX[0] != 0 || avgStickRightY[0] != 0))
				{
					offset[0] = new Vector3(
						(float)(Math.Sin(racerBearing[0]) * -avgStickRightY[0] + Math.Cos(racerBearing[0]) * avgStickRightX[0]),
						0,
						(float)(Math.Cos(racerBearing[0]) * -avgStickRightY[0] - Math.Sin(racerBearing[0]) * avgStickRightX[0]));

					offset[0].Normalize();

					cameraPos[0] = racerPos[0] + offset[0] * 25;
				}

				// The height sample is the terrain rise from racer to camera plus playerHeight,
				// floored at waterHeight + 2 × playerHeight, which is -75 with water at -95. Off
				// the heightmap the sample is 0. The ten-update average sets the camera's Y above
				// the racer.
				if (terrainHeightMapInfo.IsOnHeightmap(cameraPos[0]) && terrainHeightMapInfo.IsOnHeightmap(racerPos[0]))
				{
					frameTrackerHeight[0, trackerFrameHeight[0]] = terrainHeightMapInfo.GetHeight(cameraPos[0]) - terrainHeightMapInfo.GetHeight(racerPos[0]) + playerHeight;
					if (frameTrackerHeight[0, trackerFrameHeight[0]] < waterHeight + (playerHeight * 2))
					{
						frameTrackerHeight[0, trackerFrameHeight[0]] = waterHeight + (playerHeight * 2);
					}
				}
				else
				{
					frameTrackerHeight[0, trackerFrameHeight[0]] = 0;
				}
				trackerFrameHeight[0]++;
				if (trackerFrameHeight[0] >= framesToTrackHeight)
				{
					trackerFrameHeight[0] = 0;
				}

				averageHeight[0] = 0;
				for (int j = 0; j < framesToTrackHeight; j++)
				{
					averageHeight[0] += frameTrackerHeight[0, j];
				}
				averageHeight[0] = averageHeight[0] / framesToTrackHeight;

				cameraPos[0].Y = racerPos[0].Y + averageHeight[0];

				//second person view
				cameraLookAt[3] = racerPos[1];
				cameraLookAt[3].Y += playerHeight; //+ bit so focussing at face-height

				//CLAMP the anchor points - stops the tilting
				if (cameraAnchor[3].X > racerPos[1].X + 20)
					cameraAnchor[3].X = racerPos[1].X + 20;
				if (cameraAnchor[3].X < racerPos[1].X - 20)
					cameraAnchor[3].X = racerPos[1].X - 20;
				if (cameraAnchor[3].Z > racerPos[1].Z + 20)
					cameraAnchor[3].Z = racerPos[1].Z + 20;
				if (cameraAnchor[3].Z < racerPos[1].Z - 20)
					cameraAnchor[3].Z = racerPos[1].Z - 20;

				//calculate a straight-ahead position for the camera
				cameraTrailPos[3].X = racerPos[1].X + (float)Math.Sin(racerBearing[1]) * -50;
				cameraTrailPos[3].Z = racerPos[1].Z + (float)Math.Cos(racerBearing[1]) * -50;
				//calc a point that is halfway between camera's anchor and trail pos - more rotation but also look ahead

				cameraPos[3] = (cameraTrailPos[3] + cameraAnchor[3]) / 2;

				//then move it past the original anchor
				anchorChange = (cameraAnchor[3] - cameraTrailPos[3]);

				//set length of vector to 1 - helps an angled trajectory.
				if (anchorChange.Length() > 1)
				{
					anchorChange.Normalize();
				}

				cameraAnchor[3] = cameraAnchor[3] - anchorChange;

				//Get Camera offset from RIGHT STICK
				GamePadState currentGamePadStateTWO = GamePad.GetState(PIs[1]);

				if (currentGamePadStateTWO.ThumbSticks.Right.Length() > 0 && (avgStickRightX[1] != 0 || avgStickRightY[1] != 0))
				{
					offset[3] = new Vector3(
						(float)(Math.Sin(racerBearing[1]) * -avgStickRightY[1] + Math.Cos(racerBearing[1]) * avgStickRightX[1]),
						0,
						(float)(Math.Cos(racerBearing[1]) * -avgStickRightY[1] - Math.Sin(racerBearing[1]) * avgStickRightX[1]));

					offset[3].Normalize();

					cameraPos[3] = racerPos[1] + offset[3] * 25;
				}

				if (terrainHeightMapInfo.IsOnHeightmap(cameraPos[3]) && terrainHeightMapInfo.IsOnHeightmap(racerPos[1]))
				{
					frameTrackerHeight[1, trackerFrameHeight[1]] = terrainHeightMapInfo.GetHeight(cameraPos[3]) - terrainHeightMapInfo.GetHeight(racerPos[1]) + playerHeight;
					if (frameTrackerHeight[1, trackerFrameHeight[1]] < waterHeight + (playerHeight * 2))
					{
						frameTrackerHeight[1, trackerFrameHeight[1]] = waterHeight + (playerHeight * 2);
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
				for (int j = 0; j < framesToTrackHeight; j++)
				{
					averageHeight[1] += frameTrackerHeight[1, j];
				}
				averageHeight[1] = averageHeight[1] / framesToTrackHeight;

				cameraPos[3].Y = racerPos[1].Y + averageHeight[1];


				//hlaf-screen cameras
				cameraPos[1] = racerPos[1] + new Vector3(0, 200, 10);
				cameraPos[2] = racerPos[0] + new Vector3(0, 200, 10);

				cameraLookAt[1] = racerPos[1];
				cameraLookAt[2] = racerPos[0];

				// Final floor: a chase camera never sits lower than half playerHeight, 5 units,
				// above its racer.
				if (cameraPos[0].Y < racerPos[0].Y + playerHeight / 2)
				{
					cameraPos[0].Y = racerPos[0].Y + playerHeight / 2;
				}

				if (cameraPos[3].Y < racerPos[1].Y + playerHeight / 2)
				{
					cameraPos[3].Y = racerPos[1].Y + playerHeight / 2;
				}
			}
		}

        /// <summary>
        /// Tells which side of the post1–post2 line a point lies on, from the sign of the 2D cross
        /// product in X and Z. A point exactly on the line reports false. At rotation 0 the posts
        /// run from X − 50 to X + 50 and the product is 100 × (point Z − line Z), so true means
        /// past the line in the direction of travel, which is +Z at bearing 0.
        /// </summary>
        public bool CheckWhichSidePointIsOn(Vector3 testPoint)
        {
	        float crossProduct = (FinishLinePost2.X - FinishLinePost1.X) * (testPoint.Z - FinishLinePost1.Z) - (FinishLinePost2.Z - FinishLinePost1.Z) * (testPoint.X - FinishLinePost1.X);
	        if (crossProduct > 0.0f)
		        return true;

            return false;
        }

		/// <summary>
		/// ControllingPlayer must have a value, since its slot picks the pad used for the
		/// disconnect check. Each racer's Y press cycles that racer's own zoom.
		/// </summary>
		public override void HandleInput(InputState input)
		{
			if (input == null)
				throw new ArgumentNullException("input");

			// Look up inputs for the active player profile.
			int playerIndex = (int)ControllingPlayer.Value;

			KeyboardState keyboardState = input.CurrentKeyboardStates[playerIndex];
			GamePadState gamePadState = input.CurrentGamePadStates[playerIndex];
			PlayerIndex player;

			for (int i = 0; i < numPlayers; i++)
			{
				if (input.IsNewButtonPress(Buttons.Y, PIs[i], out player))
				{
					racerCameraZoom[i] += 0.6f;
					if (racerCameraZoom[i] > 2.5f)
						racerCameraZoom[i] = 1;
				}
			}

			// The game pauses either if the user presses the pause button, or if
			// they unplug the active gamepad. This requires us to keep track of
			// whether a gamepad was ever plugged in, because we don't want to pause
			// on PC if they are playing with a keyboard and have no gamepad at all!
			bool gamePadDisconnected = !gamePadState.IsConnected &&
				input.GamePadWasConnected[playerIndex];

			// A disconnect opens one pause menu for the controlling player. Otherwise, a pause
			// press on either racer's pad opens a menu for that racer's index.
			if (gamePadDisconnected)
			{
				ScreenManager.AddScreen(new PauseMenuScreen(), ControllingPlayer);
			}
			else
			{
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
		/// Builds the four cameras' matrices from the positions Update left, renders the water maps
		/// when the track has water, draws every pane through drawArtyFarty, then lays the HUD over
		/// the full screen. Water comes first because its passes rebind and clear render target 0.
		/// </summary>
		public override void Draw(GameTime gameTime)
		{
			//acrually, must do the water drawings first because of use of render targets... of sorts.

			time += 0.0002f;
			if (time > 1)
				time -= 1;

			//****Make View Matrixes
			Vector3 direction = cameraPos[0] - cameraLookAt[0];
			direction.Normalize();

            // One ratio serves all four projections. Quarter panes of (W − 1) / 2 by (H − 1) / 2
            // are within a pixel of the full screen's shape.
            aspectRatio = (float)ScreenManager.GraphicsDevice.Viewport.Width / (float)ScreenManager.GraphicsDevice.Viewport.Height;

            // Dividing the 45-degree field of view by the racer's zoom narrows the chase views.
            // The overhead panes always use 45 degrees.
            projection[0] = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4 / racerCameraZoom[0], aspectRatio, 1f, farPlaneDist);
            viewMatrix[0] = Matrix.CreateLookAt(cameraPos[0], cameraLookAt[0], Vector3.Up);

            projection[1] = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, aspectRatio, 1f, farPlaneDist);
            viewMatrix[1] = Matrix.CreateLookAt(cameraPos[1], cameraLookAt[1], Vector3.Up);

            projection[2] = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, aspectRatio, 1f, farPlaneDist);
            viewMatrix[2] = Matrix.CreateLookAt(cameraPos[2], cameraLookAt[2], Vector3.Up);

            projection[3] = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4 / racerCameraZoom[1], aspectRatio, 1f, farPlaneDist);
            viewMatrix[3] = Matrix.CreateLookAt(cameraPos[3], cameraLookAt[3], Vector3.Up);

			//****DRAW ALL THE WATERINESS
			Vector3 reflCameraPos = cameraPos[0];
			reflCameraPos.Y = -cameraPos[0].Y + waterHeight * 2;
			Vector3 reflTarget = cameraLookAt[0];
			reflTarget.Y = -cameraLookAt[0].Y + waterHeight * 2;

			Vector3 cameraRight = -direction;
			cameraRight.Y = -direction.Y;
			cameraRight.Normalize();

			reflectionViewMatrix = Matrix.CreateLookAt(reflCameraPos, reflTarget, Vector3.Up);

			if (waterOn)
			{
				DrawRefractionMap();
				DrawReflectionMap();
			}

			ScreenManager.GraphicsDevice.Viewport = fullViewport;

            ScreenManager.GraphicsDevice.Clear(ClearOptions.Target, Color.Black, 0, 0);

            // SpriteBatch changes blend, depth and sampler states, so these are set back before
            // any 3D drawing.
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

			// The blackboard and both minimaps cover panes 1 and 2, the overhead views, using
			// those panes' title-safe areas.
			spriteBatch.Draw(ScreenManager.blackboard, splitViewport[1].TitleSafeArea, Color.White);
			spriteBatch.Draw(ScreenManager.blackboard, splitViewport[2].TitleSafeArea, Color.White);

            spriteBatch.Draw(map, mapTangle, Color.White);
            spriteBatch.Draw(map, mapTangle2, Color.White);

            Vector2 markerPos = new Vector2();
            // Maps world X and Z from -1275..1275 onto the 300-pixel square. X 0 lands 150 pixels
            // in, at 330 on the first map. The marker turns by the negated bearing.
            markerPos.X = (racerPos[0].X + 1275) / (1275 + 1275) * mapTangle.Width + mapTangle.X;
            markerPos.Y = (racerPos[0].Z + 1275) / (1275 + 1275) * mapTangle.Height + mapTangle.Y;
            Rectangle markerTangle = new Rectangle((int)markerPos.X, (int)markerPos.Y, 30, 30);

            spriteBatch.Draw(marker, markerTangle, null, playerColours[0], -racerBearing[0], new Vector2(30, 30), SpriteEffects.None, 0f);

            markerPos.X = (racerPos[1].X + 1275) / (1275 + 1275) * mapTangle.Width + mapTangle.X;
            markerPos.Y = (racerPos[1].Z + 1275) / (1275 + 1275) * mapTangle.Height + mapTangle.Y;
            markerTangle = new Rectangle((int)markerPos.X, (int)markerPos.Y, 30, 30);

            spriteBatch.Draw(marker, markerTangle, null, playerColours[1], -racerBearing[1], new Vector2(30, 30), SpriteEffects.None, 0f);


            markerPos.X = (racerPos[0].X + 1275) / (1275 + 1275) * mapTangle2.Width + mapTangle2.X;
            markerPos.Y = (racerPos[0].Z + 1275) / (1275 + 1275) * mapTangle2.Height + mapTangle2.Y;
            markerTangle = new Rectangle((int)markerPos.X, (int)markerPos.Y, 30, 30);

            spriteBatch.Draw(marker, markerTangle, null, playerColours[0], -racerBearing[0], new Vector2(30, 30), SpriteEffects.None, 0f);

            markerPos.X = (racerPos[1].X + 1275) / (1275 + 1275) * mapTangle2.Width + mapTangle2.X;
            markerPos.Y = (racerPos[1].Z + 1275) / (1275 + 1275) * mapTangle2.Height + mapTangle2.Y;
            markerTangle = new Rectangle((int)markerPos.X, (int)markerPos.Y, 30, 30);

            spriteBatch.Draw(marker, markerTangle, null, playerColours[1], -racerBearing[1], new Vector2(30, 30), SpriteEffects.None, 0f);

            Vector2 finishLinePosition = new Vector2();
            finishLinePosition.X = (FinishLinePos.X + 1275) / (1275 + 1275) * mapTangle.Width + mapTangle.X;
            finishLinePosition.Y = (FinishLinePos.Z + 1275) / (1275 + 1275) * mapTangle.Height + mapTangle.Y;
            Rectangle finishLineRectangle = new Rectangle((int)finishLinePosition.X, (int)finishLinePosition.Y, 10, 40);

            spriteBatch.Draw(finishLineTEX, finishLineRectangle, null, Color.White, MathHelper.PiOver2 - FinishLineRot, new Vector2(0, 120), SpriteEffects.None, 0f);

            finishLinePosition = new Vector2();
            finishLinePosition.X = (FinishLinePos.X + 1275) / (1275 + 1275) * mapTangle2.Width + mapTangle2.X;
            finishLinePosition.Y = (FinishLinePos.Z + 1275) / (1275 + 1275) * mapTangle2.Height + mapTangle2.Y;
            finishLineRectangle = new Rectangle((int)finishLinePosition.X, (int)finishLinePosition.Y, 10, 40);

            spriteBatch.Draw(finishLineTEX, finishLineRectangle, null, Color.White, MathHelper.PiOver2 - FinishLineRot, new Vector2(0, 120), SpriteEffects.None, 0f);


			// Racer 0's lap line sits just below the top-left pane. Racer 1's sits 35 pixels above
			// the bottom of the top-right pane.
			spriteBatch.DrawString(gameFont, ScreenManager.multiplayerNames[0] + "  -  Lap  " + lap[0] + " / " + ScreenManager.multiplayerNumberOfLaps, new Vector2(100, splitViewport[0].Height + 10), playerColours[0], 0, Vector2.Zero, 0.65f, SpriteEffects.None, 0);

			spriteBatch.DrawString(gameFont, ScreenManager.multiplayerNames[1] + "  -  Lap  " + lap[1] + " / " + ScreenManager.multiplayerNumberOfLaps, new Vector2(100 + splitViewport[0].Width, splitViewport[0].Height - 35), playerColours[1], 0, Vector2.Zero, 0.65f, SpriteEffects.None, 0);



            // The place comes from finished, and its colour from ScreenManager.rankingColors at
            // place − 1. Racer 1's text is offset into the bottom-right pane.
            if (finished[0] > 0) {
                spriteBatch.DrawString(bigFont, getPlaceString(finished[0]), new Vector2(150, 10), ScreenManager.rankingColors[finished[0] - 1]);
            }
            if (finished[1] > 0) {
                spriteBatch.DrawString(bigFont, getPlaceString(finished[1]), new Vector2(150 + splitViewport[3].X, 10 + splitViewport[3].Y), ScreenManager.rankingColors[finished[1] - 1]);
            }

            // Phases 1, 2 and 3 show 3, 2 and 1 in both chase panes.
            if (state < 4 && state > 0) {
                spriteBatch.DrawString(bigFont, (4 - state).ToString(), new Vector2(150, 10), playerColours[0]);
                spriteBatch.DrawString(bigFont, (4 - state).ToString(), new Vector2(150 + splitViewport[3].X, 10 + splitViewport[3].Y), playerColours[1]);
            }
			spriteBatch.End();
			
			// Darkens the whole screen while the screen transitions on or off.
			if (TransitionPosition > 0)
				ScreenManager.FadeBackBufferToBlack(255 - TransitionAlpha);

		}

        /// <summary>
        /// Any place other than 1 to 3 reads 4th, including 0.
        /// </summary>
        public string getPlaceString(int place) {
            if (place == 1)
                return "1st";
            else if (place == 2)
                return "2nd";
            else if (place == 3)
                return "3rd";
            else
                return "4th";
        }

		/// <summary>
		/// Draws all four panes into shared full-screen targets: a normal-depth pass when edge
		/// detection is on, then the shaded scene, then the post-process onto the back buffer. The
		/// panes share one target and are kept apart only by viewport.
		/// </summary>
		public void drawArtyFarty()
		{
            // Swaps the BasicEffects on track, bumpers and scenery for cartoon clones, once. From
            // then on those three must only be drawn through drawPartArtyFarty, which sets their
            // technique; lightModel and alphaModel cast to BasicEffect and would throw.
            if (changeEffect) {
                ChangeEffectUsedByModel(track, cartoonEffect);
                ChangeEffectUsedByModel(bumpers, cartoonEffect);
                ChangeEffectUsedByModel(scenery, cartoonEffect);
                changeEffect = false;
            }

            //First draw the model's normal and depth into a render target.
            ScreenManager.GraphicsDevice.SetRenderTarget(0, normalDepthRenderTarget);
            ScreenManager.GraphicsDevice.Clear(Color.Black);

            // One pass per pane. The normal-depth pass only runs with edge
            // detection on.
            for (int i = 0; i < 4; i++)
			{
                // Only track, bumpers and scenery use the NormalDepth technique. The finish line,
                // terrain, racers and water draw with their usual effects into this target, and
                // the sky dome is left out.
                if (Settings.EnableEdgeDetect)
                {
                    ScreenManager.GraphicsDevice.Viewport = splitViewport[i];


                    drawPartArtyFarty(track, Vector3.Zero, 0, "NormalDepth", i);
                    drawPartArtyFarty(bumpers, Vector3.Zero, 0, "NormalDepth", i);
                    drawPartArtyFarty(scenery, Vector3.Zero, 0, "NormalDepth", i);
                    drawPart(FinishLine, FinishLinePos, FinishLineRot, i);


                    drawPart(terrain, Vector3.Zero, 0, i);

                    for (int j = 0; j < numPlayers; j++)
                    {
                        Matrix[] transforms = racerAnimationPlayer[j].GetSkinTransforms();
                        // The racer's world transform, a quarter turn about X, the bearing turn
                        // and the move to its position, is folded into the View parameter along
                        // with the pane's view.
                        Matrix racerWorldView = Matrix.CreateRotationX(-MathHelper.PiOver2) * Matrix.CreateRotationY(racerBearing[j]) * Matrix.CreateTranslation(racerPos[j]) * Matrix.CreateLookAt(cameraPos[i], cameraLookAt[i], Vector3.Up);

                        foreach (ModelMesh mesh in racer[j].Meshes)
                        {
                            foreach (Effect effect in mesh.Effects)
                            {
                                effect.Parameters["Bones"].SetValue(transforms);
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

            //render the scene into the renderTarget (if necessary)
            if (Settings.EnableEdgeDetect || Settings.EnableSketch)
                ScreenManager.GraphicsDevice.SetRenderTarget(0, sceneRenderTarget);
            else ScreenManager.GraphicsDevice.SetRenderTarget(0, null);

            ScreenManager.GraphicsDevice.Clear(Color.Black);

            string technique;
            if (Settings.EnableToonShading)
                technique = "Toon";
            else technique = "Lambert";

			for (int i = 0; i < 4; i++)
			{
                ScreenManager.GraphicsDevice.Viewport = splitViewport[i];

                drawPartArtyFarty(track, Vector3.Zero, 0, technique, i);
                drawPartArtyFarty(bumpers, Vector3.Zero, 0, technique, i);
                drawPartArtyFarty(scenery, Vector3.Zero, 0, technique, i);

                drawPart(FinishLine, FinishLinePos, FinishLineRot, i);


                drawPart(terrain, Vector3.Zero, 0, i);
                // The sky dome is centred on each pane's camera, so it surrounds that viewer.
                drawPart(skyDome, cameraPos[i], skyDomeRot, i);

				if (waterOn)
					DrawWater(time, i);

				for (int j = 0; j < numPlayers; j++)
				{
                    
                    Matrix[] transforms = racerAnimationPlayer[j].GetSkinTransforms();
                    Matrix racerWorldView = Matrix.CreateRotationX(-MathHelper.PiOver2) * Matrix.CreateRotationY(racerBearing[j]) * Matrix.CreateTranslation(racerPos[j]) * Matrix.CreateLookAt(cameraPos[i], cameraLookAt[i], Vector3.Up);
                    
                    foreach (ModelMesh mesh in racer[j].Meshes)
                    {
                        foreach (Effect effect in mesh.Effects)
                        {
                            effect.Parameters["Bones"].SetValue(transforms);
                            effect.Parameters["View"].SetValue(racerWorldView);
                            effect.Parameters["Projection"].SetValue(projection[i]);
                        }

                        mesh.Draw();
                    }

				}
			}

            //Final Stage of Arty stuff - do the post processing effects!
            if (Settings.EnableEdgeDetect || Settings.EnableSketch)
            {
                ScreenManager.GraphicsDevice.SetRenderTarget(0, null);
                ApplyPostprocess();
            }
		}

        /// <summary>
        /// Draws sceneRenderTarget full-screen through one technique of the post-process effect:
        /// edge detection with colour or mono sketch, edge detection alone, or a sketch alone.
        /// Sketch parameters are set only when sketching is on, and the normal-depth texture only
        /// with edge detection.
        /// </summary>
        private void ApplyPostprocess()
        {
            EffectParameterCollection parameters = postprocessEffect.Parameters;

            if (Settings.EnableSketch)
            {
                parameters["SketchThreshold"].SetValue(Settings.SketchThreshold);
                parameters["SketchBrightness"].SetValue(Settings.SketchBrightness);
                parameters["SketchJitter"].SetValue(sketchJitter);
                parameters["SketchTexture"].SetValue(sketchTexture);
            }

            string techniqueName;


            if (Settings.EnableEdgeDetect)
            {
                // The resolution passed to the shader is the scene target's size, the full back
                // buffer, not a single pane.
                Vector2 resolution = new Vector2(sceneRenderTarget.Width, sceneRenderTarget.Height);
                Texture2D normalDepthTexture = normalDepthRenderTarget.GetTexture();

                parameters["EdgeWidth"].SetValue(Settings.EdgeWidth);
                parameters["EdgeIntensity"].SetValue(Settings.EdgeIntensity);
                parameters["ScreenResolution"].SetValue(resolution);
                parameters["NormalDepthTexture"].SetValue(normalDepthTexture);

                if (Settings.EnableSketch)
                {
                    if (Settings.SketchInColor)
                        techniqueName = "EdgeDetectColorSketch";
                    else
                        techniqueName = "EdgeDetectMonoSketch";
                }
                else
                    techniqueName = "EdgeDetect";
            }
            else
            {
                if (Settings.SketchInColor)
                    techniqueName = "ColorSketch";
                else
                    techniqueName = "MonoSketch";
            }

            postprocessEffect.CurrentTechnique = postprocessEffect.Techniques[techniqueName];

            // SpriteBatch in Immediate mode sets its own shaders at Begin, so the effect pass must
            // begin after it and end after spriteBatch.End for the quad to use it.
            spriteBatch.Begin(SpriteBlendMode.None, SpriteSortMode.Immediate, SaveStateMode.None);

            postprocessEffect.Begin();
            postprocessEffect.CurrentTechnique.Passes[0].Begin();

            spriteBatch.Draw(sceneRenderTarget.GetTexture(), Vector2.Zero, Color.White);
            spriteBatch.End();

            postprocessEffect.CurrentTechnique.Passes[0].End();
            postprocessEffect.End();
        }

        /// <summary>
        /// Works like drawPart, but first selects the technique by name on every effect. So the
        /// model's effects must be the cartoon clones, which provide NormalDepth, Toon and Lambert.
        /// Each call turns blending and alpha test off and depth testing on.
        /// </summary>
        public void drawPartArtyFarty(Model model, Vector3 modelPos, float modelBearing, string effectTechniqueName, int cameraNumber)
        {
            RenderState renderState = ScreenManager.GraphicsDevice.RenderState;

            renderState.AlphaBlendEnable = false;
            renderState.AlphaTestEnable = false;
            renderState.DepthBufferEnable = true;

            Matrix[] bonetransforms = new Matrix[model.Bones.Count];
            model.CopyAbsoluteBoneTransformsTo(bonetransforms);

            // Draw the model. A model can have multiple meshes, so loop.
            foreach (ModelMesh mesh in model.Meshes)
            {
                // A mesh can have multiple effects (usually one per mesh part).
                foreach (Effect effect in mesh.Effects)
                {
                    effect.CurrentTechnique = effect.Techniques[effectTechniqueName];

                    Matrix world = bonetransforms[mesh.ParentBone.Index] * Matrix.CreateRotationY(modelBearing) * Matrix.CreateTranslation(modelPos);

                    effect.Parameters["World"].SetValue(world);
                    effect.Parameters["View"].SetValue(viewMatrix[cameraNumber]);
                    effect.Parameters["Projection"].SetValue(projection[cameraNumber]);
                }

                mesh.Draw();
            }
        }

        // Replaces the effects used by the model's meshes with clones of the replacement effect, keeping their textures.
        private static void ChangeEffectUsedByModel(Model model,Effect replacementEffect)
        {
            try
            {
                // Table mapping the original effects to our replacement versions.
                Dictionary<Effect, Effect> effectMapping = new Dictionary<Effect, Effect>();

                // Mesh parts that shared one BasicEffect share one clone through the dictionary.
                // Any failure, such as a part whose effect is no longer a BasicEffect, ends the
                // whole swap in the empty catch. Meshes already done stay swapped and the rest
                // keep their BasicEffects.
                foreach (ModelMesh mesh in model.Meshes)
                {
                    // First pass over the mesh parts: make replacement effect objects.
                    foreach (BasicEffect oldEffect in mesh.Effects)
                    {
                        if (!effectMapping.ContainsKey(oldEffect))
                        {
                            Effect newEffect = replacementEffect.Clone(replacementEffect.GraphicsDevice);

                            // Copy across the texture from the original effect.
                            newEffect.Parameters["Texture"].SetValue(oldEffect.Texture);
                            newEffect.Parameters["TextureEnabled"].SetValue(oldEffect.TextureEnabled);

                            effectMapping.Add(oldEffect, newEffect);
                        }
                    }

                    // Second pass over the mesh parts: set the replacement effects.
                    foreach (ModelMeshPart meshPart in mesh.MeshParts)
                    {
                        // Looked up by the part's current effect, the same key the first pass
                        // used.
                        meshPart.Effect = effectMapping[meshPart.Effect];
                    }
                }
            }
            catch { }
        }

		/// <summary>
		/// Sets World, View and Projection by name on every effect of the model. The model is
		/// turned by modelBearing about Y, then moved to modelPos.
		/// </summary>
		public void drawPart(Model model, Vector3 modelPos, float modelBearing, int camNumber)
		{
			// Absolute bone transforms are recomputed on every call, so each mesh is placed by its
			// parent bone before the model's turn and move are applied.
			Matrix[] bonetransforms = new Matrix[model.Bones.Count];
			model.CopyAbsoluteBoneTransformsTo(bonetransforms);

			foreach (ModelMesh mesh in model.Meshes)
			{
				foreach (Effect effect in mesh.Effects)
				{
					effect.Parameters["World"].SetValue(bonetransforms[mesh.ParentBone.Index] * Matrix.CreateRotationY(modelBearing) * Matrix.CreateTranslation(modelPos));
					effect.Parameters["View"].SetValue(viewMatrix[camNumber]);
					effect.Parameters["Projection"].SetValue(projection[camNumber]);
				}

                mesh.Draw();
			}
		}
	}

}
