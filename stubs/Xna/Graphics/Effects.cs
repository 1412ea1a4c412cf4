// Stand-in for the XNA Framework 3.1: effects, whose techniques and parameters are made on first lookup and keep their values.
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// An effect. It shades nothing: parameters keep the values set, techniques only have names.
    /// </summary>
    public class Effect
    {
        internal string assetName;

        internal Effect(GraphicsDevice device, string assetName)
        {
            GraphicsDevice = device;
            this.assetName = assetName;
            Parameters = new EffectParameterCollection();
            Techniques = new EffectTechniqueCollection();
        }

        #region Properties

        public GraphicsDevice GraphicsDevice { get; private set; }
        public EffectParameterCollection Parameters { get; private set; }
        public EffectTechniqueCollection Techniques { get; private set; }
        public EffectTechnique CurrentTechnique { get; set; }

        /// <summary>The matrix last given to the "View" parameter (identity if none).</summary>
        internal Matrix ViewMatrix
        {
            get { return Parameters.GetMatrix("View"); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// A copy with the same parameter values and current technique.
        /// </summary>
        public Effect Clone(GraphicsDevice device)
        {
            Effect clone = new Effect(device, assetName);
            Parameters.CopyTo(clone.Parameters);
            if (CurrentTechnique != null)
                clone.CurrentTechnique = clone.Techniques[CurrentTechnique.Name];
            return clone;
        }

        public void Begin() { }

        public void End() { }

        /// <summary>Nothing to release: the effect shades nothing.</summary>
        public void Dispose() { }

        #endregion
    }

    /// <summary>
    /// The effect models are given: World, View and Projection are its parameters of those names.
    /// </summary>
    public class BasicEffect : Effect
    {
        internal BasicEffect(GraphicsDevice device)
            : base(device, null)
        {
            Alpha = 1;
        }

        public Matrix World
        {
            get { return Parameters.GetMatrix("World"); }
            set { Parameters["World"].SetValue(value); }
        }

        public Matrix View
        {
            get { return Parameters.GetMatrix("View"); }
            set { Parameters["View"].SetValue(value); }
        }

        public Matrix Projection
        {
            get { return Parameters.GetMatrix("Projection"); }
            set { Parameters["Projection"].SetValue(value); }
        }

        public float Alpha { get; set; }
        public Texture2D Texture { get; set; }
        public bool TextureEnabled { get; set; }

        public void EnableDefaultLighting() { }
    }

    #region Parameters

    /// <summary>
    /// An effect parameter; keeps the last value set.
    /// </summary>
    public class EffectParameter
    {
        internal object value;

        public void SetValue(bool value) { this.value = value; }
        public void SetValue(float value) { this.value = value; }
        public void SetValue(Vector2 value) { this.value = value; }
        public void SetValue(Vector3 value) { this.value = value; }
        public void SetValue(Matrix value) { this.value = value; }
        public void SetValue(Matrix[] value) { this.value = value == null ? null : (Matrix[])value.Clone(); }
        public void SetValue(Texture value) { this.value = value; }
    }

    /// <summary>
    /// An effect's parameters by name; a parameter is made the first time its name is looked up.
    /// </summary>
    public class EffectParameterCollection
    {
        Dictionary<string, EffectParameter> parameters = new Dictionary<string, EffectParameter>();

        internal EffectParameterCollection() { }

        public EffectParameter this[string name]
        {
            get
            {
                EffectParameter parameter;
                if (!parameters.TryGetValue(name, out parameter))
                    parameters[name] = parameter = new EffectParameter();
                return parameter;
            }
        }

        internal Matrix GetMatrix(string name)
        {
            EffectParameter parameter;
            if (parameters.TryGetValue(name, out parameter) && parameter.value is Matrix)
                return (Matrix)parameter.value;
            return Matrix.Identity;
        }

        internal void CopyTo(EffectParameterCollection other)
        {
            foreach (KeyValuePair<string, EffectParameter> pair in parameters)
                other[pair.Key].value = pair.Value.value;
        }
    }

    #endregion

    #region Techniques and passes

    /// <summary>
    /// A technique, known by name only; it has one pass.
    /// </summary>
    public class EffectTechnique
    {
        internal EffectTechnique(string name)
        {
            Name = name;
            Passes = new EffectPassCollection(new EffectPass());
        }

        public string Name { get; private set; }
        public EffectPassCollection Passes { get; private set; }
    }

    /// <summary>
    /// An effect's techniques by name; a technique is made the first time its name is looked up.
    /// </summary>
    public class EffectTechniqueCollection
    {
        Dictionary<string, EffectTechnique> techniques = new Dictionary<string, EffectTechnique>();

        internal EffectTechniqueCollection() { }

        public EffectTechnique this[string name]
        {
            get
            {
                EffectTechnique technique;
                if (!techniques.TryGetValue(name, out technique))
                    techniques[name] = technique = new EffectTechnique(name);
                return technique;
            }
        }
    }

    public class EffectPass
    {
        internal EffectPass() { }

        public void Begin() { }

        public void End() { }
    }

    public class EffectPassCollection : IEnumerable<EffectPass>
    {
        EffectPass[] passes;

        internal EffectPassCollection(params EffectPass[] passes) { this.passes = passes; }

        public EffectPass this[int index] { get { return passes[index]; } }

        public IEnumerator<EffectPass> GetEnumerator() { return ((IEnumerable<EffectPass>)passes).GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return passes.GetEnumerator(); }
    }

    #endregion
}
