/*
 * Draws the LM.handwheel texture spinning about its centre, at layer depth 0.9 with zero gravity.
 * The bounds cover the whole texture, and killcircle is a circle centred on the position given at
 * construction. Update does nothing, and the angle advances 0.01 radians on each Draw call.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Figment1.Sprites
{
    class HandWheel : Sprite
    {
        public int duration;
        public bool timer = true;

        public AttackProjectile attproj;

        public Animation animation;

        public bool dead;

        public float rot;

        public Vector2 offset;

        public Circle killcircle;

        public HandWheel(Vector2 position, Level level)
        {
            Position = position;
            this.Level = level;
            animation = new Animation(level.LM.handwheel, 0, false);

            GravityAcceleration = 0;

            // The texture centre, found by integer division, is used as the rotation origin so the
            // wheel spins in place.
            offset = new Vector2(level.LM.handwheel.Width / 2, level.LM.handwheel.Height / 2);
            localBounds = new Rectangle(0, 0, level.LM.handwheel.Width, level.LM.handwheel.Height);

            PlayAnimation(animation);

            // Example: a texture 200 high gives a radius of 200/2 − 60 = 40; the circle keeps the
            // construction Position even if Position changes later.
            killcircle = new Circle(Position, localBounds.Height / 2 - 60);
        }

        public void Update(GameTime gameTime)
        {
        }

        public void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            // The rotation grows on each Draw and is never wrapped, so the spin rate follows the
            // draw rate rather than game time.
            rot += .01f;
            spriteBatch.Draw(level.LM.handwheel, Position, null, Color.White, rot, offset, 1f, SpriteEffects.None, 0.9f);
        }
        
    }

}
