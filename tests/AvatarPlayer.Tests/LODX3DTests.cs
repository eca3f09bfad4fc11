using System.Collections.Generic;
using System.IO;
using System.Threading;
using UnityEngine;
using Xunit;
using static AvatarPlayer.Tests.Frames;

// The LOD adapter fills a static map on its first Initialize, and the tests below put a
// calibration file where every LOD X3D adapter reads it: no test runs beside another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AvatarPlayer.Tests
{
    public class LODX3DTests
    {
        const string Config = "YearEndSummaryApp/Commonality/AvatarConfig/LODAvatar.json";
        const string Forearm = "Bip_root/Bip001/Bip001 Pelvis/Bip001 Spine/Bip001 Spine1/Bip001 L Clavicle/Bip001 L UpperArm/Bip001 L Forearm";
        const string Neck = "Bip_root/Bip001/Bip001 Pelvis/Bip001 Spine/Bip001 Spine1/Bip001 Neck";

        static readonly Quaternion D = Quaternion.Euler(25, -35, 50);
        static readonly Quaternion E = Quaternion.Euler(-60, 10, 15);
        static readonly Quaternion F = Quaternion.Euler(5, 80, -20);

        [Fact]
        public void LODAvatarPlaysX3DFramesAfterTheAnimator()
        {
            // The LOD model's rest pose in an AssetBundles copy, which wins over StreamingAssets; the
            // sender's rest pose stays identity, so each offset is the model's rest rotation.
            var copy = Path.Combine(LODAvatarAdaptX3D.GetParentPath(Application.dataPath), "AssetBundles/Configs", Config);
            Directory.CreateDirectory(Path.GetDirectoryName(copy));
            File.WriteAllText(copy, Json(X3D(D, E, F, new List<X3DAvatarTransform> { Bone("6", D), Bone("7", E) }, new List<X3DAvatarTransform>())));
            try
            {
                var (player, root) = Start("LOD", "X3D");
                var animator = root.GetComponent<Animator>();
                var hand = root.Find(Forearm + "/Bip001 L Hand");
                var fingers = new List<X3DAvatarTransform> { Bone("6", C), Bone("7", A), Bone("8", B) };
                var frame = X3D(fingers, new List<X3DAvatarTransform> { Bone("9", A), Bone("10", B) });
                // The anchor that rolls the hand 60 degrees about the forearm's x axis.
                frame.HandData.LeftHandAnchor.LocalRotation = C * F * Quaternion.Euler(-30, 0, 0) * Quaternion.Inverse(E);

                player.ApplyData(Json(frame));
                Assert.True(animator.enabled);
                Same(Quaternion.identity, root.Find(Neck).localRotation);

                Thread.Sleep(6100);
                player.ApplyData(Json(frame));

                Assert.False(animator.enabled);
                Same(Turn * (C * F), root.Find(Neck).rotation);
                Same(Turn * (B * E), root.Find(Neck + "/Bip001 Head").rotation);
                Same(Turn * (A * D), root.Find(Forearm).parent.rotation);
                Same(Turn * (C * F) * Quaternion.Euler(-90, 0, 0), root.Find(Forearm).rotation);
                Same(Quaternion.Euler(60, 0, 0), hand.localRotation);
                Same(Quaternion.Euler(30, 0, 0), root.Find(Forearm + "/Bip001 L ForearmTwisController").localRotation);
                Same(Turn * (C * D), hand.Find("Bip001 L Finger1").rotation);
                Same(Turn * (A * E), hand.Find("Bip001 L Finger1/Bip001 L Finger11").rotation);
                Same(Turn * B, hand.Find("Bip001 L Finger1/Bip001 L Finger11/Bip001 L Finger12").rotation);
                var head = root.Find("head").GetComponent<SkinnedMeshRenderer>();
                Assert.Equal(new[] { 0f, 40f, 40f, 40f }, new[] { head.GetBlendShapeWeight(3), head.GetBlendShapeWeight(6), head.GetBlendShapeWeight(68), head.GetBlendShapeWeight(69) });

                // A missing anchor puts that hand back in its rest pose.
                player.ApplyData(Json(X3D(fingers)));
                Same(Quaternion.identity, root.Find("Bip_root/Bip001/Bip001 Pelvis/Bip001 Spine/Bip001 Spine1/Bip001 R Clavicle/Bip001 R UpperArm/Bip001 R Forearm/Bip001 R Hand").localRotation);

                // One bone a hand hands back to the Animator, and the frame is not applied.
                player.ApplyData(Json(X3D(new List<X3DAvatarTransform> { Bone("6", A) }, new List<X3DAvatarTransform> { Bone("9", C) })));

                Assert.True(animator.enabled);
                Same(Turn * (C * D), hand.Find("Bip001 L Finger1").rotation);
            }
            finally
            {
                Directory.Delete(Path.Combine(LODAvatarAdaptX3D.GetParentPath(Application.dataPath), "AssetBundles"), true);
            }
        }

        [Fact]
        public void ConfigPaths()
        {
            Assert.NotNull(LODAvatarAdaptX3D.LoadConfig<X3DAvatarData>(Config));
            Assert.Null(LODAvatarAdaptX3D.LoadConfig<X3DAvatarData>("YearEndSummaryApp/Commonality/AvatarConfig/Missing.json"));
            Assert.Equal("a/b", LODAvatarAdaptX3D.GetParentPath("a/b/Data"));
            Assert.Equal("/Data", LODAvatarAdaptX3D.GetParentPath("/Data"));
            Assert.Equal("Data", LODAvatarAdaptX3D.GetParentPath("Data"));
        }
    }
}
