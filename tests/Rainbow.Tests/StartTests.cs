using Rainbow;
using Xunit;

namespace Rainbow.Tests
{
    [Collection("Game")]
    public class StartTests
    {
        private readonly GameFixture game;

        public StartTests(GameFixture game)
        {
            this.game = game;
        }

        [Fact]
        public void TheTitleWaitsForStartAndStartBringsUpTheMainMenu()
        {
            Assert.Equal("MainMenu", game.GameState);
            Assert.True(game.Do(() => Core.isWaitingForInput));

            game.Tap(GameFixture.Start);

            game.WaitUntil(() => !Core.isWaitingForInput);
            Assert.Equal("MainMenu", game.GameState);
            Assert.NotNull(game.Do(() => Core.userData));
        }
    }
}
