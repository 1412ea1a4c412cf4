// Replacement for the SkinnedModel library: plays a clip and composes bone, world and skin transforms.
#region Using Statements
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
#endregion

namespace SkinnedModel
{
    /// <summary>
    /// Plays one clip of a skinned model: bone transforms (relative to the parent) from the
    /// keyframes, world transforms down the skeleton, and skin transforms for the effect.
    /// </summary>
    public class AnimationPlayer
    {
        #region Fields
        SkinningData skinningData;
        AnimationClip currentClip;
        TimeSpan currentTime;
        int currentKeyframe;

        Matrix[] boneTransforms;
        Matrix[] worldTransforms;
        Matrix[] skinTransforms;
        #endregion

        public AnimationPlayer(SkinningData skinningData)
        {
            this.skinningData = skinningData;

            boneTransforms = new Matrix[skinningData.BindPose.Count];
            worldTransforms = new Matrix[skinningData.BindPose.Count];
            skinTransforms = new Matrix[skinningData.BindPose.Count];

            skinningData.BindPose.CopyTo(boneTransforms, 0);
        }

        /// <summary>
        /// Starts the clip from its beginning, with every bone at its bind pose.
        /// </summary>
        public void StartClip(AnimationClip clip)
        {
            currentClip = clip;
            currentTime = TimeSpan.Zero;
            currentKeyframe = 0;

            skinningData.BindPose.CopyTo(boneTransforms, 0);
        }

        /// <summary>
        /// Advances the clip and rebuilds all three sets of transforms.
        /// </summary>
        public void Update(TimeSpan time, bool relativeToCurrentTime, Matrix rootTransform)
        {
            UpdateBoneTransforms(time, relativeToCurrentTime);
            UpdateWorldTransforms(rootTransform, boneTransforms);
            UpdateSkinTransforms();
        }

        /// <summary>
        /// Moves to the given time (or that much further on), looping at the clip's end, and
        /// applies every keyframe up to it.
        /// </summary>
        public void UpdateBoneTransforms(TimeSpan time, bool relativeToCurrentTime)
        {
            if (relativeToCurrentTime)
                time += currentTime;

            if (currentClip.Duration > TimeSpan.Zero)
                time = TimeSpan.FromTicks(time.Ticks % currentClip.Duration.Ticks);

            // Going back in time replays the clip from its start.
            if (time < currentTime)
            {
                currentKeyframe = 0;
                skinningData.BindPose.CopyTo(boneTransforms, 0);
            }

            currentTime = time;

            List<Keyframe> keyframes = currentClip.Keyframes;

            while (currentKeyframe < keyframes.Count && keyframes[currentKeyframe].Time <= currentTime)
            {
                Keyframe keyframe = keyframes[currentKeyframe];
                boneTransforms[keyframe.Bone] = keyframe.Transform;
                currentKeyframe++;
            }
        }

        /// <summary>
        /// Composes world transforms from the given bone transforms: the root's is placed by
        /// rootTransform, each other bone's follows its parent's.
        /// </summary>
        public void UpdateWorldTransforms(Matrix rootTransform, Matrix[] boneTransforms)
        {
            worldTransforms[0] = boneTransforms[0] * rootTransform;

            for (int bone = 1; bone < worldTransforms.Length; bone++)
            {
                int parentBone = skinningData.SkeletonHierarchy[bone];
                worldTransforms[bone] = boneTransforms[bone] * worldTransforms[parentBone];
            }
        }

        /// <summary>
        /// Skin transforms: from the bind pose into each bone's current world placement.
        /// </summary>
        public void UpdateSkinTransforms()
        {
            for (int bone = 0; bone < skinTransforms.Length; bone++)
                skinTransforms[bone] = skinningData.InverseBindPose[bone] * worldTransforms[bone];
        }

        public Matrix[] GetBoneTransforms()
        {
            return boneTransforms;
        }

        public Matrix[] GetSkinTransforms()
        {
            return skinTransforms;
        }
    }
}
