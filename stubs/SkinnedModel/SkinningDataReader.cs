// Replacement for the SkinnedModel library: reads a racer model's SkinningData tag from its tokens.
#region Using Statements
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
#endregion

namespace SkinnedModel
{
    /// <summary>
    /// Reads, token by token: boneCount, then per bone its name, parent index (-1 for the root,
    /// parents before children), bind pose and inverse bind pose (16 numbers each, M11..M44);
    /// then clipCount, then per clip its name as a word count and the words, duration in
    /// seconds, keyframeCount, and per keyframe (in time order) bone, time in seconds, transform.
    /// </summary>
    public class SkinningDataReader : ContentTypeReader<SkinningData>
    {
        protected override SkinningData Read(ContentReader input, SkinningData existingInstance)
        {
            List<Matrix> bindPose = new List<Matrix>();
            List<Matrix> inverseBindPose = new List<Matrix>();
            List<int> skeletonHierarchy = new List<int>();
            Dictionary<string, int> boneIndices = new Dictionary<string, int>();
            Dictionary<string, AnimationClip> animationClips = new Dictionary<string, AnimationClip>();

            int boneCount = input.ReadInt32();
            for (int bone = 0; bone < boneCount; bone++)
            {
                boneIndices.Add(input.ReadString(), bone);
                skeletonHierarchy.Add(input.ReadInt32());
                bindPose.Add(input.ReadMatrix());
                inverseBindPose.Add(input.ReadMatrix());
            }

            int clipCount = input.ReadInt32();
            for (int clip = 0; clip < clipCount; clip++)
            {
                string[] words = new string[input.ReadInt32()];
                for (int i = 0; i < words.Length; i++)
                    words[i] = input.ReadString();

                TimeSpan duration = TimeSpan.FromSeconds(input.ReadSingle());

                List<Keyframe> keyframes = new List<Keyframe>();
                int keyframeCount = input.ReadInt32();
                for (int i = 0; i < keyframeCount; i++)
                    keyframes.Add(new Keyframe(input.ReadInt32(), TimeSpan.FromSeconds(input.ReadSingle()),
                                               input.ReadMatrix()));

                animationClips.Add(string.Join(" ", words), new AnimationClip(duration, keyframes));
            }

            return new SkinningData(bindPose, inverseBindPose, skeletonHierarchy, boneIndices, animationClips);
        }
    }
}
