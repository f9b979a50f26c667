using System;
using System.Text;
using Microsoft.Xna.Framework;
using MinigameMarathon;
using Xunit;

namespace MinigameMarathon.Tests
{
    public class UsefulStuffTests
    {
        [Fact]
        public void TransitionRisesOrFallsFromStartToEndAndClamps()
        {
            Assert.Equal(0f, UsefulStuff.transition(10, 20, 5));
            Assert.Equal(0.5f, UsefulStuff.transition(10, 20, 15));
            Assert.Equal(1f, UsefulStuff.transition(10, 20, 25));
            // A start above the end falls as current rises, as the final results fade does.
            Assert.Equal(1f, UsefulStuff.transition(70, 0, 0, false, false, 1f));
            Assert.Equal(0.5f, UsefulStuff.transition(70, 0, 35, false, false, 1f));
            Assert.Equal(0f, UsefulStuff.transition(70, 0, 90, false, false, 1f));
            Assert.Equal(1.33f, UsefulStuff.transition(0, 30, 30, false, true, 1.33f), 4);
            // Eased ends: growing with (false, true) is ahead of linear, settling with (true, false) behind.
            Assert.True(UsefulStuff.transition(0, 100, 25, false, true) > 0.25f);
            Assert.True(UsefulStuff.transition(0, 100, 25, true, false) < 0.25f);
        }

        [Fact]
        public void DoubleTransitionPeaksAtTheMiddleAndItsClampedFormHolds()
        {
            Assert.Equal(0f, UsefulStuff.doubleTransition(0, 60, 0));
            Assert.Equal(1f, UsefulStuff.doubleTransition(0, 60, 30));
            Assert.Equal(0f, UsefulStuff.doubleTransition(0, 60, 60));
            Assert.Equal(0.25f, UsefulStuff.doubleTransition(0, 60, 30, true, 0.25f), 4);
            // Scale 4 clamped to 0..1: fades in over the first eighth, holds, fades out over the last.
            Assert.Equal(0.4f, UsefulStuff.doubleTransition(0, 120, 6, false, 4, 0, 1), 4);
            Assert.Equal(1f, UsefulStuff.doubleTransition(0, 120, 20, false, 4, 0, 1));
            Assert.Equal(1f, UsefulStuff.doubleTransition(0, 120, 100, false, 4, 0, 1));
            Assert.Equal(0f, UsefulStuff.doubleTransition(0, 120, 120, false, 4, 0, 1));
            // The player selection screen slides in from 1280, stays at 0, then slides out.
            Assert.Equal(1280, 1280 - (int)UsefulStuff.doubleTransition(0, 90, 0, false, 1920, 0, 1280));
            Assert.Equal(0, 1280 - (int)UsefulStuff.doubleTransition(0, 90, 45, false, 1920, 0, 1280));
        }

        [Fact]
        public void TheSlideBetweenMinigamesTurnsWholeTurnsAndWavesUseFramesAsTheirPeriod()
        {
            Assert.Equal(0f, UsefulStuff.rotation(75, 135, 60, true, true, 1f));
            Assert.Equal(MathHelper.TwoPi, UsefulStuff.rotation(75, 135, 135, true, true, 1f), 4);
            // With an explicit time and no offset the wave is a scale around 1.
            Assert.Equal(1.075f, UsefulStuff.wave(180, 45, 0.075f), 4);
            Assert.Equal(-0.025f, UsefulStuff.wave(300, 225, 0.1f, 0.075f), 4);
            Assert.Equal(0.9f, UsefulStuff.wave(120, 60, 0.075f, 0.9f), 4);
        }

        [Fact]
        public void ARunsTimeIsShownAsMinutesSecondsAndHundredths()
        {
            GameControl.getTotalTime(3725);
            Assert.Equal("1:02.08", GameControl.timeStringBuilder.ToString());
            GameControl.getTotalTime(0);
            Assert.Equal("0:00.00", GameControl.timeStringBuilder.ToString());
        }

        [Fact]
        public void PointIn2DTriangleFindsPointsInsideEitherWinding()
        {
            Assert.True(UsefulStuff.pointIn2DTriangle(0, 0, 10, 0, 0, 10, 2, 2));
            Assert.True(UsefulStuff.pointIn2DTriangle(0, 0, 0, 10, 10, 0, 2, 2));
            Assert.False(UsefulStuff.pointIn2DTriangle(0, 0, 10, 0, 0, 10, 6, 6));
            Assert.False(UsefulStuff.pointIn2DTriangle(0, 0, 10, 0, 0, 10, -1, 5));
        }
    }
}
