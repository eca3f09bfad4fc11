/*
 * Tests the hand and arm components on the example rigs directly, without a player. Each test
 * first turns the rig root by Turn, so the checks cover a root that is not at identity. Hand tests
 * set a non-identity rest on index1, calibrate offsets against a sender whose rest rotations all
 * equal Sender, then expect that streaming the sender's rest pose restores the model's rest. The
 * arm test compares two update paths. The last test checks that the X3D components copy sent
 * rotations straight into local rotations and that ResetHand restores the rest pose.
 */
using System;
using System.Collections.Generic;
using AvatarPlayer.Example;
using UnityEngine;
using Xunit;
using static AvatarPlayer.Tests.Frames;

namespace AvatarPlayer.Tests
{
    public class ComponentTests
    {
        /// <summary>
        /// Rest rotation given to index1, and the model rotation for the left forearm in the arm
        /// test.
        /// </summary>
        static readonly Quaternion Rest = Quaternion.Euler(15, -25, 35);
        /// <summary>
        /// Rest rotation of every bone of the simulated sender.
        /// </summary>
        static readonly Quaternion Sender = Quaternion.Euler(-50, 30, 10);

        /// <summary>
        /// The hand on a turned rig whose index1 bone rests turned: its standard, offsets against a
        /// sender whose rest rotations are all Sender, and the sender's rest pose streamed.
        /// </summary>
        static void CalibrateHand(Transform index1, Func<List<X3DAvatarTransform>> getStandard,
            Action<List<X3DAvatarTransform>> initOffsets, Action<List<X3DAvatarTransform>> update)
        {
            var standard = getStandard();
            // Both "6" and "7" must report Rest, although only index1 was set to Rest and its
            // child keeps identity.
            Same(Rest, standard.Find(bone => bone.Name == "6").LocalRotation);
            Same(Rest, standard.Find(bone => bone.Name == "7").LocalRotation);
            // The sender's rest pose uses the standard's bone names, each turned by Sender.
            var senderRest = standard.ConvertAll(bone => Bone(bone.Name, Sender));
            initOffsets(senderRest);
            // Both bones are moved off their rest before the update, so the update has to set them
            // rather than leave them as they were.
            index1.localRotation = Quaternion.Euler(90, 0, 0);
            index1.GetChild(0).localRotation = Quaternion.Euler(0, 90, 0);

            // Streaming the sender's own rest pose is expected to return index1 to Rest and its
            // child to identity.
            update(senderRest);

            Same(Rest, index1.localRotation);
            Same(Quaternion.identity, index1.GetChild(0).localRotation);
        }

        [Fact]
        public void HandsCalibrateAgainstTheSenderStandard()
        {
            var x3d = AvatarRig.BuildX3D().transform;
            x3d.rotation = Turn;
            var hand = x3d.Find("avatar_rig_GRP/root_JNT/body_JNT/chest_JNT/Bip001 L Clavicle/Bip001 L UpperArm/Bip001 L Forearm/L_Hand_End");
            var index1 = hand.Find("b_l_wrist/b_l_index1");
            // Index1 is given its rest before Init, so the rest it calibrates against is not
            // identity.
            index1.localRotation = Rest;
            var vrHand = hand.gameObject.AddComponent<VRAvatarHand>();
            vrHand.Init(x3d.Find("avatar_rig_GRP/root_JNT"), true);
            CalibrateHand(index1, vrHand.GetStandardHandData, vrHand.InitOffsetQDic, vrHand.UpdateHand);

            // The same check on the LOD rig, with "Bip001 L Finger1" as index1 and Bip_root passed
            // to Init.
            var lod = AvatarRig.BuildLOD().transform;
            lod.rotation = Turn;
            hand = lod.Find("Bip_root/Bip001/Bip001 Pelvis/Bip001 Spine/Bip001 Spine1/Bip001 L Clavicle/Bip001 L UpperArm/Bip001 L Forearm/Bip001 L Hand");
            index1 = hand.Find("Bip001 L Finger1");
            index1.localRotation = Rest;
            var lodHand = hand.gameObject.AddComponent<VRLOD2AvatarHand>();
            lodHand.Init(lod.Find("Bip_root"), true);
            CalibrateHand(index1, lodHand.GetStandardHandData, lodHand.InitOffsetQDic, lodHand.UpdateHand);
        }

