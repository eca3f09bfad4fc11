/*
 * Shared helpers for the player tests. Start sets up a player through the factory on a turned rig.
 * Bone and X3D build frame objects in the shape the players read, Json writes them as text with
 * their public fields as keys, and Same asserts that two rotations match. A, B and C are distinct
 * fixed rotations, so bones that receive swapped values give different results.
 */
using System.Collections.Generic;
using System.Text.Json;
using AvatarPlayer.Example;
using UnityEngine;
using Xunit;

namespace AvatarPlayer.Tests
{
    /// <summary>
    /// Starts a player on the example's rig, builds frames as the sender writes them, and compares
    /// rotations.
    /// </summary>
    static class Frames
    {
        public static readonly Quaternion A = Quaternion.Euler(10, 20, 30);
        public static readonly Quaternion B = Quaternion.Euler(-40, 5, 60);
        public static readonly Quaternion C = Quaternion.Euler(70, -15, 0);
        /// <summary>
        /// Start gives this rotation to the rig root; the frames built here do not use it.
        /// </summary>
        public static readonly Quaternion Turn = Quaternion.Euler(0, 90, 20);

        /// <summary>
        /// Through the factory, on the example's rig with its root turned.
        /// </summary>
        public static (IAvatarPlayer player, Transform root) Start(string avatarType, string avatarDataType)
        {
            var root = AvatarRig.Build(avatarType);
            // The root is turned after the rig is built, so each bone keeps identity local
            // rotation and only its world rotation picks up Turn.
            root.transform.rotation = Turn;
            var player = AvatarPlayerFactory.CreateAvatarPlayer(avatarType);
            player.Initialize(root, avatarDataType);
            return (player, root.transform);
        }

        public static X3DAvatarTransform Bone(string name, Quaternion rotation)
        {
            // Only Name and LocalRotation are set; every other field keeps its default.
            return new X3DAvatarTransform { Name = name, LocalRotation = rotation };
        }

        /// <summary>
        /// All four sections: body, arms, both hands (the right one only when rightHand is set)
        /// and face, turned by A, B and C.
        /// </summary>
        public static X3DAvatarData X3D(List<X3DAvatarTransform> leftHand, List<X3DAvatarTransform> rightHand = null)
        {
            return X3D(A, B, C, leftHand, rightHand);
        }

        public static X3DAvatarData X3D(Quaternion a, Quaternion b, Quaternion c, List<X3DAvatarTransform> leftHand, List<X3DAvatarTransform> rightHand = null)
        {
            // Only the body bone gets a position, (0.1, 0.2, 0.3). neckBase_JNT takes c and
            // neck_JNT takes b, the reverse of the argument order.
            var body = Bone("body_JNT", a);
            body.LocalPos = new Vector3(0.1f, 0.2f, 0.3f);
            // The right forearm reuses a, like the left upper arm. Without a right hand, the
            // anchor is null and the list is empty. The face sends two weights: 40 at index 3 and
            // 80 at index 6.
            return new X3DAvatarData
            {
                BodyData = new X3DAvatarBodyData { BodyBoneList = new List<X3DAvatarTransform> { body, Bone("neckBase_JNT", c), Bone("neck_JNT", b) } },
                ArmData = new X3DAvatarArmData { LUpperArm_Rotation = a, RUpperArm_Rotation = b, LForeArm_Rotation = c, RForeArm_Rotation = a },
                HandData = new X3DAvatarHandData
                {
                    LeftHandAnchor = Bone("LeftHandAnchor", b),
                    LeftHandBoneList = leftHand,
                    RightHandAnchor = rightHand == null ? null : Bone("RightHandAnchor", c),
                    RightHandBoneList = rightHand ?? new List<X3DAvatarTransform>(),
                },
                ExpressivData = new X3DAvatarExpressivData
                {
                    HeadBlendShapeParam = new List<X3DBlendShapeParam>
                    {
                        new X3DBlendShapeParam { Index = 3, Weight = 40 },
                        new X3DBlendShapeParam { Index = 6, Weight = 80 },
                    },
                },
            };
        }

        public static string Json(object frame)
        {
            // IncludeFields is needed because System.Text.Json skips fields by default, and the
            // frame types and Vector3 and Quaternion carry their data in public fields.
            return JsonSerializer.Serialize(frame, new JsonSerializerOptions { IncludeFields = true });
        }

        public static void Same(Quaternion expected, Quaternion actual)
        {
            // Compared component by component, so q and -q count as different here, although
            // Quaternion == treats them as equal.
            var message = $"expected {Json(expected)}, got {Json(actual)}";
            Assert.True(System.Math.Abs(expected.x - actual.x) < 1e-4 && System.Math.Abs(expected.y - actual.y) < 1e-4
                && System.Math.Abs(expected.z - actual.z) < 1e-4 && System.Math.Abs(expected.w - actual.w) < 1e-4, message);
        }
    }
}
