/*
 * Declares small shared types: a callback record pairing a function object with a context, enums
 * naming text animation kinds, lifetimes and states, delegates for per-frame camera and player
 * updates, and modes for rendering a screen map.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
#endregion


namespace ShadowMap.ZenroDor
{
    /// <summary>
    /// Infomation for callback functions
    /// </summary>
    struct CallbackFunc
    {
        /// <summary>Function Pointer(Function Name)</summary>
        public object function;

        /// <summary>Context</summary>
        public object context;
    }

    public enum TextAnimation
    {
        TextNull,
        TextZoomingIn,
        TextWave,
        TextFadeIn,
        TextFadeOut
    };

    public enum TextAnimationLife
    {
        TextAnimationOnce,
        TextAnimationLoop,
        TextAnimationPeriodical
    };

    public enum TextAnimationState
    {
        TextAnimationEnter,
        TextAnimationIdle,
        TextAnimationLeave
    };
    
    /// <summary>
    /// Both update delegates receive an untyped context object, the object to update and a time
    /// scale.
    /// </summary>
    public delegate void UpdateCamera( object context, VCamera camera, float timeScale );

    public delegate void UpdatePlayer( object context, VPlayer player, float timeScale );
    
    public enum ScreenMapRenderMode
    {
        RenderRedChannel,
        RenderGreenChannel,
        RenderBlueChannel,
        RenderAlphaChannel,
        RenderRGBA,
        RenderAlphaStretch
    }
}
