/*
 * Wraps one avatar data adapter picked by a data type string and forwards initialize, apply and
 * uninitialize calls to it, skipping each call when no adapter was created. SetAvatarDataAdapt
 * uninitializes the current adapter, then creates and initializes a new one on the same stored
 * Root.
 */
using UnityEngine;

namespace AvatarPlayer
{
    [AvatarFlag(Const.LOD)]
    public class LODAvatarPlayer : IAvatarPlayer
    {
        public string Version { get; } = "v1.0.0";
        public string AvatarType { get; } = Const.LOD;

        public IAvatarDataAdpat AvatarDataAdpat { get; set; }
        public GameObject Root { get; set; }
        public bool Enable { get; set; }

        public void Initialize(GameObject root, string avatarDataType)
        {
            Root = root;

            AvatarDataAdpat = GenerateUtil.GetInstance<LODAvatarAdaptBase>(avatarDataType);

            AvatarDataAdpat?.Initialize(root);
        }

        public void ApplyData(string data)
        {
            AvatarDataAdpat?.ApplyData(data);
        }

        public void Uninitialize()
        {
            AvatarDataAdpat?.Uninitialize();
        }

        public void SetAvatarDataAdapt(string avatarDataType)
        {
            AvatarDataAdpat?.Uninitialize();

            AvatarDataAdpat = GenerateUtil.GetInstance<LODAvatarAdaptBase>(avatarDataType);

            AvatarDataAdpat?.Initialize(Root);
        }
    }
}
