/*
 * Abstract base for adapters that drive an avatar GameObject from string data; subclasses supply
 * every member, including the version and data-type strings.
 */
using UnityEngine;

namespace AvatarPlayer
{
    public abstract class LODAvatarAdaptBase : IAvatarDataAdpat
    {
        public abstract string Version { get; }
        public abstract string AvatarDataType { get; }
        public abstract void Initialize(GameObject root);
        public abstract void ApplyData(string data);
        public abstract void Uninitialize();
    }
}
