/*
 * Shows one modal message box at a time through static state, with a title, up to three wrapped
 * lines and one or two button options. setMessageController, or setMessagePlayer, which maps a
 * player to a controller, fills that state and starts a counter. Update advances the counter,
 * accepts the A or B button, then counts a closing phase and calls that option's delegate when the
 * counter returns to 0. Draw animates the box from the counter's magnitude, so closing replays the
 * opening backwards, and while isActive holds, Bounce and Tennis freeze play.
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
	public class Message : DrawableGameComponent
	{
		public delegate void ButtonPress();
		
		private Game game;
		private static string[] message;
		private static string title="", option1Text="", option2Text="";
		/// <summary>
		/// counter is 0 when no box shows, counts up from 1 while the box waits for input, and
		/// counts from -40 up to 0 after a choice; response records 1 or 2 for the chosen option.
		/// </summary>
		private static int counter=0, response=0,controller;
		private static float buttonWidth,boxWidth;
		private static bool fadeOutAfterOption1=false,fadeOutAfterOption2=false;
		public static bool fadeIn=true;
		private static Texture2D boxImage;
		private static SoundEffect showBox,selectOption;
		private static ButtonPress button1Pressed=null,button2Pressed=null;
	
		public Message(Game game) : base(game)
		{
			this.game=game;
			boxImage=game.Content.Load<Texture2D>("images\\fixed\\messagebox");
			showBox=game.Content.Load<SoundEffect>("audio\\fixed\\showmessagebox");
			selectOption=game.Content.Load<SoundEffect>("audio\\fixed\\selectmessageoption");
			DrawOrder=103;
		}
		
		public override void Update(GameTime gameTime)
		{	
			if(Game1.gameState==Game1.GameState.LoadingContent)
			{
				base.Update(gameTime);
				return;
			}
			
			// The callback fires on the update where the closing count reaches 0, so it runs 40
			// updates after the button press, once the box has fully closed.
			if(counter!=0)
			{
				counter++;
				if(counter==0)
				{
					if(response==1&&button1Pressed!=null)
					{
						button1Pressed();
					}
					else if(response==2&&button2Pressed!=null)
					{
						button2Pressed();
					}
					base.Update(gameTime);
					return;
				}
			}
			else
			{
				base.Update(gameTime);
				return;
			}
			
			// Input is only read in the positive phase while the window has focus; B counts only
			// when a second option exists.
			if(counter>0&&game.IsActive)
			{
				if(Input.stateAController(true,controller))
				{
					response=1;
					counter=-40;
					fadeIn=fadeOutAfterOption1;
					Input.setKeyboardAndGamePadStates();
					Audio.playSoundEffect(selectOption);
				}
				else if(option2Text!=""
					&&Input.stateBController(true,controller))
				{
					response=2;
					counter=-40;
					fadeIn=fadeOutAfterOption2;
					Input.setKeyboardAndGamePadStates();
					Audio.playSoundEffect(selectOption);
				}
			}
			
			base.Update(gameTime);
		}
		
		public override void Draw(GameTime gameTime)
		{
			if(counter==0||Game1.drawPass!=Game1.DrawPasses._2DPass||Game1.gameState==Game1.GameState.LoadingContent)
			{
				base.Draw(gameTime);
				return;
			}
			
			// When fadeIn is false the screen fade gets a fixed 25 instead of the counter, so it
			// does not follow the box's animation.
			UsefulStuff.fadeScreen(0,20,fadeIn?Math.Abs(counter):25,true,0.75f);
			float colour=UsefulStuff.transition(0,25,Math.Abs(counter),false,false,1f);
			Color defaultColour=Color.White*colour;
			// Width grows with the counter in steps of 10 to match the 10-pixel middle tiles: with
			// boxWidth 600 and a magnitude of 6, 600*6/12 = 300. From a magnitude of 12 the full
			// width applies.
			float thisBoxWidth=Math.Min(boxWidth,(int)(boxWidth*(Math.Abs(counter)/12f)/10)*10),drawPos=645-thisBoxWidth/2;
			
			Game1.spriteBatch.Draw(Game1.whiteScreen,new Vector2(drawPos,179),new Rectangle(0,0,(int)thisBoxWidth-11,357),Color.Black*colour);
			
			Game1.spriteBatch.Draw(boxImage,new Vector2(drawPos,168),new Rectangle(0,0,15,380),defaultColour);
			drawPos+=15;
			for(int i=15;i<thisBoxWidth-30;i+=10)
			{
				Game1.spriteBatch.Draw(boxImage,new Vector2(drawPos,168),new Rectangle(15,0,10,380),defaultColour);
				drawPos+=10;
			}
			Game1.spriteBatch.Draw(boxImage,new Vector2(drawPos,168),new Rectangle(25,0,15,380),defaultColour);
			
			colour=UsefulStuff.transition(4,24,Math.Abs(counter),false,false,1f);
			int startTime=8;
			Text.drawText(title,1,1000640,195,new Color(192,192,255)*colour,Color.Black*colour);
			for(int i=0;i<message.Length;i++)
			{
				colour=UsefulStuff.transition(startTime,startTime+20,Math.Abs(counter),false,false,1f);
				// The (3 - lines) * 35 / 2 offset centres the block vertically; one line sits 35
				// pixels below the first slot. Each later line starts fading 4 frames after the
				// previous one.
				Text.drawText(message[i],0,1000640,i*35+289+(int)((3-message.Length)*35/2.0f),Color.White*colour,Color.Black*colour);
				startTime+=4;
			}
			
			colour=UsefulStuff.transition(startTime,startTime+20,Math.Abs(counter),false,false,1f);
			drawPos=640-buttonWidth/2;
			if(controller!=-1)
			{
				Game1.spriteBatch.Draw(Input.buttonGuideImage,new Vector2(drawPos,435),new Rectangle((controller+1)*80,0,80,80),Color.White*colour);
			}
			else
			{
				drawPos-=42;
			}
			// During the closing phase the chosen button grows from scale 1 at -40 to 2 at -20,
			// approaching 3 as the counter nears 0.
			Game1.spriteBatch.Draw(Input.buttonAImage,new Vector2(drawPos+130,475),null,
				Color.White*colour,0,new Vector2(40,40),response==1&&counter<0?(counter+40)/20f+1f:1,SpriteEffects.None,0);
			drawPos+=180;
			Text.drawText(option1Text,1,(int)drawPos,445,Input.buttonAColour*colour,Color.Black*colour);
			if(option2Text!="")
			{
				drawPos+=Text.fonts[1].MeasureString(option1Text).X+100;
				Game1.spriteBatch.Draw(Input.buttonBImage,new Vector2(drawPos,475),null,
					Color.White*colour,0,new Vector2(40,40),
					response==2&&counter<0?(counter+40)/20f+1f:1,SpriteEffects.None,0);
				drawPos+=50;
				Text.drawText(option2Text,1,(int)drawPos,445,Input.buttonBColour*colour,Color.Black*colour);
			}
			
			base.Draw(gameTime);
		}
		
		public static void setMessagePlayer(string title,string message,string option1Text,string option2Text,
			int controllerIndex,bool fadeOutAfterOption1,bool fadeOutAfterOption2,
			ButtonPress button1Pressed,ButtonPress button2Pressed)
		{
			setMessageController(title,message,option1Text,option2Text,Input.playerControllers[controllerIndex],fadeOutAfterOption1,fadeOutAfterOption2,
				button1Pressed,button2Pressed);
		}
		public static void setMessageController(string title,string message,string option1Text,string option2Text,
			int controllerIndex,bool fadeOutAfterOption1,bool fadeOutAfterOption2,
			ButtonPress button1Pressed,ButtonPress button2Pressed)
		{
			Message.title=title;
			Message.message=Text.splitText(message,0,875,1f);
			// Text is wrapped to 875 pixels in font 0, and more than three lines raises an
			// exception.
			if(Message.message.Length>3)
			{
				throw new Exception("BS: Message box text goes onto more than 3 lines.");
			}
			Message.option1Text=option1Text;
			Message.option2Text=option2Text;
			controller=controllerIndex;
			Message.fadeOutAfterOption1=fadeOutAfterOption1;
			Message.fadeOutAfterOption2=fadeOutAfterOption2;
			Message.button1Pressed=button1Pressed;
			Message.button2Pressed=button2Pressed;
			counter=1;
			response=0;
			buttonWidth=Text.fonts[1].MeasureString(option1Text).X+190;
			if(option2Text!="")
			{
				buttonWidth+=Text.fonts[1].MeasureString(option2Text).X+150;
			}
			// The box is 100 pixels wider than the widest of the button row, the title or any
			// message line.
			boxWidth=Math.Max(buttonWidth+100,Text.fonts[1].MeasureString(Message.title).X+100);
			for(int i=0;i<Message.message.Length;i++)
			{
				boxWidth=Math.Max(boxWidth,Text.fonts[0].MeasureString(Message.message[i]).X+100);
			}
			while((int)boxWidth%10!=0)
			{
				boxWidth++;//to ensure there's no lines between the sections
			}
			Input.setKeyboardAndGamePadStates();
			Audio.playSoundEffect(showBox);
		}
		
		public static bool isActive()
		{
			return counter!=0;
		}
		/// <summary>
		/// Clears the box without calling either delegate.
		/// </summary>
		public static void deactivateMessageImmediately()
		{
			counter=0;
		}
	}
}
