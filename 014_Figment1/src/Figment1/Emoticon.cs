using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Figment1.Sprites;
namespace Figment1
{
    /// <summary>
    /// Emoticon class, for the countdown thought bubbles which pop up above each character
    /// </summary>
    class Emoticon : Sprite
    {
        public int type;
        private Sprite emoter;  //emoticon needs to know what character to stick with

        //offset is the relevant start position upon initialization
        private Vector2 offset;

        //the following are the 3 animations
        public Animation startAnimation;
        public Animation middleAnimation;
        public Animation endAnimation;

        //countdown timer and other types of information
        public int timer;
        public Vector2 origin;
        public int threshold;

        public bool die;
        public bool visible;

        /// <summary>
        /// emoticon cue, some emoticons play a sound
        /// </summary>
        public Cue emotiCue;

        /// <summary>
        /// The bubble starts hidden; SetEmotion must be called before it shows, and middleAnimation
        /// stays null until then.
        /// </summary>
        public Emoticon(Level in_level, Vector2 in_offset, Sprite in_emoter)
        {
            Level = in_level;
            emoter = in_emoter;
            offset = in_offset;
            Position = new Vector2(in_emoter.Position.X + in_offset.X, in_emoter.Position.Y + in_offset.Y);
            die = false;
            visible = false;
            LoadContent();
        }

        /// <summary>
        /// loads the start and end animations; the middle animations are loaded when they are actually used
        /// </summary>
        public void LoadContent()
        {
            
            //load up the start and end animations which will always be the same
            startAnimation = new Animation(Level.Content.Load<Texture2D>("Emotions/poofin"), 0.05f, true);
            endAnimation = new Animation(Level.Content.Load<Texture2D>("Emotions/poofout"), 0.05f, true);

            PlayAnimation(startAnimation);
        }

        /// <summary>
        /// Let the emoticon update itself
        /// </summary>
        /// <param name="gameTime"></param>
        /// <param name="yesDraw"></param>
        public void Update(GameTime gameTime, bool yesDraw)
        {
            visible = yesDraw;
            // Follows the character every frame at the fixed offset taken at construction.
            Position = new Vector2(emoter.Position.X + offset.X, emoter.Position.Y + offset.Y);

            //an update function to make the emoticon do its thing.
            //basically this is for monitoring when the start animation ends and moves to the proper emoticon animation
            if (Animation == startAnimation && FrameIndex == Animation.FrameCount - 1)
            {
                PlayAnimation(middleAnimation);
            }
            if (Animation == middleAnimation)
            {
                // Type 0 counts frames: a timer of 3 dies on the fourth middle-animation update,
                // and the timer keeps going negative after that.
                if (type == 0)//if it's a counter, decrement the timer, until it reaches zero and then have it die
                {
                    if (timer == 0)
                    {
                        die = true;
                    }
                    timer--;
                }
                else if (type == 1)//otherwise figure out the distance away for it to move (use threshold for both countdown and move to the max(x,y) values
                {
                    //if greater than the threshold in the x direction, die
                    if (Math.Abs(Position.X - origin.X) > threshold)
                    {
                        die = true;
                    }
                    if (Math.Abs(Position.Y - origin.Y) > threshold)
                    {
                        die = true;
                    }
                }
            }
            // PlayAnimation is called again every frame while die is set.
            if (die == true)
            {
                PlayAnimation(endAnimation);
            }

            //if it's supposed to be dead and its dead, don't draw it
            if (die && FrameIndex == Animation.FrameCount - 1)
            {
                visible = false;
            }
        }

        /// <summary>
        /// this is the function used to set data
        /// </summary>
        /// <param name="emotion"></param>
        /// <param name="in_timer"></param>
        public void SetEmotion(int in_type, int emotion, int in_timer,int in_threshold)
        {
            die = false;
            visible = true;
            type = in_type;
            timer = in_timer;
            threshold = in_threshold;
            //use the origin as a reference for threshold when the expression is overtaxed
            origin = Position;
            // An emotion value outside 0 to 10 keeps the previous middle animation and plays no
            // sound.
            switch (emotion)
            {
                //the middle animation is loaded each time it is used
                case 0://angry
                    middleAnimation = new Animation(Level.Content.Load<Texture2D>("Emotions/angry"), 0.15f, true);
                    emotiCue = GameMain.soundbank.GetCue("AranhaLandingSound");
                    emotiCue.Play();
                    break;
                case 1://bored
                    middleAnimation = new Animation(Level.Content.Load<Texture2D>("Emotions/bored"), 0.15f, true);
                    break;
                case 2://exclamation
                    middleAnimation = new Animation(Level.Content.Load<Texture2D>("Emotions/exclamation"), 0.15f, true);
                    break;
                case 3://happy
                    middleAnimation = new Animation(Level.Content.Load<Texture2D>("Emotions/happy"), 0.15f, true);
                    emotiCue = GameMain.soundbank.GetCue("emohappy");
                    emotiCue.Play();
                    break;
                case 4://lust
                    middleAnimation = new Animation(Level.Content.Load<Texture2D>("Emotions/lust"), 0.15f, true);
                    break;
                case 5://mad
                    middleAnimation = new Animation(Level.Content.Load<Texture2D>("Emotions/mad"), 0.15f, true);
                    emotiCue = GameMain.soundbank.GetCue("emoangry");
                    emotiCue.Play();
                    break;
                case 6://NO 
                    middleAnimation = new Animation(Level.Content.Load<Texture2D>("Emotions/no"), 0.15f, true);
                    emotiCue = GameMain.soundbank.GetCue("emono");
                    emotiCue.Play();
                    break;
                case 7://question
                    middleAnimation = new Animation(Level.Content.Load<Texture2D>("Emotions/question"), 0.15f, true);
                    break;
                case 8://sad
                    middleAnimation = new Animation(Level.Content.Load<Texture2D>("Emotions/sad"), 0.15f, true);
                    emotiCue = GameMain.soundbank.GetCue("AranhaLandingSound");
                    emotiCue.Play();
                    break;
                case 9://surprised
                    middleAnimation = new Animation(Level.Content.Load<Texture2D>("Emotions/surprised"), 0.15f, true);
                    break;
                case 10://YES
                    {
                        middleAnimation = new Animation(Level.Content.Load<Texture2D>("Emotions/yes"), 0.15f, true);
                        emotiCue = GameMain.soundbank.GetCue("emoyes");
                        emotiCue.Play();
                    }
                    break;
            }
            // Restarts the poof-in so each emotion opens with it.
            PlayAnimation(startAnimation);
        }

        /// <summary>
        /// sprite draw function to draw the emoticon at its position when it is visible
        /// </summary>
        /// <param name="gameTime"></param>
        /// <param name="spriteBatch"></param>
        public void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            if (visible == true)
            {
                // Depth 0.85 places bubbles relative to scenery drawn at about 0.3 to 0.6.
                Draw(gameTime, spriteBatch, Position, SpriteEffects.None, 0.85f);
            }
        }
    }
}
