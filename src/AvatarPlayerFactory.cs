/*
 * Creates an IAvatarPlayer for a play type string by handing it to GenerateUtil.GetInstance.
 */
namespace AvatarPlayer
{
    public static class AvatarPlayerFactory
    {
        public static IAvatarPlayer CreateAvatarPlayer(string playType)
        {
            return GenerateUtil.GetInstance<IAvatarPlayer>(playType);
        }
    }
}
