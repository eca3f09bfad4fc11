/*
 * Contracts for an avatar player that binds a scene root to a data adapter chosen by a type
 * string, and for that adapter, which turns string frames from ApplyData into pose changes between
 * Initialize and Uninitialize.
 */
using System;
using UnityEngine;

namespace AvatarPlayer
{
    public interface IAvatarPlayer
    {
        string Version { get; }
        string AvatarType { get; }
        GameObject Root { get; }
        bool Enable { get; set; }
        IAvatarDataAdpat AvatarDataAdpat { get; }
        void Initialize(GameObject root, string avatarDataType);
        void SetAvatarDataAdapt(string avatarDataType);
        void ApplyData(string data);
        void Uninitialize();
    }

    public interface IAvatarDataAdpat
    {
        string Version { get; }
        string AvatarDataType { get; }
        void Initialize(GameObject root);
        void ApplyData(string data);
        void Uninitialize();
    }
}
