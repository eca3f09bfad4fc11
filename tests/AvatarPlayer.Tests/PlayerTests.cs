/*
 * Drives avatar players with whole frames and checks the pose they leave on the rig. Each test
 * gets a player and its rig root from Start, serializes a frame with Json and feeds it through
 * ApplyData. It then reads back joint rotations, blend-shape weights, or the humanoid pose taken
 * with HumanPoseHandler. The X3D tests check which joint each bone entry reaches and how the hands
 * react when data is missing. Later tests check state carried between calls: a repeated frame, an
 * empty string after a real frame, and switching adapters with SetAvatarDataAdapt.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static AvatarPlayer.Tests.Frames;

namespace AvatarPlayer.Tests
{
    public class PlayerTests
    {
        const string Chest = "avatar_rig_GRP/root_JNT/body_JNT/chest_JNT";
        const string LeftHand = Chest + "/Bip001 L Clavicle/Bip001 L UpperArm/Bip001 L Forearm/L_Hand_End";
        const string RightHand = Chest + "/Bip001 R Clavicle/Bip001 R UpperArm/Bip001 R Forearm/R_Hand_End";

        [Fact]
        public void X3DAvatarPlaysX3DFrames()
        {
            var (player, root) = Start("X3D", "X3D");

            player.ApplyData(Json(X3D(new List<X3DAvatarTransform> { Bone("6", C), Bone("7", A) }, new List<X3DAvatarTransform> { Bone("16", B) })));

            var body = root.Find("avatar_rig_GRP/root_JNT/body_JNT");
            Same(Turn * A, body.rotation);
            // The expected height is written as a sum, so it is compared to five decimal places
            // rather than exactly.
            Assert.Equal(0.2f + 1.8f, body.localPosition.y, 5);
            Same(Turn * B, root.Find(Chest + "/neckBase_JNT/neck_JNT").rotation);
            Same(Turn * C, root.Find(Chest + "/neckBase_JNT").rotation);
            Same(Turn * A, root.Find(Chest + "/Bip001 L Clavicle/Bip001 L UpperArm").rotation);
            Same(Turn * C, root.Find(Chest + "/Bip001 L Clavicle/Bip001 L UpperArm/Bip001 L Forearm").rotation);
            Same(Turn * A, root.Find(Chest + "/Bip001 R Clavicle/Bip001 R UpperArm/Bip001 R Forearm").rotation);
            Same(Turn * B, root.Find(LeftHand).rotation);
            Same(Turn * C, root.Find(LeftHand + "/b_l_wrist/b_l_index1").rotation);
            Same(Turn * A, root.Find(LeftHand + "/b_l_wrist/b_l_index1/b_l_index2").rotation);
            Same(Turn * C, root.Find(RightHand).rotation);
            Same(Turn * B, root.Find(RightHand + "/b_r_wrist/b_r_pinky0/b_r_pinky1").rotation);
            var head = root.Find("head").GetComponent<SkinnedMeshRenderer>();
            Assert.Equal(40, head.GetBlendShapeWeight(3));
            Assert.Equal(80, head.GetBlendShapeWeight(6));
        }

        [Fact]
        public void RootJointTakesItsRotationOnEachFrameAlone()
        {
            var (player, root) = Start("X3D", "X3D");
            var frame = X3D(new List<X3DAvatarTransform>());
            // Inserting at index 0 puts the root joint ahead of every other bone in the frame's
            // list.
            frame.BodyData.BodyBoneList.Insert(0, Bone("root_JNT", C));

            player.ApplyData(Json(frame));
            // Sending the same frame twice shows that the root rotation is set each time, not
            // multiplied onto the previous one; after two frames root_JNT still holds C, not C *
            // C.
            player.ApplyData(Json(frame));

            Same(C, root.Find("avatar_rig_GRP/root_JNT").localRotation);
            // The body's world rotation is Turn * C * A, so the body bone's rotation is composed
            // under the rotated root joint.
            Same(Turn * C * A, root.Find("avatar_rig_GRP/root_JNT/body_JNT").rotation);
        }

        [Fact]
        public void LODAvatarPlaysLODFrames()
        {
            var (player, root) = Start("LOD", "LOD");

            player.ApplyData("{\"Muscles\":[0.5,-0.25,1]}");

            var pose = new HumanPose();
            new HumanPoseHandler(root.GetComponent<Animator>().avatar, root).GetHumanPose(ref pose);
            Assert.Equal(new[] { 0.5f, -0.25f, 1f }, pose.muscles);
            Assert.Equal(0.9f, pose.bodyPosition.y);
            Same(Quaternion.identity, pose.bodyRotation);
        }

        [Fact]
        public void MissingAnchorResetsTheHandAndIdentityFingersAreSkipped()
        {
            var (player, root) = Start("X3D", "X3D");
            var index = root.Find(LeftHand + "/b_l_wrist/b_l_index1");
            var pinky = root.Find(RightHand + "/b_r_wrist/b_r_pinky0/b_r_pinky1");
            player.ApplyData(Json(X3D(new List<X3DAvatarTransform> { Bone("6", C) }, new List<X3DAvatarTransform> { Bone("16", B) })));

            // This second frame gives the left index an identity rotation and no right-hand bones
            // at all.
            player.ApplyData(Json(X3D(new List<X3DAvatarTransform> { Bone("6", Quaternion.identity) })));

            // The index keeps the C it got from the first frame, because an identity finger
            // rotation is skipped.
            Same(Turn * C, index.rotation);
            // With no right-hand data the pinky is reset to its rest pose, not left at B.
            Same(Quaternion.identity, pinky.localRotation);
        }

        [Fact]
        public void EmptyFrameIsIgnored()
        {
            var (x3d, x3dRoot) = Start("X3D", "X3D");
            var (lod, lodRoot) = Start("LOD", "LOD");
            x3d.ApplyData(Json(X3D(new List<X3DAvatarTransform>())));
            lod.ApplyData("{\"Muscles\":[0.5,0.5]}");

            // An empty string is sent after a real frame to each kind of player; the asserts below
            // expect the earlier pose to remain.
            x3d.ApplyData("");
            lod.ApplyData("");

            Same(Turn * A, x3dRoot.Find("avatar_rig_GRP/root_JNT/body_JNT").rotation);
            var pose = new HumanPose();
            new HumanPoseHandler(null, lodRoot).GetHumanPose(ref pose);
            Assert.Equal(new[] { 0.5f, 0.5f }, pose.muscles);
        }

        [Fact]
        public void SwitchingTheAdapterKeepsPlaying()
        {
            var (lod, lodRoot) = Start("LOD", "X3D");
            // The player is switched to the LOD adapter and then back to X3D, with one frame
            // played under each.
            lod.SetAvatarDataAdapt("LOD");
            lod.ApplyData("{\"Muscles\":[0.5,0.25]}");
            lod.SetAvatarDataAdapt("X3D");
            lod.ApplyData(Json(X3D(new List<X3DAvatarTransform> { Bone("6", C), Bone("7", A) })));
            var (x3d, x3dRoot) = Start("X3D", "X3D");
            x3d.SetAvatarDataAdapt("X3D");
            x3d.ApplyData(Json(X3D(new List<X3DAvatarTransform>())));

            var pose = new HumanPose();
            new HumanPoseHandler(null, lodRoot).GetHumanPose(ref pose);
            // The muscles still hold the LOD frame's values, so the X3D frame sent afterwards did
            // not change the pose.
            Assert.Equal(new[] { 0.5f, 0.25f }, pose.muscles);
            // A player started with the LOD model gets the LOD X3D adapter when switched to "X3D".
            Assert.IsType<LODAvatarAdaptX3D>(lod.AvatarDataAdpat);
            // Within its first 6 seconds the X3D adapter leaves the rig to the Animator.
            Assert.True(lodRoot.GetComponent<Animator>().enabled);
            Same(Turn * A, x3dRoot.Find("avatar_rig_GRP/root_JNT/body_JNT").rotation);
        }
    }
}
