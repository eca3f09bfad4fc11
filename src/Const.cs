/*
 * Holds the two avatar type strings used as attribute tags and data types.
 */
namespace AvatarPlayer
{
    public class Const
    {
        public const string X3D = "X3D";
        public const string LOD = "LOD";
    }
}
