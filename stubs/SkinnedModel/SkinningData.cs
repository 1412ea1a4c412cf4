// Replacement for the SkinnedModel library: the skeleton and clips a racer model carries as its Tag.
#region Using Statements
using System.Collections.Generic;
using Microsoft.Xna.Framework;
#endregion

namespace SkinnedModel
{
    /// <summary>
    /// A skinned model's skeleton (bind pose, inverse bind pose, each bone's parent, bone
    /// indices by name) and its animation clips by name.
    /// </summary>
    public class SkinningData
    {
        public SkinningData(List<Matrix> bindPose, List<Matrix> inverseBindPose,
                            List<int> skeletonHierarchy, Dictionary<string, int> boneIndices,
                            Dictionary<string, AnimationClip> animationClips)
        {
            BindPose = bindPose;
            InverseBindPose = inverseBindPose;
            SkeletonHierarchy = skeletonHierarchy;
            BoneIndices = boneIndices;
            AnimationClips = animationClips;
        }

        /// <summary>
        /// Each bone's transform relative to its parent when the model is at rest.
        /// </summary>
        public List<Matrix> BindPose { get; private set; }

        /// <summary>
        /// Each bone's inverse world transform at rest, taking a vertex into the bone's space.
        /// </summary>
        public List<Matrix> InverseBindPose { get; private set; }

        /// <summary>
        /// Each bone's parent index (-1 for the root); a parent comes before its children.
        /// </summary>
        public List<int> SkeletonHierarchy { get; private set; }

        public Dictionary<string, int> BoneIndices { get; private set; }

        public Dictionary<string, AnimationClip> AnimationClips { get; private set; }
    }
}
