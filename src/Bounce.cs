/*
 * Runs a dodging minigame on a 30 by 16 grid walled at its border: the player's block drifts under
 * left-thumbstick control while balls rebound around the interior, and touching a ball fails the
 * game. Outside the demo, a frame counter adds a ball every 120 updates and passes the game at the
 * first 120-update mark where ballsGenerated already equals the required count. regenerate places
 * the character and the first ball. Update moves, spawns and tests collisions, and Draw renders
 * and advances the explosion counters that Update starts.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace MinigameMarathon
{
	public class Bounce : MiniGame,IMiniGame
	{
		/// <summary>
		/// Both arrays are indexed by the integer value of gameType, so each needs an entry for
		/// every game type; ballSpeed is the distance a ball moves per update.
		/// </summary>
		private static readonly float[] ballSpeed=new float[]{0.2f,0.225f,0.25f,0.275f,0.3f};
		private static readonly int[] ballsRequired=new int[]{3,4,5,6,5};
		private const int framesBetweenNewBalls=120;
		private Vector2 characterPosition, characterDirection;
		private int ballsGenerated=0;
		private Vector2[] ballPosition=new Vector2[ballsRequired.Max()], ballDirection=new Vector2[ballsRequired.Max()];
		private int frame=0, characterExplosion=0;
		/// <summary>
		/// A ball's counter runs from -59 up to 0 while it appears, stays 0 when idle and runs 1 to
		/// 60 once it explodes; Draw uses its absolute value.
		/// </summary>
		private int[] ballExplosion=new int[ballsRequired.Max()];
		
		public Bounce(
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
			for(int y=0;y<16;y++)
			{
				map[0,y]=1;
				map[29,y]=1;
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
			
			if(gameType!=GameType.Demo)
			{
				// Velocity keeps 0.8 of itself and gains 0.05 times the stick deflection, so a
				// fully held stick settles at 0.05/0.2 = 0.25 units per update.
				characterDirection=characterDirection*0.8f+new Vector2(Input.amountLeftThumbstickX(playerIndex,true),
					-Input.amountLeftThumbstickY(playerIndex,true))*0.05f;
				characterPosition+=characterDirection;
				if(characterPosition.X<1.5f||characterPosition.X>28.5f)
				{
					characterPosition.X-=characterDirection.X;
					characterDirection.X=-characterDirection.X;
				}
				if(characterPosition.Y<1.5f||characterPosition.Y>14.5f)
				{
					characterPosition.Y-=characterDirection.Y;
					characterDirection.Y=-characterDirection.Y;
				}
			}
			
			for(int i=0;i<ballsGenerated;i++)
			{
				ballPosition[i]+=ballDirection[i];
				if(ballPosition[i].X<1.5f||ballPosition[i].X>28.5f)
				{
					ballPosition[i].X-=ballDirection[i].X;
					ballDirection[i].X=-ballDirection[i].X;
					// frame never advances in the demo, so demo balls never set the bounce sound;
					// outside it, bounces during the first two updates are silent.
					if(frame>1)
					{
						GameControl.playBounceSound=0;
					}
				}
				if(ballPosition[i].Y<1.5f||ballPosition[i].Y>14.5f)
				{
					ballPosition[i].Y-=ballDirection[i].Y;
					ballDirection[i].Y=-ballDirection[i].Y;
					if(frame>1)
					{
						GameControl.playBounceSound=0;
					}
				}
			}
			
			if(gameType!=GameType.Demo)
			{
				frame++;
				// For a type needing 3 balls, one ball comes from regenerate, the others arrive at
				// frames 120 and 240, and at frame 360 the count matches and the game passes.
				if(frame%framesBetweenNewBalls==0)
				{
					if(ballsGenerated==ballsRequired[(int)gameType])
					{
						pass();
						characterExplosion=1;
						base.Update(gameTime);
						return;
					}
					else
					{
						GameControl.playGenerateSound=true;
						generateBall();
					}
				}
			}
			if(frame==1)
			{
				GameControl.playGenerateSound=true;
			}
			for(int i=0;i<ballsGenerated;i++)
			{
				if(ballExplosion[i]<0)
				{
					// A spawning ball climbs 3 per update from -59, reaching 0 after 20 updates.
					ballExplosion[i]+=3;
					if(ballExplosion[i]>0)
					{
						ballExplosion[i]=0;
					}
				}
			}
			
			if(gameType!=GameType.Demo)
			{
				for(int i=0;i<ballsGenerated;i++)
				{
					if(Vector2.Distance(ballPosition[i],characterPosition)<1)
					{
						fail();
						characterExplosion=1;
						ballExplosion[i]=1;
					}
				}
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
			for(int i=0;i<ballsGenerated;i++)
			{
				drawObject(ImageType.Ball,ballPosition[i].X,ballPosition[i].Y,Color.Tomato,1,Math.Abs(ballExplosion[i]));
			}
			drawObject(ImageType.Block,characterPosition.X,characterPosition.Y,Color.LimeGreen,1,characterExplosion);
			
			for(int i=0;i<ballsRequired[(int)gameType];i++)
			{
				if(ballExplosion[i]>0&&ballExplosion[i]<60)
				{
					ballExplosion[i]++;
				}
			}
			if(characterExplosion>0&&characterExplosion<60)
			{
				characterExplosion++;
			}
			
			base.Draw(gameTime);
		}

		public void regenerate(GameType gameType)
		{
			reset(gameType);
			characterPosition=new Vector2(random.Next(7,22)+0.5f,random.Next(4,12)+0.5f);
			characterDirection=Vector2.Zero;
			ballsGenerated=0;
			if(gameType==GameType.Demo)
			{
				for(int i=0;i<ballsRequired[(int)gameType];i++)
				{
					generateBall();
				}
			}
			else
			{
				generateBall();
			}
			frame=0;
			characterExplosion=0;
		}
		private void generateBall()
		{
			do
			{
				// Cell centres span 1.5 to 28.5 by 1.5 to 14.5 and are redrawn until at least 15
				// units from the character.
				ballPosition[ballsGenerated]=new Vector2(random.Next(1,29)+0.5f,random.Next(1,15)+0.5f);
			}while(Vector2.Distance(ballPosition[ballsGenerated],characterPosition)<15);
			// Both components fall between 0.5 and 1.5, so every new ball heads right and down
			// before scaling to the type's speed.
			ballDirection[ballsGenerated]=new Vector2((float)random.NextDouble()+0.5f,(float)random.NextDouble()+0.5f);
			ballDirection[ballsGenerated].Normalize();
			ballDirection[ballsGenerated]*=ballSpeed[(int)gameType];
			ballExplosion[ballsGenerated]=-59;
			ballsGenerated++;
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
