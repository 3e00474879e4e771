// Stand-in for the game's DrawAnimation: an item's animation frames, stepped by the frame counter.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Terraria.DataStructures
{
	public class DrawAnimation
	{
		public int Frame;
		public int FrameCount = 1;
		public int TicksPerFrame = 1;
		public int FrameCounter;

		public virtual Rectangle GetFrame(Texture2D texture, int frameCounterOverride = -1)
		{
			int frame = frameCounterOverride != -1 ? frameCounterOverride / TicksPerFrame % FrameCount : Frame;
			return texture.Frame(1, FrameCount, 0, frame);
		}
	}
}
