/*
 * Checks that the factory maps "X3D" and "LOD" to their players and returns null for an unknown
 * key such as "VRM".
 */
using AvatarPlayer;
using Xunit;

namespace AvatarPlayer.Tests
{
    public class FactoryTests
    {
        [Fact]
        public void TypeKeyPicksThePlayer()
        {
            Assert.IsType<X3DAvatarPlayer>(AvatarPlayerFactory.CreateAvatarPlayer("X3D"));
            Assert.IsType<LODAvatarPlayer>(AvatarPlayerFactory.CreateAvatarPlayer("LOD"));
            Assert.Null(AvatarPlayerFactory.CreateAvatarPlayer("VRM"));
        }
    }
}
