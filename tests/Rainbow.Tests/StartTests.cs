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
            game.ToMainMenu();
            game.Do(() => Core.isWaitingForInput = true);

            game.Tap(GameFixture.Start);

            game.WaitUntil(() => !Core.isWaitingForInput);
            Assert.Equal("MainMenu", game.GameState);
            Assert.NotNull(game.Do(() => Core.userData));
        }
    }
}
