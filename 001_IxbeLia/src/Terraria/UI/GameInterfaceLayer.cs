/*
 * Draws one named interface layer: its scale type picks the input zoom mode and the sprite batch
 * transform, then the subclass's drawing runs inside one Begin/End pair, with any exception logged
 * and swallowed.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Terraria.GameInput;

namespace Terraria.UI;

public class GameInterfaceLayer
{
	public readonly string Name;

	public InterfaceScaleType ScaleType;

	public GameInterfaceLayer(string name, InterfaceScaleType scaleType)
	{
		Name = name;
		ScaleType = scaleType;
	}

	/// <summary>
	/// Returns DrawSelf's result, or false if DrawSelf threw.
	/// </summary>
	public bool Draw()
	{
		Microsoft.Xna.Framework.Matrix transformMatrix;
		switch (ScaleType)
		{
		case InterfaceScaleType.Game:
			PlayerInput.SetZoom_World();
			transformMatrix = Main.GameViewMatrix.ZoomMatrix;
			break;
		case InterfaceScaleType.UI:
			PlayerInput.SetZoom_UI();
			transformMatrix = Main.UIScaleMatrix;
			break;
		// Any other scale type draws unscaled, with the identity transform.
		default:
			PlayerInput.SetZoom_Unscaled();
			transformMatrix = Microsoft.Xna.Framework.Matrix.Identity;
			break;
		}
		Main.spriteBatch.Begin(
            sortMode: SpriteSortMode.Deferred, 
            blendState: null, 
            samplerState: null, 
            depthStencilState: null, 
            rasterizerState: null, 
            effect: null, 
            transformMatrix: transformMatrix);

		bool result = false;
		try
		{
			result = DrawSelf();
		}
		catch (Exception exception)
		{
			TimeLogger.DrawException(exception);
		}
        
        // End runs even after an exception, so the batch is not left open.
        Main.spriteBatch.End();
        return result;
    }

    /// <summary>
    /// The base version draws nothing and returns true; overrides draw with the batch already
    /// begun.
    /// </summary>
    protected virtual bool DrawSelf()
	{
		return true;
	}
}
