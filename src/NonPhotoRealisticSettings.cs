namespace PenyFarthingRacer
{
    /// <summary>
    /// One non-photorealistic look for the gameplay screens: toon shading, edge detection and
    /// the sketch (hatching) overlay, with their values.
    /// </summary>
    class NonPhotoRealisticSettings
    {
        #region Properties
        public bool EnableToonShading { get; private set; }
        public bool EnableEdgeDetect { get; private set; }
        public float EdgeWidth { get; private set; }
        public float EdgeIntensity { get; private set; }
        public bool EnableSketch { get; private set; }
        public bool SketchInColor { get; private set; }
        public float SketchThreshold { get; private set; }
        public float SketchBrightness { get; private set; }

        /// <summary>
        /// Seconds between moves of the sketch texture; 0 keeps it still.
        /// </summary>
        public float SketchJitterSpeed { get; private set; }
        #endregion

        #region Initialization
        /// <summary>
        /// The name only labels the look at the call site; nothing reads it back.
        /// </summary>
        public NonPhotoRealisticSettings(string name, bool enableToonShading, bool enableEdgeDetect,
                                         float edgeWidth, float edgeIntensity,
                                         bool enableSketch, bool sketchInColor,
                                         float sketchThreshold, float sketchBrightness,
                                         float sketchJitterSpeed)
        {
            EnableToonShading = enableToonShading;
            EnableEdgeDetect = enableEdgeDetect;
            EdgeWidth = edgeWidth;
            EdgeIntensity = edgeIntensity;
            EnableSketch = enableSketch;
            SketchInColor = sketchInColor;
            SketchThreshold = sketchThreshold;
            SketchBrightness = sketchBrightness;
            SketchJitterSpeed = sketchJitterSpeed;
        }
        #endregion
    }
}
