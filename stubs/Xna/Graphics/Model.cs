// Stand-in for the XNA Framework 3.1: models (one mesh, one part, one bone); drawing a mesh goes to the text screen.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// A model: one root bone and one mesh with one part, whose effect is a BasicEffect.
    /// </summary>
    public class Model
    {
        internal string assetName;

        internal Model(string assetName, object tag)
        {
            this.assetName = assetName;
            Tag = tag;
            Root = new ModelBone(0, null, Matrix.Identity);
            Bones = new ModelBoneCollection(new ModelBone[] { Root });
            ModelMeshPart part = new ModelMeshPart(new BasicEffect(null));
            Meshes = new ModelMeshCollection(new ModelMesh[] { new ModelMesh(this, Root, part) });
        }

        public object Tag { get; set; }
        public ModelBone Root { get; private set; }
        public ModelBoneCollection Bones { get; private set; }
        public ModelMeshCollection Meshes { get; private set; }

        /// <summary>
        /// Each bone's transform combined with its parents' (parents come before children).
        /// </summary>
        public void CopyAbsoluteBoneTransformsTo(Matrix[] destinationBoneTransforms)
        {
            for (int i = 0; i < Bones.Count; i++)
            {
                ModelBone bone = Bones[i];
                destinationBoneTransforms[i] = bone.Parent == null ? bone.Transform
                    : bone.Transform * destinationBoneTransforms[bone.Parent.Index];
            }
        }
    }

    public class ModelBone
    {
        internal ModelBone(int index, ModelBone parent, Matrix transform)
        {
            Index = index;
            Parent = parent;
            Transform = transform;
        }

        public int Index { get; private set; }
        public ModelBone Parent { get; private set; }
        public Matrix Transform { get; set; }
    }

    /// <summary>
    /// A mesh. Draw records the model's name and the eye of the View its first effect holds.
    /// </summary>
    public class ModelMesh
    {
        Model model;

        internal ModelMesh(Model model, ModelBone parentBone, params ModelMeshPart[] parts)
        {
            this.model = model;
            ParentBone = parentBone;
            MeshParts = new ModelMeshPartCollection(parts);
            Effects = new ModelEffectCollection(MeshParts);
        }

        public ModelBone ParentBone { get; private set; }
        public ModelMeshPartCollection MeshParts { get; private set; }
        public ModelEffectCollection Effects { get; private set; }

        public void Draw()
        {
            Matrix view = Effects[0].ViewMatrix;
            TextScreen.Mesh(model.assetName, Matrix.Invert(view).Translation);
        }
    }

    public class ModelMeshPart
    {
        internal ModelMeshPart(Effect effect) { Effect = effect; }

        public Effect Effect { get; set; }
    }

    #region Collections

    public class ModelBoneCollection : ReadOnlyCollection<ModelBone>
    {
        internal ModelBoneCollection(IList<ModelBone> bones) : base(bones) { }
    }

    public class ModelMeshCollection : ReadOnlyCollection<ModelMesh>
    {
        internal ModelMeshCollection(IList<ModelMesh> meshes) : base(meshes) { }
    }

    public class ModelMeshPartCollection : ReadOnlyCollection<ModelMeshPart>
    {
        internal ModelMeshPartCollection(IList<ModelMeshPart> parts) : base(parts) { }
    }

    /// <summary>
    /// The distinct effects of a mesh's parts, read afresh each time so a part's new effect shows.
    /// </summary>
    public class ModelEffectCollection : IEnumerable<Effect>
    {
        ModelMeshPartCollection parts;

        internal ModelEffectCollection(ModelMeshPartCollection parts) { this.parts = parts; }

        List<Effect> Current()
        {
            List<Effect> effects = new List<Effect>();
            foreach (ModelMeshPart part in parts)
                if (!effects.Contains(part.Effect))
                    effects.Add(part.Effect);
            return effects;
        }

        public Effect this[int index] { get { return Current()[index]; } }

        public IEnumerator<Effect> GetEnumerator() { return Current().GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    #endregion
}
