/*
 * Checks inside the running game, with each load done on the game thread through GameHost.Run,
 * that every compiled .xnb asset in the output's Content folder loads. It also checks that three
 * effects expose the techniques and parameters the game selects by name.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using MinigameMarathon;
using Xunit;

namespace MinigameMarathon.Tests
{
    [Collection("Game")]
    public class ContentTests
    {
        private readonly GameHost host;

        public ContentTests(GameHost host)
        {
            this.host = host;
        }

        [Fact]
        public void EveryBuiltAssetLoads()
        {
            string root = System.IO.Path.Combine(AppContext.BaseDirectory, "Content");
            string[] assets = Directory.GetFiles(root, "*.xnb", SearchOption.AllDirectories)
                .Select(f => System.IO.Path.ChangeExtension(System.IO.Path.GetRelativePath(root, f), null)).ToArray();
            // The count pins the set of built assets, so adding or removing content means changing
            // this number.
            Assert.Equal(77, assets.Length);
            foreach (string asset in assets)
                Assert.NotNull(host.Run(() => host.Game.Content.Load<object>(asset)));
            SpriteFont small = host.Run(() => Text.fonts[0]);
            Assert.Equal('?', small.DefaultCharacter);
            Assert.InRange(small.LineSpacing, 20, 26);
        }

        [Theory]
        [InlineData("effects\\fixed\\spritebatch", "Normal Glow Dissolve Particle2048 Particle1024", "particleImage particleShaderFrame imageSection nonParticleShaderValue")]
        [InlineData("effects\\fixed\\screeneffect", "Normal Blur BlackHole SmallSquares Pixelate", "amount")]
        [InlineData("effects\\background", "Normal", "colourOffset")]
        public void EachEffectHasTheTechniquesAndParametersTheCodeSelects(string asset, string techniques, string parameters)
        {
            Effect effect = host.Run(() => host.Game.Content.Load<Effect>(asset));
            foreach (string technique in techniques.Split(' '))
                Assert.NotNull(effect.Techniques[technique]);
            // The first listed technique must also be the effect's technique at index 0, since
            // that is the one the final Apply runs.
            Assert.Equal(techniques.Split(' ')[0], effect.Techniques[0].Name);
            foreach (string parameter in parameters.Split(' '))
                Assert.NotNull(effect.Parameters[parameter]);
            host.Run(() => effect.Techniques[0].Passes[0].Apply());
        }
    }
}
