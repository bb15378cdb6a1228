/*
 * Holds one line of formatted text with its position, colour, background colour and scale, and
 * plays it through up to three timed stages such as fade in and fade out. ActivateAnimation starts
 * the first stage, Update advances the stage clock each frame and sets the alpha of both colours,
 * and Draw shows the text only while a stage is running. The text is drawn with a one-unit outline
 * in the background colour under it. The static sprite batch must be assigned before Draw is
 * called.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using FontRenderer;
using Xclna.Xna.Animation;

namespace ShadowMap.ZenroDor{
    class VTextSystem{
          public static SpriteBatch spriteBatch;
          Font font;
          TextAnimationLife animLife;
          Vector2 textPos;
          Vector4 textColor;
          Vector4 textBackgroundColor;
          float textScale;
          string text;
          TextAnimation[] anim;
          float[] animTime;          

          float currentAnimTime;
          /// <summary>
          /// Any value of 3 or more means no stage is running, so starting at 4 keeps the text
          /// hidden until ActivateAnimation.
          /// </summary>
          int currentAnim = 4;


          public VTextSystem(Font font, TextAnimationLife animLife){
            this.font = font;
            this.animLife = animLife;          

            textColor = Color.White.ToVector4();
            textBackgroundColor = Color.Black.ToVector4();
            textPos = Vector2.Zero;
            textScale = 1;

            anim = new TextAnimation[3];
            animTime = new float[3];
          }

          public void SetAnimation(TextAnimationState animState, TextAnimation animation, float time){
            // The state's numeric value picks one of the three stages, so it must be 0, 1 or 2.
            int i = (int)animState;
            anim[i] = animation;
            animTime[i] = time;
          }

          public void UpdateText(string format, params object[] args){
            text = string.Format(format, args);
          }

          public void SetText(Vector2 pos, Vector4 color, Vector4 bgcolor, float scale, string format, params object[] args){

                  textPos = pos;
                  textColor = color;
                  textBackgroundColor = bgcolor;
                  textScale = scale;
            
            text = string.Format(format, args);
          }

          public void ActivateAnimation(){
            currentAnimTime = 0;
            currentAnim = 0;
          }

          public bool IsActive(){
            return currentAnim<3;
          }

          public bool Update(GameTime gameTime){

            if(currentAnim<3){
              currentAnimTime+=(float)gameTime.ElapsedGameTime.TotalSeconds;
            
              // Time past the stage's end is dropped rather than carried over, e.g. with a 0.5 s
              // stage, 0.4 s plus a 0.2 s frame gives 0.6, the stage advances and the clock
              // restarts at 0. After a fade-out ends, alpha is set back to 1.
              if(currentAnimTime>animTime[currentAnim]){
              currentAnimTime = 0;

                if(anim[currentAnim] == TextAnimation.TextFadeOut){
                  textColor.W = 1;
                  textBackgroundColor.W = 1;
                }
              currentAnim++; 
              }else{
                switch(anim[currentAnim]){
                case TextAnimation.TextFadeIn:
                  // Alpha rises linearly with stage time, e.g. 0.5 s into a 2 s fade-in gives
                  // 0.25.
                  textColor.W = currentAnimTime/animTime[currentAnim];
                  textBackgroundColor.W = currentAnimTime/animTime[currentAnim];
                  break;
                case TextAnimation.TextFadeOut:
                  textColor.W = 1-(currentAnimTime/animTime[currentAnim]);
                  textBackgroundColor.W = 1-(currentAnimTime/animTime[currentAnim]);
                  break;
                default:
                  break;
                }
              }
              // True on every frame a stage ran, including the frame on which the last stage
              // ended.
              return true;
            }
            return false;
          }

          public void Draw(){
            if(currentAnim<3){
            // Four copies offset one unit left, right, up and down form the outline; the main text
            // is drawn last so it sits on top.
            font.DrawArgs(textPos + Vector2.UnitX, textScale, new Color(textBackgroundColor), spriteBatch, text);
            font.DrawArgs(textPos - Vector2.UnitX, textScale, new Color(textBackgroundColor), spriteBatch, text);
            font.DrawArgs(textPos + Vector2.UnitY, textScale, new Color(textBackgroundColor), spriteBatch, text);
            font.DrawArgs(textPos - Vector2.UnitY, textScale, new Color(textBackgroundColor), spriteBatch, text);
            font.DrawArgs(textPos, textScale, new Color(textColor), spriteBatch, text);
            }
          }

    }
}
