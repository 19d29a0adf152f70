/*
 * Defines a projectile that carries attack stats and slides horizontally each update by its own
 * speed plus its owner's horizontal movement, counting down duration as it goes.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Figment1.Sprites
{
    enum FaceDirection
    {
        Left = -1,
        Right = 1,
    }
    class AttackProjectile : Sprite
    {
        #region fields
        public int speed;
        public Vector2 size;
        public float angle;
        public int force;
        public int stunTime;
        public int duration;
        public int damage;

        public Vector2 prevpos;

        /// <summary>
        /// Set to true on the first Update, so the owner's position is captured before any movement
        /// delta is applied.
        /// </summary>
        private bool ownerTracked;

        #endregion

        #region Initialization
        public AttackProjectile(Vector2 inPosition, Level inLevel, int inSpeed, Vector2 inSize, float inAngle, int inForce, int inStun, int inDuration, int inDamage)
        {
            prevpos = inPosition;
            damage = inDamage;
            Level = inLevel;
            Position = inPosition;
            MaxMoveSpeed = 0f;
            MoveAcceleration = 0f;
            speed = inSpeed;
            size = inSize;
            angle = inAngle;
            force = inForce;
            stunTime = inStun;
            duration = inDuration;

        }
        public void Update(Vector2 pos)
        {
            duration--;
            // On the first call, prevpos still holds the projectile's own start position, so it is
            // replaced with the owner's position to make the first delta zero.
            if (!ownerTracked)
            {
                prevpos = pos;
                ownerTracked = true;
            }
            // For example, if the owner moves from X 100 to 104 with speed 3, the projectile's X
            // grows by 7.
            Position = new Vector2(Position.X + speed + (pos.X - prevpos.X), Position.Y);
            prevpos = pos;
        }

        public void Draw(GameTime gameTime, SpriteBatch spriteBatch) 
        {
        }
        #endregion
    }
}
