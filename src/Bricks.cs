/*
 * Runs a bat-and-ball brick-breaking minigame on a 30 by 16 tile map with a 14 by 3 grid of
 * bricks. regenerate builds a layout for a game type and resets bat and ball, Update moves bat and
 * ball, resolves bounces and brick hits and decides pass or fail, and Draw renders the scene. Each
 * brick cell holds 0 for empty, 1 to 99 for alive, and 100 to 160 for a collapse animation. Draw
 * advances that animation one step per call, and Update clears cells that reach 160.
 */
using System;
using Microsoft.Xna.Framework;

namespace MinigameMarathon
{
	public class Bricks : MiniGame, IMiniGame
	{
		/// <summary>
		/// Bat widths in tiles, indexed by (int)gameType, so five game types are expected.
		/// </summary>
		static readonly int[] batWidth = { 8, 6, 4, 4, 6 };
		static readonly int[] halfBatWidth = { Bricks.batWidth[0] / 2, Bricks.batWidth[1] / 2, Bricks.batWidth[2] / 2, Bricks.batWidth[3] / 2, Bricks.batWidth[4] / 2 };
		/// <summary>
		/// Number of bricks removed at random from the filled layout in regenerate, indexed by
		/// (int)gameType.
		/// </summary>
		static readonly int[] bricksToRemove = { 5, 3, 10, 22, 19 };
		/// <summary>
		/// Maximum bat speed in tiles per update under stick control.
		/// </summary>
		private const float batTerminalVelocity = 0.6f;
		float batSpeed;
		Vector2 ballPosition;
		Vector2 ballDirection;
		const float brickXOffset = 1f;
		const float brickYOffset = 1f;
		int bricksX;
		int bricksY;
		float batX;
		/// <summary>
		/// Explosion frame for the ball: 0 is none, 1 starts it, and Draw counts it up to 60.
		/// </summary>
		int ballExplosion;
		/// <summary>
		/// Brick cell (i, j) is centred at (i*2+2, j*2+2) on the map.
		/// </summary>
		int[,] bricks = new int[14, 3];
		/// <summary>
		/// Starts at 0 and rises by 1/brickCount per hit, so pitch climbs through the round.
		/// </summary>
		float collectSoundPitch;
		float collectSoundPitchChange;
		/// <summary>
		/// Marks the outer map border, giving the bottom row a different tile value from the top
		/// row and sides.
		/// </summary>
		public Bricks(Game game, int playerIndex, int minigameIndex) : base(game, playerIndex, false, minigameIndex)
		{
			this.bricksX = this.bricks.GetLength(0);
			this.bricksY = this.bricks.GetLength(1);
			for (int i = 1; i < 29; i++) {
				this.map[i, 0] = 1;
				this.map[i, 15] = 2;
			}
			for (int j = 0; j < 16; j++) {
				this.map[0, j] = 1;
				this.map[29, j] = 1;
			}
		}
		public override void Update(GameTime gameTime)
		{
			if (Game1.gameState != Game1.GameState.LoadingContent) {
				// Game logic only advances when the minigame is active, unpaused, past its
				// instructions, not fading, free of messages and in a focused window.
				if (this.active && GameControl.paused == -1 && this.instructionsDisplay <= -1 && GameControl.fadeOut <= 0 && !Message.isActive() && base.Game.IsActive) {
					if (this.gameType == MiniGame.GameType.Demo) {
						// The demo bat eases toward the ball: 75% old position, 25% ball X, plus a
						// wave wobble, clamped to the same range as the player bat.
						this.batX = MathHelper.Clamp(this.batX * 0.75f + this.ballPosition.X * 0.25f + UsefulStuff.wave(250, 0.35f, 0f), 1.5f + Bricks.halfBatWidth[(int)this.gameType], 30 - Bricks.halfBatWidth[(int)this.gameType] - 0.5f);
					} else {
						// The 0.1 dead zone ignores stick drift, and the stick then accelerates
						// the bat rather than setting its speed directly.
						if (Math.Abs(Input.amountLeftThumbstickX(this.playerIndex, true)) > 0.1f) {
							this.batSpeed = MathHelper.Clamp(this.batSpeed + Input.amountLeftThumbstickX(this.playerIndex, true) / 5f, -Bricks.batTerminalVelocity, Bricks.batTerminalVelocity);
						} else {
							this.batSpeed *= 0.75f;
						}
						this.batX += this.batSpeed;
						// The allowed centre range is [1.5 + half, 29.5 - half]. For width 8 that
						// is [5.5, 25.5]. Going outside undoes the move and rebounds at half
						// speed.
						if (this.batX < 1.5f + Bricks.halfBatWidth[(int)this.gameType] || this.batX > 30 - Bricks.halfBatWidth[(int)this.gameType] - 0.5f) {
							this.batX -= this.batSpeed;
							this.batSpeed = -this.batSpeed / 2f;
						}
					}
					// The pre-move position is kept for the bat crossing test and for ranking
					// bricks by distance.
					Vector2 previousBallPosition = this.ballPosition;
					this.ballPosition += this.ballDirection;
					// A bat hit needs a downward ball crossing into the band between Y 13.5 and
					// 14.4, with X between batX - half - 1 and batX + half.
					if (previousBallPosition.Y < 14.4f && this.ballPosition.Y > 13.5f && this.ballPosition.X > this.batX - Bricks.halfBatWidth[(int)this.gameType] - 1f && this.ballPosition.X < this.batX + Bricks.halfBatWidth[(int)this.gameType] && this.ballDirection.Y > 0f) {
						// The ball's X within the bat span, mapped by transition and offset by
						// PiOver4/2, sets the new horizontal component, so off-centre hits angle
						// the ball.
						this.ballDirection.X = UsefulStuff.transition((int)((this.batX - Bricks.halfBatWidth[(int)this.gameType] - 1f) * 100f), (int)((this.batX + Bricks.halfBatWidth[(int)this.gameType]) * 100f), (int)(this.ballPosition.X * 100f), false, false, MathHelper.PiOver4) - MathHelper.PiOver4 / 2f;
						this.ballPosition.Y -= this.ballDirection.Y;
						this.ballDirection.Y = -this.ballDirection.Y;
						this.ballDirection.Normalize();
						// After normalizing, dividing by 4 keeps the ball speed at 0.25 tiles per
						// update.
						this.ballDirection /= 4f;
						GameControl.playBounceSound = 0.5f;
					} else if (this.ballPosition.Y < 1.5f) {
						this.ballPosition.Y -= this.ballDirection.Y;
						this.ballDirection.Y = -this.ballDirection.Y;
						GameControl.playBounceSound = 0f;
					} else if (this.ballPosition.Y > 14.5f) {
						if (this.gameType == MiniGame.GameType.Demo) {
							this.ballPosition.Y -= this.ballDirection.Y;
							this.ballDirection.Y = -this.ballDirection.Y;
						} else {
							this.ballExplosion = 1;
							this.fail();
						}
					}
					if (this.ballPosition.X < 1.5f || this.ballPosition.X > 28.5f) {
						this.ballPosition.X -= this.ballDirection.X;
						this.ballDirection.X = -this.ballDirection.X;
						GameControl.playBounceSound = 0f;
					}
					// Only one brick is hit per update. Among bricks whose hit zone holds the new
					// ball position, the one nearest the previous position wins.
					float nearestBrickDistance = float.MaxValue;
					int nearestBrickX = -1;
					int nearestBrickY = -1;
					bool? nearestBrickBouncesY = null;
					for (int i = 0; i < this.bricksX; i++) {
						for (int j = 0; j < this.bricksY; j++) {
							// The brick's centre is measured from the pre-move position.
							float brickDistance = Vector2.Distance(previousBallPosition, new Vector2(i * 2 + Bricks.brickXOffset + 1f, j * 2 + Bricks.brickYOffset + 1f));
							if (brickDistance < nearestBrickDistance) {
								bool? bouncesY = null;
								// The 3 by 3 square around a brick's centre is split into four
								// triangles meeting at the centre. The top and bottom triangles
								// reflect Y and the side triangles reflect X, and each counts only
								// when the ball moves into that face.
								if (this.ballDirection.Y > 0f && this.bricks[i, j] > 0 && this.bricks[i, j] < 100 && UsefulStuff.pointIn2DTriangle(i * 2 + Bricks.brickXOffset - 0.5f, j * 2 + Bricks.brickYOffset - 0.5f, i * 2 + Bricks.brickXOffset + 1f, j * 2 + Bricks.brickYOffset + 1f, i * 2 + Bricks.brickXOffset + 2.5f, j * 2 + Bricks.brickYOffset - 0.5f, this.ballPosition.X, this.ballPosition.Y)) {
									bouncesY = true;
								} else if (this.ballDirection.Y < 0f && this.bricks[i, j] > 0 && this.bricks[i, j] < 100 && UsefulStuff.pointIn2DTriangle(i * 2 + Bricks.brickXOffset - 0.5f, j * 2 + Bricks.brickYOffset + 2.5f, i * 2 + Bricks.brickXOffset + 1f, j * 2 + Bricks.brickYOffset + 1f, i * 2 + Bricks.brickXOffset + 2.5f, j * 2 + Bricks.brickYOffset + 2.5f, this.ballPosition.X, this.ballPosition.Y)) {
									bouncesY = true;
								} else if (this.ballDirection.X > 0f && this.bricks[i, j] > 0 && this.bricks[i, j] < 100 && UsefulStuff.pointIn2DTriangle(i * 2 + Bricks.brickXOffset - 0.5f, j * 2 + Bricks.brickYOffset - 0.5f, i * 2 + Bricks.brickXOffset + 1f, j * 2 + Bricks.brickYOffset + 1f, i * 2 + Bricks.brickXOffset - 0.5f, j * 2 + Bricks.brickYOffset + 2.5f, this.ballPosition.X, this.ballPosition.Y)) {
									bouncesY = false;
								} else if (this.ballDirection.X < 0f && this.bricks[i, j] > 0 && this.bricks[i, j] < 100 && UsefulStuff.pointIn2DTriangle(i * 2 + Bricks.brickXOffset + 2.5f, j * 2 + Bricks.brickYOffset - 0.5f, i * 2 + Bricks.brickXOffset + 1f, j * 2 + Bricks.brickYOffset + 1f, i * 2 + Bricks.brickXOffset + 2.5f, j * 2 + Bricks.brickYOffset + 2.5f, this.ballPosition.X, this.ballPosition.Y)) {
									bouncesY = false;
								}
								if (bouncesY.HasValue) {
									nearestBrickBouncesY = bouncesY;
									nearestBrickX = i;
									nearestBrickY = j;
									nearestBrickDistance = brickDistance;
								}
							}
						}
					}
					// A hit sets the brick to 100 to start its collapse, plays the rising collect
					// sound, and undoes the step on the bounce axis before reflecting.
					if (nearestBrickBouncesY.HasValue) {
						this.bricks[nearestBrickX, nearestBrickY] = 100;
						GameControl.playCollectSound = this.collectSoundPitch;
						this.collectSoundPitch += this.collectSoundPitchChange;
						if (nearestBrickBouncesY.Value) {
							this.ballPosition.Y -= this.ballDirection.Y;
							this.ballDirection.Y = -this.ballDirection.Y;
						} else {
							this.ballPosition.X -= this.ballDirection.X;
							this.ballDirection.X = -this.ballDirection.X;
						}
					}
					// Clears bricks whose collapse, counted up by Draw, has finished.
					for (int i = 0; i < this.bricksX; i++) {
						for (int j = 0; j < this.bricksY; j++) {
							if (this.bricks[i, j] == 160) {
								this.bricks[i, j] = 0;
							}
						}
					}
					// Dying bricks (100 or more) already count as broken, so the pass comes as the
					// last live brick is hit.
					if (this.gameType != MiniGame.GameType.Demo) {
						bool allBricksBroken = true;
						for (int i = 0; i < this.bricksX; i++) {
							for (int j = 0; j < this.bricksY; j++) {
								if (this.bricks[i, j] > 0 && this.bricks[i, j] < 100) {
									allBricksBroken = false;
									break;
								}
							}
							if (!allBricksBroken) {
								break;
							}
						}
						if (allBricksBroken) {
							this.ballExplosion = 1;
							this.pass();
						}
					} else {
						// The demo never ends. It counts every non-empty cell, dying ones
						// included, and tops the grid back up to 30.
						int brickCount = 0;
						for (int j = 0; j < this.bricksX; j++) {
							for (int k = 0; k < this.bricksY; k++) {
								if (this.bricks[j, k] != 0) {
									brickCount++;
								}
							}
						}
						// New bricks go in random empty cells at least 8 tiles from the ball.
						// After 1000 failed tries the refill stops for this update.
						while (brickCount < 30) {
							int attempts = 0;
							int newBrickX;
							int newBrickY;
							do {
								attempts++;
								newBrickX = this.random.Next(0, this.bricksX);
								newBrickY = this.random.Next(0, this.bricksY);
							} while (attempts < 1000 && (this.bricks[newBrickX, newBrickY] != 0 || Vector2.Distance(new Vector2(newBrickX * 2 + Bricks.brickXOffset + 1f, newBrickY * 2 + Bricks.brickYOffset + 1f), this.ballPosition) < 8f));
							if (attempts >= 1000) {
								break;
							}
							this.bricks[newBrickX, newBrickY] = 1;
							brickCount++;
						}
					}
				}
				base.Update(gameTime);
				return;
			}
			base.Update(gameTime);
		}
		public override void Draw(GameTime gameTime)
		{
			// Only the 2D pass draws, onto the minigame's own render target.
			if (Game1.gameState != Game1.GameState.LoadingContent && this.activeDrawing && Game1.drawPass == Game1.DrawPasses._2DPass) {
				this.activateRenderTarget();
				for (int i = 0; i < this.bricksX; i++) {
					for (int j = 0; j < this.bricksY; j++) {
						// Advances each collapsing brick one frame per draw, so a collapse lasts
						// 60 draws.
						if (this.bricks[i, j] >= 100 && this.bricks[i, j] < 160) {
							this.bricks[i, j]++;
						}
					}
				}
				this.drawMap();
				for (int i = 0; i < this.bricksX; i++) {
					for (int j = 0; j < this.bricksY; j++) {
						if (this.bricks[i, j] != 0) {
							// Bricks are drawn yellow at size 2, using bricks - 100 as the
							// animation frame, or 0 for live bricks.
							this.drawObject(MiniGame.ImageType.Block, i * 2 + 2, j * 2 + 2, Color.Yellow, 2f, Math.Max(this.bricks[i, j] - 100, 0));
						}
					}
				}
				this.drawObject(MiniGame.ImageType.Ball, this.ballPosition.X, this.ballPosition.Y, Color.White, 1f, this.ballExplosion);
				// The bat image is chosen by offsetting Bat4 by the width, and it is placed by its
				// left edge at batX - half.
				this.drawObject(MiniGame.ImageType.Bat4 + Bricks.batWidth[(int)this.gameType], this.batX - Bricks.halfBatWidth[(int)this.gameType], 14.5f, Color.LimeGreen, 1f, 0);
				// The explosion frame counts from 1 to 60 and then holds.
				if (this.ballExplosion > 0 && this.ballExplosion < 60) {
					this.ballExplosion++;
				}
				base.Draw(gameTime);
				return;
			}
			base.Draw(gameTime);
		}
		/// <summary>
		/// Rebuilds the round for a game type: fills a layout, removes random bricks, then resets
		/// bat, ball and sound pitch.
		/// </summary>
		public void regenerate(MiniGame.GameType gameType)
		{
			this.reset(gameType);
			for (int i = 0; i < this.bricksX; i++) {
				for (int j = 0; j < this.bricksY; j++) {
					this.bricks[i, j] = 0;
				}
			}
			// With 3 rows, Easy and Tricky fill only the middle row from columns 1 to 12, which is
			// 12 bricks. Devious fills rows 1 and 2, and other types fill all 42 cells.
			if (gameType == MiniGame.GameType.Easy || gameType == MiniGame.GameType.Tricky) {
				for (int i = 1; i < this.bricksX - 1; i++) {
					for (int j = 1; j < this.bricksY - 1; j++) {
						this.bricks[i, j] = 1;
					}
				}
			} else if (gameType == MiniGame.GameType.Devious) {
				for (int i = 1; i < this.bricksX - 1; i++) {
					for (int j = 1; j < this.bricksY; j++) {
						this.bricks[i, j] = 1;
					}
				}
			} else {
				for (int i = 0; i < this.bricksX; i++) {
					for (int j = 0; j < this.bricksY; j++) {
						this.bricks[i, j] = 1;
					}
				}
			}
			int bricksRemoved = 0;
			// Removal picks random cells within the filled region and skips cells already empty,
			// so it repeats until the count is met.
			while (bricksRemoved < Bricks.bricksToRemove[(int)gameType]) {
				int removeX = this.random.Next((gameType == MiniGame.GameType.RockHard || gameType == MiniGame.GameType.Demo) ? 0 : 1, this.bricksX - ((gameType == MiniGame.GameType.RockHard || gameType == MiniGame.GameType.Demo) ? 0 : 1));
				int removeY = this.random.Next((gameType == MiniGame.GameType.RockHard || gameType == MiniGame.GameType.Demo) ? 0 : 1, this.bricksY - ((gameType == MiniGame.GameType.Devious || gameType == MiniGame.GameType.RockHard || gameType == MiniGame.GameType.Demo) ? 0 : 1));
				if (this.bricks[removeX, removeY] != 0) {
					this.bricks[removeX, removeY] = 0;
					bricksRemoved++;
				}
			}
			this.batX = 15f;
			this.batSpeed = 0f;
			// The ball starts just above the 13.5 catch line and moves upward.
			this.ballPosition = new Vector2(14.5f, 13.49f);
			// The horizontal component is ±0.1 to 0.3 against a vertical -1, so the ball launches
			// nearly straight up. After normalizing and dividing by 4 its speed is 0.25.
			this.ballDirection = new Vector2((float)(this.random.NextDouble() * 0.2f + 0.1f) * (this.randomBool() ? 1 : -1), -1f);
			this.ballDirection.Normalize();
			this.ballDirection /= 4f;
			this.ballExplosion = 0;
			this.collectSoundPitch = 0f;
			int brickCount = 0;
			for (int i = 0; i < this.bricksX; i++) {
				for (int j = 0; j < this.bricksY; j++) {
					if (this.bricks[i, j] == 1) {
						brickCount++;
					}
				}
			}
			// For 12 bricks the step is 1/12, so the last hit plays at pitch 11/12.
			this.collectSoundPitchChange = 1f / brickCount;
		}
		/// <summary>
		/// While the round is undecided, runs one more logic step. The shown Update logic never
		/// reads gameTime, so passing null only reaches base.Update.
		/// </summary>
		protected override void additionalUpdate()
		{
			if (!this.passed && !this.failed) {
				this.Update(null);
			}
			base.additionalUpdate();
		}
	}
}
