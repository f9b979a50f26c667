/*
 * Declares what a minigame exposes to its host: activation and drawing switches, playing-area
 * setup, regeneration for a game type, pass, fail and timing queries, and render-target drawing.
 */
using System.Text;
using Microsoft.Xna.Framework;

namespace MinigameMarathon
{
	public interface IMiniGame
	{
		void activate();
		void activateDrawing();
		void deactivate();
		void deactivateDrawing();
		void setPlayingArea(Rectangle playingArea);
		void regenerate(MiniGame.GameType gameType);
		bool isPassed();
		bool isFailed();
		StringBuilder getTime();
		bool drawingIsActive();
		void drawRenderTarget(float rotation,float alpha);
		int getTimeFrames();
		Vector2 getPlayingAreaCentre();
		int getImmediateFailValue();
		bool getWhetherTimeHasRunOut();
		int getFastForwardValue();
		void resetInstructionsDisplay();
	}
}
