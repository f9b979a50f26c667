/*
 * Runs a single-player bat-and-ball minigame: the player's bat on the left faces a computer bat on
 * the right, the ball rebounds off the top and bottom walls, and off the bats at an angle set by
 * where it strikes. A ball getting past the player's bat fails the game, and one getting past the
 * computer's bat passes it. Outside the demo, ballSpeed grows every update; in the demo both bats
 * track the ball automatically and the ball rebounds from both ends. regenerate sets positions
 * before play, and Draw renders and advances the explosion counters Update sets.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace MinigameMarathon
{
	public class Tennis : MiniGame,IMiniGame
	{
		/// <summary>
		/// Divides the computer bat's speed cap by game type, from 0.175 at index 0 to 0.35 at
		/// index 3; a divisor of 0 gives infinite float bounds and so no cap.
		/// </summary>
		private static readonly float[] batTerminalVelocityDivisor=new float[]{2,1.66f,1.33f,1,0};
		private const int batHeight=4;
		private const int halfBatHeight=2;
		private const float batTerminalVelocity=0.35f;
		private const float ballAcceleration=0.0005f;
		private float bat1Y,bat2Y,bat1Speed,bat2Speed;
		private Vector2 ballPosition,ballDirection;
		private float ballSpeed;
		private int ballExplode,bat1Explode,bat2Explode;
		
		public Tennis(
			Game game,
			int playerIndex,
			int minigameIndex
			) : base(game, playerIndex, false, minigameIndex)
		{
			for(int x=0;x<30;x++)
			{
				map[x,0]=1;
				map[x,15]=1;
			}
			// Left and right columns use map values 2 and 3, unlike the top and bottom walls.
			for(int y=1;y<15;y++)
			{
				map[0,y]=2;
				map[29,y]=3;
			}
		}
		
		public override void Update(GameTime gameTime)
		{
			if(Game1.gameState==Game1.GameState.LoadingContent||!active||GameControl.paused!=-1||instructionsDisplay>-1||GameControl.fadeOut>0
				||Message.isActive()||!Game.IsActive)
			{
				base.Update(gameTime);
				return;
			}
			
			float newPos;
			if(gameType==GameType.Demo)
			{
				if(ballPosition.X<22)
				{
					// Each demo bat moves only while the ball is within reach of its side, easing
					// a quarter of the way toward the ball plus a wave offset, clamped to 3.5 to
					// 13.5 and limited to 0.35 per update.
					newPos=MathHelper.Clamp(bat1Y*0.75f+ballPosition.Y*0.25f+UsefulStuff.wave(140,0.2f,0),3.5f,13.5f);
					if(Math.Abs(newPos-bat1Y)>batTerminalVelocity)
					{
						bat1Y+=Math.Sign(newPos-bat1Y)*batTerminalVelocity;
					}
					else
					{
						bat1Y=newPos;
					}
				}
				if(ballPosition.X>7)
				{
					newPos=MathHelper.Clamp(bat2Y*0.75f+ballPosition.Y*0.25f+UsefulStuff.wave(190,0.2f,0),3.5f,13.5f);
					if(Math.Abs(newPos-bat2Y)>batTerminalVelocity)
					{
						bat2Y+=Math.Sign(newPos-bat2Y)*batTerminalVelocity;
					}
					else
					{
						bat2Y=newPos;
					}
				}
			}
			else
			{
				if(Math.Abs(Input.amountLeftThumbstickY(playerIndex,true))>0.1f)
				{
					// Beyond a 0.1 dead zone, the stick changes speed by a fifth of its
					// deflection, capped at 0.35; otherwise speed decays by a quarter each update.
					bat1Speed=MathHelper.Clamp(bat1Speed-Input.amountLeftThumbstickY(playerIndex,true)/5,-batTerminalVelocity,batTerminalVelocity);
				}
				else
				{
					bat1Speed*=0.75f;
				}
				bat1Y+=bat1Speed;
				// The limits 3.5 and 13.5 keep all four bat blocks off the wall rows; overshooting
				// undoes the step and rebounds at half speed.
				if(bat1Y<batHeight/2.0f+1.5f||bat1Y>17f-batHeight/2.0f-1.5f)
				{
					bat1Y-=bat1Speed;
					bat1Speed=-bat1Speed/2;
				}
				
				// The computer bat reacts only once the ball is past the middle, aiming half a
				// unit below the ball and holding still within 1 unit of it.
				if(ballPosition.X>15)
				{
					newPos=ballPosition.Y+0.5f;
					if(Math.Abs(bat2Y-newPos)>1)
					{
						bat2Speed=MathHelper.Clamp(bat2Speed-Math.Sign(bat2Y-newPos)/5f,
							-batTerminalVelocity/batTerminalVelocityDivisor[(int)gameType],batTerminalVelocity/batTerminalVelocityDivisor[(int)gameType]);
					}
					else
					{
						bat2Speed*=0.75f;
					}
					bat2Y+=bat2Speed;
					if(bat2Y<batHeight/2.0f+1.5f||bat2Y>17f-batHeight/2.0f-1.5f)
					{
						bat2Y-=bat2Speed;
						bat2Speed=-bat2Speed/2;
					}
				}
			}
			
			Vector2 lastBallPosition=ballPosition;
			ballPosition+=ballDirection;
			// A hit needs the ball to cross x 27.5 during this step within the bat's span, widened
			// by one unit above, so a fast ball cannot pass through.
			if(lastBallPosition.X<27.5f&&ballPosition.X>=27.5f&&ballPosition.Y>bat2Y-halfBatHeight-1
				&&ballPosition.Y<bat2Y+halfBatHeight)
			{
				// The hit point's place across the bat span, scaled by 100 to integers, picks a
				// value up to pi/4*(speed/0.3); subtracting half that scale centres it, so edge
				// hits angle more steeply.
				ballDirection.Y=UsefulStuff.transition((int)((bat2Y-halfBatHeight-1)*100),(int)((bat2Y+halfBatHeight)*100),(int)(ballPosition.Y*100),
					false,false,MathHelper.PiOver4*(ballSpeed/0.3f))-MathHelper.PiOver4*(ballSpeed/0.6f);
				ballPosition.X-=ballDirection.X;
				ballDirection.X=-ballDirection.X;
				GameControl.playBounceSound=0.5f;
			}
			else if(ballDirection.X<0&&lastBallPosition.X>1.6f&&ballPosition.X<2.5f&&ballPosition.Y>bat1Y-halfBatHeight-1
				&&ballPosition.Y<bat1Y+halfBatHeight)
			{
				ballDirection.Y=UsefulStuff.transition((int)((bat1Y-halfBatHeight-1)*100),(int)((bat1Y+halfBatHeight)*100),(int)(ballPosition.Y*100),
					false,false,MathHelper.PiOver4*(ballSpeed/0.3f))-MathHelper.PiOver4*(ballSpeed/0.6f);
				ballPosition.X-=ballDirection.X;
				ballDirection.X=-ballDirection.X;
				GameControl.playBounceSound=0.5f;
			}
			if(ballPosition.Y<1.5f||ballPosition.Y>14.5f)
			{
				ballPosition.Y-=ballDirection.Y;
				ballDirection.Y=-ballDirection.Y;
				GameControl.playBounceSound=0;
			}
			// Past either end the ball is pinned at the edge; in the demo it rebounds instead.
			if(ballPosition.X<1.5f)
			{
				if(gameType==GameType.Demo)
				{
					ballPosition.X-=ballDirection.X;
					ballDirection.X=-ballDirection.X;
				}
				else
				{
					ballPosition.X=1.5f;
					ballExplode=1;
					bat1Explode=1;
					fail();
				}
			}
			else if(ballPosition.X>28.5f)
			{
				if(gameType==GameType.Demo)
				{
					ballPosition.X-=ballDirection.X;
					ballDirection.X=-ballDirection.X;
				}
				else
				{
					ballPosition.X=28.5f;
					ballExplode=1;
					bat2Explode=1;
					pass();
				}
			}
			
			if(gameType!=GameType.Demo)
			{
				// The direction is rescaled to the new speed, so 0.0005 per update takes 0.3 to
				// 0.6 after 600 updates; demo directions are never rescaled here.
				ballSpeed+=ballAcceleration;
				normalizeBallDirection();
			}
			
			base.Update(gameTime);
		}

		public override void Draw(GameTime gameTime)
		{
			if(Game1.gameState==Game1.GameState.LoadingContent||!activeDrawing||Game1.drawPass!=Game1.DrawPasses._2DPass)
			{
				base.Draw(gameTime);
				return;
			}
			
			activateRenderTarget();
			drawMap();
			drawObject(ImageType.Ball,ballPosition.X,ballPosition.Y,Color.White,1,ballExplode);
			for(int i=0;i<batHeight;i++)
			{
				drawObject(ImageType.Block,1.5f,bat1Y-halfBatHeight+i,Color.LimeGreen,1,bat1Explode);
				drawObject(ImageType.Block,28.5f,bat2Y-halfBatHeight+i,Color.White,1,bat2Explode);
			}
			
			if(ballExplode>0&&ballExplode<60)
			{
				ballExplode++;
			}
			if(bat1Explode>0&&bat1Explode<60)
			{
				bat1Explode++;
			}
			if(bat2Explode>0&&bat2Explode<60)
			{
				bat2Explode++;
			}
			
			base.Draw(gameTime);
		}

		public void regenerate(GameType gameType)
		{
			reset(gameType);
			bat1Speed=0;
			bat2Speed=0;
			bat1Y=8.5f;
			bat2Y=bat1Y;
			ballPosition=new Vector2(2.5f,bat1Y-0.5f);
			// The ball starts just in front of the player's bat moving right, with a vertical part
			// of 0.1 to 0.3 of random sign before normalising.
			ballDirection=new Vector2(1,(float)(random.NextDouble()*0.2f+0.1f)*(randomBool()?1:-1));
			ballExplode=0;
			bat1Explode=0;
			bat2Explode=0;
			ballSpeed=gameType!=GameType.Demo?0.3f:0.4f;
			normalizeBallDirection();
		}
		private void normalizeBallDirection()
		{
			ballDirection.Normalize();
			ballDirection*=ballSpeed;
		}
		
		protected override void additionalUpdate()
		{
			if(!passed&&!failed)
			{
				Update(null);
			}
			
			base.additionalUpdate();
		}
	}
}
