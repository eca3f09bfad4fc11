/*
 * Abstract adapter base that keeps the root passed to Initialize in a protected field for
 * subclasses; every other member is abstract.
 */
using UnityEngine;

namespace AvatarPlayer
{
    public abstract class X3DAvatarAdaptBase : IAvatarDataAdpat
    {
        protected GameObject _root;

        public abstract string Version { get; }
        public abstract string AvatarDataType { get; }
        public abstract void ApplyData(string data);
        public abstract void Uninitialize();

        public virtual void Initialize(GameObject root)
        {
            _root = root;
        }
    }
}