        [Fact]
        public void ArmsCalibrateAgainstTheSenderStandard()
        {
            var root = AvatarRig.BuildLOD().transform;
            root.rotation = Turn;
            var arm = root.Find("Bip_root").gameObject.AddComponent<VRLOD2AvatarArm>();
            arm.Init(root.Find("Bip_root"));
            var sender = new X3DAvatarArmData { LUpperArm_Rotation = A, RUpperArm_Rotation = B, LForeArm_Rotation = C, RForeArm_Rotation = Sender };
            var model = new X3DAvatarArmData { LUpperArm_Rotation = B, RUpperArm_Rotation = C, LForeArm_Rotation = Rest, RForeArm_Rotation = A };
            // Offsets are set from the sender's rest and the model's rest, and the two
            // deliberately give every bone a different value.
            arm.InitOffsetQ(sender, model);

            // Sending the sender's rest pose is expected to put each bone at Turn times its model
            // value; for example, the left upper arm, sent A, lands at Turn * B.
            arm.LateUpdateArm(sender);

            Same(Turn * B, arm.LUpperArm.rotation);
            Same(Turn * C, arm.RUpperArm.rotation);
            Same(Turn * Rest, arm.LForearm.rotation);
            Same(Turn * A, arm.RForearm.rotation);

            // UpdateArm on the same data keeps the left upper arm but leaves each forearm a
            // further quarter turn about x: negative on the left, positive on the right.
            arm.UpdateArm(sender);

            Same(Turn * B, arm.LUpperArm.rotation);
            Same(Turn * Rest * Quaternion.Euler(-90, 0, 0), arm.LForearm.rotation);
            Same(Turn * A * Quaternion.Euler(90, 0, 0), arm.RForearm.rotation);
        }

        [Fact]
        public void ComponentsDriveTheRigDirectly()
        {
            var root = AvatarRig.BuildX3D().transform;
            root.rotation = Turn;
            var chest = root.Find("avatar_rig_GRP/root_JNT/body_JNT/chest_JNT");
            var arm = root.Find("avatar_rig_GRP/root_JNT").gameObject.AddComponent<X3DAvatarArm>();
            var handEnd = chest.Find("Bip001 L Clavicle/Bip001 L UpperArm/Bip001 L Forearm/L_Hand_End");
            var index1 = handEnd.Find("b_l_wrist/b_l_index1");
            var pinky1 = handEnd.Find("b_l_wrist/b_l_pinky0/b_l_pinky1");
            index1.localRotation = Rest;
            var hand = handEnd.gameObject.AddComponent<X3DAvatarHand>();
            hand.IsLeft = true;
            // IsLeft is set before Start, which the test calls itself.
            hand.Start();

            // Each arm field is expected to become the local rotation of the matching bone, even
            // with the root turned.
            arm.UpdateArm(new X3DAvatarArmData { LUpperArm_Rotation = A, RUpperArm_Rotation = B, LForeArm_Rotation = C, RForeArm_Rotation = Sender });
            // In the checks below, "6" drives index1 and "16" drives pinky1.
            hand.UpdateHand(new List<X3DAvatarTransform> { Bone("6", Quaternion.identity), Bone("16", B) });

            Same(A, chest.Find("Bip001 L Clavicle/Bip001 L UpperArm").localRotation);
            Same(B, chest.Find("Bip001 R Clavicle/Bip001 R UpperArm").localRotation);
            Same(C, chest.Find("Bip001 L Clavicle/Bip001 L UpperArm/Bip001 L Forearm").localRotation);
            Same(Sender, chest.Find("Bip001 R Clavicle/Bip001 R UpperArm/Bip001 R Forearm").localRotation);
            Same(Quaternion.identity, index1.localRotation);
            Same(B, pinky1.localRotation);

            // ResetHand is expected to restore each finger's rotation from Start: Rest for index1
            // and identity for pinky1.
            hand.ResetHand();

            Same(Rest, index1.localRotation);
            Same(Quaternion.identity, pinky1.localRotation);
        }
    }
}
