/*
 * Drives the running game through the shared fixture, setting Core.isWaitingForInput by hand and
 * then pressing Start. It checks that this clears the wait, reaches the main menu and loads user
 * data, and that Start from a later-attached pad makes that pad's player the controlling one.
 */
using System;
using Microsoft.Xna.Framework;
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

        [Fact]
        public void StartOnTheFourthPadMakesItsPlayerTheControllingOne()
        {
            game.ToMainMenu();
            IntPtr fourth = IntPtr.Zero;
            // Only the handle of the third attached pad is kept, and the assertion expects it to
            // be read as PlayerIndex.Four.
            for (int i = 0; i < 3; i++)
                fourth = game.AttachPad();
            game.Frames(5);
            game.Do(() => Core.isWaitingForInput = true);
            try
            {
                game.Set(fourth, GameFixture.Start, true);
                game.Set(fourth, GameFixture.Start, false);
                game.WaitUntil(() => !Core.isWaitingForInput, 5);
                Assert.Equal(PlayerIndex.Four, game.Do(() => InputManager.controllingPlayer));
            }
            finally
            {
                // Runs even when the assertion fails, so later tests sharing this fixture start
                // with player one in control.
                game.Do(() => InputManager.controllingPlayer = PlayerIndex.One);
            }
        }
    }
}
