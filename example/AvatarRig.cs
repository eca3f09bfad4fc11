/*
 * Builds bare bone hierarchies for two rig layouts, X3D and LOD, so that the players have named
 * transforms to find and drive. Build picks the layout by comparing the avatar type with
 * Const.LOD. Every builder goes through Bone, which walks a slash path under a parent and creates
 * only the steps that are missing, so paths that share a prefix also share those bones. Each rig
 * has a head child holding a SkinnedMeshRenderer for blend-shape weights, and the LOD rig also
 * gets an Animator with an Avatar.
 */
using System.Linq;
using UnityEngine;

namespace AvatarPlayer.Example
{
    /// <summary>
    /// Placeholder rigs: the model is art that the game supplies, so here each rig is a hierarchy
    /// of empty GameObjects named as the players find them, at rest with identity rotations.
    /// </summary>
    public static class AvatarRig
    {
        /// <summary>
        /// One path per finger, hung under the wrist by BuildX3D; BuildX3D puts "wrist" in front
        /// and the side prefix on every name, so for the left hand "index1" becomes
        /// "b_l_wrist/b_l_index1/…".
        /// </summary>
        static readonly string[][] X3DFingers =
        {
            new[] { "forearm_stub" },
            new[] { "thumb0", "thumb1", "thumb2", "thumb3", "thumb_null" },
            new[] { "index1", "index2", "index3", "index_null" },
            new[] { "middle1", "middle2", "middle3", "middle_null" },
            new[] { "ring1", "ring2", "ring3", "ring_null" },
            new[] { "pinky0", "pinky1", "pinky2", "pinky3", "pinky_null" },
        };

        public static GameObject Build(string avatarType)
        {
            // Any other type, including null or an unknown key, gets the X3D rig.
            return avatarType == Const.LOD ? BuildLOD() : BuildX3D();
        }

        public static GameObject BuildX3D()
        {
            var root = new GameObject("X3DAvatar");
            // The renderer sits directly under the root, where Program looks it up by the name
            // "head".
            Bone(root.transform, "head").gameObject.AddComponent<SkinnedMeshRenderer>();
            // The chest is kept because the neck and both arms hang from it; head_JNT below is a
            // separate branch under avatar_rig_GRP.
            var chest = Bone(root.transform, "avatar_rig_GRP/root_JNT/body_JNT/chest_JNT");
            Bone(chest, "neckBase_JNT/neck_JNT");
            Bone(root.transform, "avatar_rig_GRP/head_JNT");
            foreach (var side in new[] { "L", "R" })
            {
                var hand = Bone(chest, $"Bip001 {side} Clavicle/Bip001 {side} UpperArm/Bip001 {side} Forearm/{side}_Hand_End");
                var prefix = side == "L" ? "b_l_" : "b_r_";
                foreach (var finger in X3DFingers)
                {
                    Bone(hand, string.Join("/", new[] { "wrist" }.Concat(finger).Select(name => prefix + name)));
                }
            }
            // chest.parent is body_JNT. It is lifted only after every bone exists, because
            // SetParent keeps the world pose, so a bone added under it later would get a local
            // offset of minus one up.
            chest.parent.localPosition = Vector3.up;
            return root;
        }

        public static GameObject BuildLOD()
        {
            var root = new GameObject("LODAvatar");
            // The Avatar lets Program build a HumanPoseHandler from the Animator after playback.
            root.AddComponent<Animator>().avatar = new Avatar();
            Bone(root.transform, "head").gameObject.AddComponent<SkinnedMeshRenderer>();
            var spine1 = Bone(root.transform, "Bip_root/Bip001/Bip001 Pelvis/Bip001 Spine/Bip001 Spine1");
            Bone(spine1, "Bip001 Neck/Bip001 Head/Adjust_Head_root");
            foreach (var side in new[] { "L", "R" })
            {
                var prefix = $"Bip001 {side} ";
                var forearm = Bone(spine1, $"{prefix}Clavicle/{prefix}UpperArm/{prefix}Forearm");
                // The twist controller is a sibling of the hand under the forearm, not part of the
                // hand.
                Bone(forearm, prefix + "ForearmTwisController");
                var hand = Bone(forearm, prefix + "Hand");
                // Finger0 to Finger4, each with three bones and a Nub tip; left finger 2, for
                // example, gives "Bip001 L Finger2/Bip001 L Finger21/Bip001 L Finger22/Bip001 L
                // Finger2Nub".
                for (var finger = 0; finger < 5; finger++)
                {
                    Bone(hand, $"{prefix}Finger{finger}/{prefix}Finger{finger}1/{prefix}Finger{finger}2/{prefix}Finger{finger}Nub");
                }
            }
            return root;
        }

        /// <summary>
        /// Finds the '/'-separated path below parent, making each missing bone on the way.
        /// </summary>
        static Transform Bone(Transform parent, string path)
        {
            foreach (var name in path.Split('/'))
            {
                // Only direct children are searched, so an existing bone of the same name is
                // reused rather than duplicated.
                var child = parent.Find(name);
                if (child == null)
                {
                    child = new GameObject(name).transform;
                    // SetParent keeps the world pose; because the rig is built unturned at the
                    // origin, each new bone ends up with identity local rotation and zero local
                    // position.
                    child.SetParent(parent);
                }
                parent = child;
            }
            return parent;
        }
    }
}
