/*
 * Runs a player from the command line: the first argument picks the player through the factory,
 * and the second names the data type its adapter reads. The rig is built from the player's own
 * AvatarType, the player is initialized on it, and every standard input line goes to ApplyData
 * before Uninitialize. The program then prints each bone's local pose depth-first, each non-zero
 * head blend-shape weight, and, for a rig with an Animator, the human pose read back from the
 * avatar.
 */
using System;
using System.Globalization;
using UnityEngine;

namespace AvatarPlayer.Example
{
    /// <summary>
    /// Does the host's part: builds the rig, creates the player, feeds it one JSON frame per line
    /// of standard input, then prints the rig's pose.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Only indices 0 to 99 are checked, so a weight set at a higher index is never printed.
        /// </summary>
        const int BlendShapeCount = 100;

        public static int Main(string[] args)
        {
            // Exit code 2 marks wrong usage, and 1 marks a type that has no player or no adapter.
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: dotnet run --project example -- <avatarType> <avatarDataType> < frames.jsonl");
                return 2;
            }

            IAvatarPlayer player = AvatarPlayerFactory.CreateAvatarPlayer(args[0]);
            if (player == null)
            {
                Console.Error.WriteLine($"no player for avatar type '{args[0]}'");
                return 1;
            }

            // The rig layout comes from player.AvatarType rather than from args[0].
            GameObject root = AvatarRig.Build(player.AvatarType);
            player.Initialize(root, args[1]);
            // The adapter is read only after Initialize has run, so this check must come after it.
            if (player.AvatarDataAdpat == null)
            {
                Console.Error.WriteLine($"no adapter for data type '{args[1]}' on avatar type '{args[0]}'");
                return 1;
            }

            string line;
            // Each line is one frame, and reading stops at end of input; an empty line is still
            // passed on.
            while ((line = Console.ReadLine()) != null)
            {
                player.ApplyData(line);
            }
            // The printed pose is what remains after Uninitialize.
            player.Uninitialize();

            PrintBones(root.transform, root.name);
            var head = root.transform.Find("head").GetComponent<SkinnedMeshRenderer>();
            for (var i = 0; i < BlendShapeCount; i++)
            {
                // A weight that reads zero, whether never set or set to 0, is skipped.
                if (head.GetBlendShapeWeight(i) != 0)
                {
                    Console.WriteLine($"blendshape {i} {F(head.GetBlendShapeWeight(i))}");
                }
            }

            // AvatarRig adds an Animator only to the LOD rig.
            var animator = root.GetComponent<Animator>();
            if (animator != null)
            {
                Console.WriteLine($"animator enabled {animator.enabled}");
                var pose = new HumanPose();
                // A new handler on the same root reads back the pose last set there; if none was
                // set, muscles stay null and nothing more is printed.
                new HumanPoseHandler(animator.avatar, root.transform).GetHumanPose(ref pose);
                if (pose.muscles != null)
                {
                    Console.WriteLine($"body position {F(pose.bodyPosition.x)} {F(pose.bodyPosition.y)} {F(pose.bodyPosition.z)}");
                    Console.WriteLine($"muscles {string.Join(" ", Array.ConvertAll(pose.muscles, F))}");
                }
            }
            return 0;
        }

        /// <summary>
        /// Prints depth-first in child order, with paths built from the root's name, such as
        /// "LODAvatar/head".
        /// </summary>
        static void PrintBones(Transform bone, string path)
        {
            var r = bone.localRotation;
            var p = bone.localPosition;
            Console.WriteLine($"{path}  rot {F(r.x)} {F(r.y)} {F(r.z)} {F(r.w)}  pos {F(p.x)} {F(p.y)} {F(p.z)}");
            for (var i = 0; i < bone.childCount; i++)
            {
                PrintBones(bone.GetChild(i), path + "/" + bone.GetChild(i).name);
            }
        }

        /// <summary>
        /// Three decimals in the invariant culture, so 0.5f always prints as 0.500 whatever the
        /// machine's locale.
        /// </summary>
        static string F(float value)
        {
            return value.ToString("F3", CultureInfo.InvariantCulture);
        }
    }
}
