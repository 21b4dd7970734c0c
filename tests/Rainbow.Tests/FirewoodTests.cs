/*
 * Checks that cloning in the Firewood engine gives copies that can change without touching the
 * source. It does this for a texture quad's vertices and for a particle template's vector members.
 */
using Firewood;
using Microsoft.Xna.Framework;
using Xunit;

namespace Rainbow.Tests
{
    /// <summary>The engine library's rules that the game's prototypes rest on.</summary>
    [Collection("Game")]
    public class FirewoodTests
    {
        private readonly GameFixture game;

        public FirewoodTests(GameFixture game)
        {
            this.game = game;
        }

        [Fact]
        public void AClonedQuadOrTemplateChangesWithoutChangingTheOriginal()
        {
            game.Do(() =>
            {
                // Half of the 8 by 8 placeholder, then the clone is set to the whole of it.
                TextureQuad quad = new TextureQuad(TextureManager.LoadTexture2D("Images/angel"), new Rectangle(0, 0, 4, 4));
                TextureQuad clone = (TextureQuad)quad.Clone();
                clone.SetToTextureRegion(TextureRegion.factory.Create("angel"));
                // Vertex 1's u is 4/8 = 0.5 on the quad covering half the texture, and 1 on the
                // clone after it covers the whole texture; the two results show the vertices are
                // not shared.
                Assert.Equal(new Vector2(1, 0), clone._Vertices[1].TextureCoordinate);
                Assert.Equal(new Vector2(0.5f, 0), quad._Vertices[1].TextureCoordinate);
            });

            // The template is cloned without the game. Setting the copy's X and Y to 5 must leave
            // the template's vectors at 0, so the Vector3Class members are copied as well.
            ParticleSystemTemplate template = new ParticleSystemTemplate { MinStartSize = new Vector3Class(), MaxEndSize = new Vector3Class() };
            ParticleSystemTemplate copy = (ParticleSystemTemplate)template.Clone();
            copy.MinStartSize.X = 5;
            copy.MaxEndSize.Y = 5;
            Assert.Equal(0, template.MinStartSize.X);
            Assert.Equal(0, template.MaxEndSize.Y);
        }
    }
}
