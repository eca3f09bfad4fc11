/*
 * Drives a humanoid avatar from JSON that carries an array of muscle values. Initialize finds the
 * first Animator under the root and builds a HumanPoseHandler from its avatar and transform.
 * ApplyData parses each non-empty JSON string into HumanPoseData and writes its muscles as a pose.
 * Uninitialize disposes the handler, after which ApplyData still parses but changes nothing.
 */
using UnityEngine;
using System;

namespace AvatarPlayer
{
    [Serializable]
    public class HumanPoseData
    {
        public float[] Muscles;
    }

    [AvatarFlag(Const.LOD)]
    public class LODAvatarAdaptLOD : LODAvatarAdaptBase
    {
        private Animator _animator;
        private HumanPoseHandler _humanposehandler;

        public override string Version { get; } = "v1.0.0";
        public override string AvatarDataType { get; } = Const.LOD;


        public override void Initialize(GameObject root)
        {
            if (root)
            {
                _animator = root.GetComponentInChildren<Animator>();
                // Disposes the handler from an earlier Initialize before building a new one, so
                // calling Initialize again replaces it rather than leaving the old one open.
                _humanposehandler?.Dispose();
                _humanposehandler = new HumanPoseHandler(_animator.avatar, _animator.transform);
            }
        }

        public override void ApplyData(string data)
        {
            if (!string.IsNullOrEmpty(data))
            {
                HumanPoseData humanPoseData = JsonUtility.FromJson<HumanPoseData>(data);
                if (humanPoseData != null)
                {
                    UpdateHumanPose(humanPoseData);
                }
            }
        }

        public override void Uninitialize()
        {
            _humanposehandler?.Dispose();
            _humanposehandler = null;
        }

        private void UpdateHumanPose(HumanPoseData humanPoseData)
        {
            if (_humanposehandler != null)
            {
                HumanPose humanPose = new HumanPose();

                // Body position is fixed 0.9 units up with identity rotation, so only the muscle
                // values from the data change the pose.
                humanPose.bodyPosition = Vector3.up * 0.9f;
                humanPose.bodyRotation = Quaternion.identity;
                humanPose.muscles = humanPoseData.Muscles;

                _humanposehandler.SetHumanPose(ref humanPose);
            }
        }
    }
}
