/*
 * Draws shadowed text with SpriteBatch on a 1280x720 screen using one of three loaded fonts.
 * Controller-button tags written as {code} inside a string are swapped for runs of spaces, and
 * icons are drawn over those gaps. `load` must run before any drawing, because it fills the fonts
 * and the per-font spacing tables that the drawing and wrapping methods index by `size`. The
 * parsed form of each tagged string is kept in parallel caches keyed by text, size, icon scale and
 * alpha, so later calls with the same arguments reuse the spacing and icon positions. `splitText`
 * word-wraps a string into lines that fit a pixel width.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MinigameMarathon
{
	sealed class Text
	{
		/// <summary>
		/// Indexed by the `size` argument everywhere: 0 small, 1 medium, 2 large, as loaded in
		/// `load`.
		/// </summary>
		public static SpriteFont[] fonts;
		/// <summary>
		/// Width in pixels of one space in each font, used to build the gap that holds a button
		/// icon.
		/// </summary>
		static float[] spaceWidth;
		/// <summary>
		/// Each font's line height, capped at 80, divided by 80; it shrinks the 80-pixel button art
		/// to the text height.
		/// </summary>
		static float[] heightScale;
		/// <summary>
		/// Per font, the fewest spaces whose total width reaches the line height, giving a roughly
		/// square gap for one icon.
		/// </summary>
		public static string[] controllerButtonSpaces;
		/// <summary>
		/// How far the space run in `controllerButtonSpaces` overshoots the line height, in pixels;
		/// it is added when centring an icon in its gap.
		/// </summary>
		static float[] buttonXOffset;
		/// <summary>
		/// Shadow offsets indexed by `(int)SpriteEffects`: None 0, FlipHorizontally 1,
		/// FlipVertically 2. Each flip negates the matching axis, so the shadow keeps its side
		/// relative to the mirrored glyphs.
		/// </summary>
		private static readonly Vector2[] shadowOffset = { new Vector2(2, 2), new Vector2(-2, 2), new Vector2(2, -2), new Vector2(-2, -2) };
		/// <summary>
		/// Origin at the middle of an 80x80 icon, so icons are placed by their centre.
		/// </summary>
		private static readonly Vector2 buttonCentre = new Vector2(40, 40);
		/// <summary>
		/// The six caches are parallel lists: entry i of each describes the same parsed string, so
		/// they must always be appended together.
		/// </summary>
		private static List<string> stringCache = new List<string>();
		private static List<string> spacedStringCache = new List<string>();
		private static List<List<Button>> buttonCache = new List<List<Button>>();
		private static List<byte> sizeCache = new List<byte>();
		private static List<float> buttonIconScaleCache = new List<float>();
		private static List<float> buttonAlphaCache = new List<float>();
		/// <summary>
		/// One parsed tag: the x offset of its gap from the start of the spaced string, in unscaled
		/// font pixels, and the code found between the braces.
		/// </summary>
		private struct Button
		{
			public float XFromEdge;
			public string buttonCode;
			public Button(float XFromEdge, string buttonCode)
			{
				this.XFromEdge = XFromEdge;
				this.buttonCode = buttonCode;
			}
		}
		/// <summary>
		/// Worked example for the spacing loop: with a line height of 40 and a space width of 12, x
		/// runs 12, 24, 36, 48. That gives four spaces and a `buttonXOffset` of 8.
		/// </summary>
		public static void load()
		{
			fonts = new SpriteFont[3];
			fonts[0] = Program.game.Content.Load<SpriteFont>(@"fonts\small");
			fonts[1] = Program.game.Content.Load<SpriteFont>(@"fonts\medium");
			fonts[2] = Program.game.Content.Load<SpriteFont>(@"fonts\large");
			spaceWidth = new float[fonts.Length];
			heightScale = new float[fonts.Length];
			controllerButtonSpaces = new string[fonts.Length];
			buttonXOffset = new float[fonts.Length];
			for (int i = 0; i < fonts.Length; i++)
			{
				spaceWidth[i] = fonts[i].MeasureString(" ").X;
				// The line height is measured on a mixed sample of letters and digits, then capped
				// at 80 so icons are never scaled above their native size.
				float height = Math.Min(fonts[i].MeasureString("1234567890ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz1234567890 ").Y, 80);
				heightScale[i] = height / 80;
				float x = 0;
				controllerButtonSpaces[i] = "";
				while (x < height)
				{
					x += spaceWidth[i];
					controllerButtonSpaces[i] += " ";
				}
				buttonXOffset[i] = x - height;
			}
		}
		/// <summary>
		/// The shorter overloads fill in white text, a black shadow, scale 1, icon scale 1, no flip
		/// and full icon alpha.
		/// </summary>
		public static void drawText(string text, byte size, int X, int Y)
		{
			drawText(text, size, X, Y, Color.White, Color.Black, 1, 1, SpriteEffects.None, 1);
		}
		public static void drawText(string text, byte size, int X, int Y, Color colour)
		{
			drawText(text, size, X, Y, colour, Color.Black, 1, 1, SpriteEffects.None, 1);
		}
		public static void drawText(string text, byte size, int X, int Y, Color colour, Color shadowColour)
		{
			drawText(text, size, X, Y, colour, shadowColour, 1, 1, SpriteEffects.None, 1);
		}
		public static void drawText(string text, byte size, int X, int Y, Color colour, Color shadowColour, float scale)
		{
			drawText(text, size, X, Y, colour, shadowColour, scale, 1, SpriteEffects.None, 1);
		}
		public static void drawText(string text, byte size, int X, int Y, Color colour, Color shadowColour, float scale, float buttonIconScale)
		{
			drawText(text, size, X, Y, colour, shadowColour, scale, buttonIconScale, SpriteEffects.None, 1);
		}
		public static void drawText(string text, byte size, int X, int Y, Color colour, Color shadowColour, float scale, float buttonIconScale, SpriteEffects spriteEffects)
		{
			drawText(text, size, X, Y, colour, shadowColour, scale, buttonIconScale, spriteEffects, 1);
		}
		public static void drawText(string text, byte size, int X, int Y, Color colour, Color shadowColour, float scale, float buttonIconScale, SpriteEffects spriteEffects, float buttonAlpha)
		{
			// Strings shorter than three characters cannot hold a tag such as {a}, so they skip
			// parsing; -1 marks "no tags" for the rest of the method.
			int buttonStartIndex = text.Length < 3 ? -1 : text.IndexOf("{");
			int cacheIndex = buttonStartIndex > -1 ? 0 : -1;
			while (cacheIndex > -1)
			{
				// Finds the next cached copy of the same text at or after `cacheIndex`. The same
				// string drawn with a different size, icon scale or alpha gets its own entry, so
				// the search continues until all three match.
				cacheIndex = stringCache.IndexOf(text, cacheIndex);
				if (cacheIndex == -1)
				{
					stringCache.Add(text);
					List<Button> buttons = new List<Button>();
					while (buttonStartIndex > -1)
					{
						// Each pass replaces the first remaining tag. Earlier tags are already
						// spaces, so the first "}" closes the current tag, and the prefix width
						// already includes the earlier gaps.
						string prefix = text.Substring(0, buttonStartIndex);
						int buttonFinishIndex = text.IndexOf("}");
						string suffix = text.Substring(buttonFinishIndex + 1);
						buttons.Add(new Button(fonts[size].MeasureString(prefix).X, text.Substring(buttonStartIndex + 1, buttonFinishIndex - buttonStartIndex - 1)));
						// The gap keeps a share of the full space run: for example, 4 spaces at
						// icon scale 0.5 gives Round(2) = 2 spaces.
						text = prefix + controllerButtonSpaces[size].Substring(0, (int)Math.Round(controllerButtonSpaces[size].Length * buttonIconScale)) + suffix;
						buttonStartIndex = text.IndexOf("{");
					}
					spacedStringCache.Add(text);
					buttonCache.Add(buttons);
					sizeCache.Add(size);
					buttonIconScaleCache.Add(buttonIconScale);
					buttonAlphaCache.Add(buttonAlpha);
					// The new entry sits at the end of every parallel list, so the last index
					// addresses it.
					cacheIndex = buttonCache.Count - 1;
					break;
				}
				if (sizeCache[cacheIndex] == size
				 && Math.Abs(buttonIconScaleCache[cacheIndex] - buttonIconScale) < 0.001f
				 && Math.Abs(buttonAlphaCache[cacheIndex] - buttonAlpha) < 0.001f)
					break;
				cacheIndex++;
			}
			// Strings without tags are measured and drawn as given; tagged ones use their spaced
			// version, so the size counts the icon gaps.
			Vector2 textSize = fonts[size].MeasureString(cacheIndex == -1 ? text : spacedStringCache[cacheIndex]) * scale;
			// Coordinates of 500000 or more request centring: 1000640 centres the text
			// horizontally, and larger or smaller values shift it right or left by the difference.
			// For example, a width of 200 and X = 1000650 give 540 + 10 = 550. Y works the same
			// way around 1000360 on the 720-pixel height.
			if (X >= 500000)
				X = (int)((1280 - textSize.X) / 2) + X - 1000640;
			if (Y >= 500000)
				Y = (int)((720 - textSize.Y) / 2) + Y - 1000360;
			Vector2 position = new Vector2(X, Y);
			// Text is drawn only if its box overlaps the 1280x720 screen; the shadow goes first so
			// the main text covers it.
			if (X < 1280 && Y < 720 && X + textSize.X > 0 && Y + textSize.Y > 0)
			{
				Game1.spriteBatch.DrawString(fonts[size], cacheIndex == -1 ? text : spacedStringCache[cacheIndex], position + shadowOffset[(int)spriteEffects] * scale, shadowColour, 0, Vector2.Zero, scale, spriteEffects, 0);
				Game1.spriteBatch.DrawString(fonts[size], cacheIndex == -1 ? text : spacedStringCache[cacheIndex], position, colour, 0, Vector2.Zero, scale, spriteEffects, 0);
			}
			if (cacheIndex != -1)
			{
				// Icons are centred on the vertical middle of the text box. Their tint keeps the
				// text colour's alpha multiplied by `buttonAlpha`, without its hue.
				Vector2 centreHeight = position + textSize / 2;
				float drawScale = heightScale[size] * scale * buttonIconScale;
				colour = Color.White * (colour.A / 255f) * buttonAlpha;
				for (int i = 0; i < buttonCache[cacheIndex].Count; i++)
				{
					// Horizontal centre of the icon: the gap's start plus 40 (half the icon) and
					// the overshoot, scaled to the font height, then multiplied by the text scale
					// and added to the resolved X.
					Vector2 drawPosition = new Vector2(X + (buttonCache[cacheIndex][i].XFromEdge + (buttonXOffset[size] + 40) * heightScale[size]) * scale, centreHeight.Y);
					// Codes are compared as exact strings; an unrecognised code still leaves its
					// gap but draws no icon. The g0–g3 codes choose an 80-pixel-wide frame of
					// `buttonGuideImage` from the matching `Input.playerControllers` entry plus
					// one.
					if (buttonCache[cacheIndex][i].buttonCode == "start")
						Game1.spriteBatch.Draw(Input.buttonStartImage, drawPosition, null, colour, 0, buttonCentre, drawScale, SpriteEffects.None, 0);
					else if (buttonCache[cacheIndex][i].buttonCode == "back")
						Game1.spriteBatch.Draw(Input.buttonBackImage, drawPosition, null, colour, 0, buttonCentre, drawScale, SpriteEffects.None, 0);
					else if (buttonCache[cacheIndex][i].buttonCode == "a")
						Game1.spriteBatch.Draw(Input.buttonAImage, drawPosition, null, colour, 0, buttonCentre, drawScale, SpriteEffects.None, 0);
					else if (buttonCache[cacheIndex][i].buttonCode == "b")
						Game1.spriteBatch.Draw(Input.buttonBImage, drawPosition, null, colour, 0, buttonCentre, drawScale, SpriteEffects.None, 0);
					else if (buttonCache[cacheIndex][i].buttonCode == "x")
						Game1.spriteBatch.Draw(Input.buttonXImage, drawPosition, null, colour, 0, buttonCentre, drawScale, SpriteEffects.None, 0);
					else if (buttonCache[cacheIndex][i].buttonCode == "y")
						Game1.spriteBatch.Draw(Input.buttonYImage, drawPosition, null, colour, 0, buttonCentre, drawScale, SpriteEffects.None, 0);
					else if (buttonCache[cacheIndex][i].buttonCode == "ls")
						Game1.spriteBatch.Draw(Input.leftStickImage, drawPosition, null, colour, 0, buttonCentre, drawScale, SpriteEffects.None, 0);
					else if (buttonCache[cacheIndex][i].buttonCode == "rs")
						Game1.spriteBatch.Draw(Input.rightStickImage, drawPosition, null, colour, 0, buttonCentre, drawScale, SpriteEffects.None, 0);
					else if (buttonCache[cacheIndex][i].buttonCode == "lt")
						Game1.spriteBatch.Draw(Input.leftTriggerImage, drawPosition, null, colour, 0, buttonCentre, drawScale, SpriteEffects.None, 0);
					else if (buttonCache[cacheIndex][i].buttonCode == "rt")
						Game1.spriteBatch.Draw(Input.rightTriggerImage, drawPosition, null, colour, 0, buttonCentre, drawScale, SpriteEffects.None, 0);
					else if (buttonCache[cacheIndex][i].buttonCode == "lb")
						Game1.spriteBatch.Draw(Input.leftShoulderImage, drawPosition, null, colour, 0, buttonCentre, drawScale, SpriteEffects.None, 0);
					else if (buttonCache[cacheIndex][i].buttonCode == "rb")
						Game1.spriteBatch.Draw(Input.rightShoulderImage, drawPosition, null, colour, 0, buttonCentre, drawScale, SpriteEffects.None, 0);
					else if (buttonCache[cacheIndex][i].buttonCode == "g0")
						Game1.spriteBatch.Draw(Input.buttonGuideImage, drawPosition, new Rectangle((Input.playerControllers[0] + 1) * 80, 0, 80, 80), colour, 0, buttonCentre, drawScale, SpriteEffects.None, 0);
					else if (buttonCache[cacheIndex][i].buttonCode == "g1")
						Game1.spriteBatch.Draw(Input.buttonGuideImage, drawPosition, new Rectangle((Input.playerControllers[1] + 1) * 80, 0, 80, 80), colour, 0, buttonCentre, drawScale, SpriteEffects.None, 0);
					else if (buttonCache[cacheIndex][i].buttonCode == "g2")
						Game1.spriteBatch.Draw(Input.buttonGuideImage, drawPosition, new Rectangle((Input.playerControllers[2] + 1) * 80, 0, 80, 80), colour, 0, buttonCentre, drawScale, SpriteEffects.None, 0);
					else if (buttonCache[cacheIndex][i].buttonCode == "g3")
						Game1.spriteBatch.Draw(Input.buttonGuideImage, drawPosition, new Rectangle((Input.playerControllers[3] + 1) * 80, 0, 80, 80), colour, 0, buttonCentre, drawScale, SpriteEffects.None, 0);
					else if (buttonCache[cacheIndex][i].buttonCode == "dpad")
						Game1.spriteBatch.Draw(Input.DPadImage, drawPosition, null, colour, 0, buttonCentre, drawScale, SpriteEffects.None, 0);
				}
			}
		}
		/// <summary>
		/// StringBuilder text is measured and drawn directly, with no tag parsing or caching, so
		/// braces appear as literal characters.
		/// </summary>
		public static void drawText(System.Text.StringBuilder stringBuilder, byte size, int X, int Y)
		{
			drawText(stringBuilder, size, X, Y, Color.White, Color.Black, 1, SpriteEffects.None);
		}
		public static void drawText(System.Text.StringBuilder stringBuilder, byte size, int X, int Y, Color colour)
		{
			drawText(stringBuilder, size, X, Y, colour, Color.Black, 1, SpriteEffects.None);
		}
		public static void drawText(System.Text.StringBuilder stringBuilder, byte size, int X, int Y, Color colour, Color shadowColour)
		{
			drawText(stringBuilder, size, X, Y, colour, shadowColour, 1, SpriteEffects.None);
		}
		public static void drawText(System.Text.StringBuilder stringBuilder, byte size, int X, int Y, Color colour, Color shadowColour, float scale)
		{
			drawText(stringBuilder, size, X, Y, colour, shadowColour, scale, SpriteEffects.None);
		}
		/// <summary>
		/// Uses the same centring codes, screen-overlap check and flip-aware shadow as the string
		/// version.
		/// </summary>
		public static void drawText(System.Text.StringBuilder stringBuilder, byte size, int X, int Y, Color colour, Color shadowColour, float scale, SpriteEffects spriteEffects)
		{
			Vector2 textSize = fonts[size].MeasureString(stringBuilder) * scale;
			if (X >= 500000)
				X = (int)((1280 - textSize.X) / 2) + X - 1000640;
			if (Y >= 500000)
				Y = (int)((720 - textSize.Y) / 2) + Y - 1000360;
			Vector2 position = new Vector2(X, Y);
			if (X < 1280 && Y < 720 && X + textSize.X > 0 && Y + textSize.Y > 0)
			{
				Game1.spriteBatch.DrawString(fonts[size], stringBuilder, position + shadowOffset[(int)spriteEffects] * scale, shadowColour, 0, Vector2.Zero, scale, spriteEffects, 0);
				Game1.spriteBatch.DrawString(fonts[size], stringBuilder, position, colour, 0, Vector2.Zero, scale, spriteEffects, 0);
			}
		}
		/// <summary>
		/// Text that already fits is returned as one trimmed line. Otherwise words are packed
		/// greedily, and a single word wider than `width` is kept whole rather than split.
		/// </summary>
		public static string[] splitText(string text, byte size, int width, float scale)
		{
			List<string> stringList = new List<string>();
			if (fonts[size].MeasureString(text).X * scale > width)
			{
				string wrappedText = "";
				while (true)
				{
					// Each step takes the next word together with its trailing space; zero means
					// no space remains and only the last word is left.
					int breakIndex = text.IndexOf(" ") + 1;
					if (breakIndex == 0)
					{
						// The final word joins the current line if the combined line fits;
						// otherwise the current line and the word become separate lines.
						if (fonts[size].MeasureString(wrappedText + text).X * scale > width)
						{
							stringList.Add(wrappedText);
							stringList.Add(text);
						}
						else
							stringList.Add(wrappedText + text);
						break;
					}
					// If adding the word makes the line too wide, the current line is emitted and
					// the word starts the next one. For example, if "one two " fits but "one two
					// three " does not, "one two " is emitted and "three " begins a new line.
					if (fonts[size].MeasureString(wrappedText + text.Substring(0, breakIndex)).X * scale > width)
					{
						stringList.Add(wrappedText);
						wrappedText = text.Substring(0, breakIndex);
					}
					else
						wrappedText += text.Substring(0, breakIndex);
					text = text.Substring(breakIndex);
				}
			}
			else
				stringList.Add(text);
			string[] strings = new string[stringList.Count];
			for (int i = 0; i < stringList.Count; i++)
				strings[i] = stringList[i].ToString().Trim();
			return strings;
		}
	}
}
