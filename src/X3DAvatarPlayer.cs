/*
 * Player registered under Const.X3D that delegates everything to an adapter found by GenerateUtil
 * among X3DAvatarAdaptBase types flagged with the requested data type; if none matches, the
 * adapter is null and every call silently does nothing.
 */
using UnityEngine;

namespace AvatarPlayer
{
    [AvatarFlag(Const.X3D)]
    public class X3DAvatarPlayer : IAvatarPlayer
    {
        public string Version { get; } = "v1.0.0";
        public string AvatarType { get; } = Const.X3D;
        public IAvatarDataAdpat AvatarDataAdpat { get; set; }
        public GameObject Root { get; set; }
        public bool Enable { get; set; }

        public void Initialize(GameObject root, string avatarDataType)
        {
            Root = root;
            AvatarDataAdpat = GenerateUtil.GetInstance<X3DAvatarAdaptBase>(avatarDataType);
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
            // The old adapter is released first, and the new one is initialized with Root, so
            // Initialize must have run to set it.
            AvatarDataAdpat?.Uninitialize();
            AvatarDataAdpat = GenerateUtil.GetInstance<X3DAvatarAdaptBase>(avatarDataType);
            AvatarDataAdpat?.Initialize(Root);
        }
    }
}
