// Stand-in for the Unity engine's Transform: not the engine. A hierarchy with local and world
// position and rotation (scale is not modelled), with only the members that this project calls.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space
    {
        World,
        Self
    }

    /// <summary>
    /// Rotation only: the project reads no more of a matrix.
    /// </summary>
    public struct Matrix4x4
    {
        public Quaternion rotation;
    }

    public class Transform : Component
    {
        private readonly List<Transform> _children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;

        public Transform parent { get; private set; }

        public int childCount => _children.Count;

        public Transform GetChild(int index)
        {
            return _children[index];
        }

        /// <summary>
        /// A '/'-separated path through direct children by name; empty segments are skipped. Null
        /// when a step is missing.
        /// </summary>
        public Transform Find(string path)
        {
            var current = this;
            foreach (var step in path.Split('/'))
            {
                if (step.Length == 0)
                {
                    continue;
                }
                current = current._children.Find(child => child.name == step);
                if (current == null)
                {
                    return null;
                }
            }
            return current;
        }

        /// <summary>
        /// Keeps the world pose.
        /// </summary>
        public void SetParent(Transform newParent)
        {
            var worldPosition = position;
            var worldRotation = rotation;
            parent?._children.Remove(this);
            parent = newParent;
            parent?._children.Add(this);
            position = worldPosition;
            rotation = worldRotation;
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + parent.rotation * localPosition;
            set => localPosition = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position);
        }

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 up => rotation * Vector3.up;
        public Vector3 right => rotation * Vector3.right;

        public Matrix4x4 localToWorldMatrix => new Matrix4x4 { rotation = rotation };
        public Matrix4x4 worldToLocalMatrix => new Matrix4x4 { rotation = Quaternion.Inverse(rotation) };

        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            var turn = Quaternion.Euler(eulers.x, eulers.y, eulers.z);
            if (relativeTo == Space.Self)
            {
                localRotation = localRotation * turn;
            }
            else
            {
                rotation = turn * rotation;
            }
        }
    }
}
