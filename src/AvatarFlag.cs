/*
 * Declares an attribute that attaches one type string to a class, stored unchanged.
 */
using System;

namespace AvatarPlayer
{
    public class AvatarFlag : Attribute
    {
        public string AvatarPlayerType;
        public AvatarFlag(string avatarPlayerType)
        {
            AvatarPlayerType = avatarPlayerType;
        }
    }
}
