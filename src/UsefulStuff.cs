using System;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MinigameMarathon
{
    /// <summary>
    /// Helpers shared by every screen: frame-based ramps and waves, black fades drawn inside the
    /// shared 2D batch, the music fade, a triangle test and allocation-free number text.
    /// </summary>
    public static class UsefulStuff
    {
        /// <summary>
        /// Ready in this class's own static initialiser, because other classes read it from theirs.
        /// </summary>
        public static Random random = new Random();

        public static float transition(int start, int end, int current)
        {
            return transition(start, end, current, false, false, 1);
        }
        public static float transition(int start, int end, int current, bool smoothStart, bool smoothEnd)
        {
            return transition(start, end, current, smoothStart, smoothEnd, 1);
        }
        /// <summary>
        /// 0 at start and 1 at end, clamped, times scale. start may be above end, so the ramp falls
        /// as current rises. smoothStart and smoothEnd ease the two ends.
        /// </summary>
        public static float transition(int start, int end, int current, bool smoothStart, bool smoothEnd, float scale)
        {
            float t = start == end ? (current >= end ? 1 : 0) : MathHelper.Clamp((float)(current - start) / (end - start), 0, 1);
            if (smoothStart && smoothEnd)
                t = (1 - (float)Math.Cos(t * MathHelper.Pi)) / 2;
            else if (smoothStart)
                t = 1 - (float)Math.Cos(t * MathHelper.PiOver2);
            else if (smoothEnd)
                t = (float)Math.Sin(t * MathHelper.PiOver2);
            return t * scale;
        }

        public static float doubleTransition(int start, int end, int current)
        {
            return doubleTransition(start, end, current, false, 1);
        }
        public static float doubleTransition(int start, int end, int current, bool smooth)
        {
            return doubleTransition(start, end, current, smooth, 1);
        }
        /// <summary>
        /// 0 at start, the peak (scale) at the midpoint and 0 again at end.
        /// </summary>
        public static float doubleTransition(int start, int end, int current, bool smooth, float scale)
        {
            float t = transition(start, end, current);
            float shape = smooth ? (float)Math.Sin(t * MathHelper.Pi) : 1 - Math.Abs(2 * t - 1);
            return shape * scale;
        }
        /// <summary>
        /// The shape times scale, clamped to min..max: a scale above max gives a fade in, a hold
        /// and a fade out.
        /// </summary>
        public static float doubleTransition(int start, int end, int current, bool smooth, float scale, float min, float max)
        {
            return MathHelper.Clamp(doubleTransition(start, end, current, smooth, scale), min, max);
        }

        /// <summary>
        /// An angle that turns from 0 at start through the given number of whole turns at end.
        /// </summary>
        public static float rotation(int start, int end, int current, bool smoothStart, bool smoothEnd, float turns)
        {
            return transition(start, end, current, smoothStart, smoothEnd, turns * MathHelper.TwoPi);
        }

        /// <summary>
        /// A sine with its period in frames, timed by the global frame counter, added to offset.
        /// </summary>
        public static float wave(int period, float amplitude, float offset = 0)
        {
            return wave(period, (int)(Game1.globalAnimationLoopCounter % period), amplitude, offset);
        }
        /// <summary>
        /// The same sine at an explicit time. Without an offset it is a scale around 1.
        /// </summary>
        public static float wave(int period, int time, float amplitude, float offset = 1)
        {
            return offset + amplitude * (float)Math.Sin(MathHelper.TwoPi * (time % period) / period);
        }

        /// <summary>
        /// Draws a full-screen black quad inside the shared 2D batch. fadeOut darkens the screen as
        /// current goes from start to end; otherwise it clears.
        /// </summary>
        public static void fadeScreen(int start, int end, int current, bool fadeOut, float maxAlpha = 1)
        {
            float amount = transition(start, end, current);
            blackBackground((fadeOut ? amount : 1 - amount) * maxAlpha);
        }

        public static void blackBackground(float alpha)
        {
            Game1.spriteBatch.Draw(Game1.whiteScreen, new Rectangle(0, 0, Game1.SW, Game1.SH), Color.Black * alpha);
        }

        /// <summary>
        /// Turns the music down to silence by end (or up from silence when fadeOut is false).
        /// </summary>
        public static void fadeMediaPlayer(int start, int end, int current, bool fadeOut = true)
        {
            float amount = transition(start, end, current);
            Audio.setMediaPlayerVolume(fadeOut ? 1 - amount : amount);
        }

        public static bool pointIn2DTriangle(float x1, float y1, float x2, float y2, float x3, float y3, float px, float py)
        {
            float side1 = (px - x2) * (y1 - y2) - (x1 - x2) * (py - y2);
            float side2 = (px - x3) * (y2 - y3) - (x2 - x3) * (py - y3);
            float side3 = (px - x1) * (y3 - y1) - (x3 - x1) * (py - y1);
            bool hasNegative = side1 < 0 || side2 < 0 || side3 < 0;
            bool hasPositive = side1 > 0 || side2 > 0 || side3 > 0;
            return !(hasNegative && hasPositive);
        }

        /// <summary>
        /// Appends the digits of a non-negative number without allocating.
        /// </summary>
        public static void appendIntToStringBuilderWithoutGarbage(StringBuilder stringBuilder, int value)
        {
            int divisor = 1;
            while (value / divisor >= 10)
                divisor *= 10;
            for (; divisor > 0; divisor /= 10)
                stringBuilder.Append((char)('0' + value / divisor % 10));
        }
    }
}
