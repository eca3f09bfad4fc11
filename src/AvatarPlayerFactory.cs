namespace AvatarPlayer
{
    public static class AvatarPlayerFactory
    {
        public static IAvatarPlayer CreateAvatarPlayer(string playType)
        {
            IAvatarPlayer avtarPlayer = null;
            // The type string is resolved by GenerateUtil; the result may be null, and callers get
            // it unchanged.
            avtarPlayer = GenerateUtil.GetInstance<IAvatarPlayer>(playType);
            
            return avtarPlayer;
        }
    }
}
