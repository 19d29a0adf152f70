/*
 * A plain data holder for one attack's parameters (offset, damage, speed, hitbox size, launch
 * angle, force, animation, timing, stun and duration), filled once by its constructor.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Figment1.Sprites
{
    class Attack
    {
        public Vector2 offset;
        public int damage;
        public int speed;
        public Vector2 size;
        public float angle;
        public int force;
        public Animation attackAnimation;
        public int timing;
        public int stunTime;
        public int duration;
        /// <summary>
        /// Each argument is copied to the field of the same meaning; inStun goes to stunTime and
        /// inDuration to duration.
        /// </summary>
        public Attack(Vector2 inOffset, int inDamage, int inSpeed, Vector2 inSize, float inAngle, int inForce, Animation inAnimation, int inTiming, int inStun, int inDuration)
        {
            offset = inOffset;
            damage = inDamage;
            speed = inSpeed;
            size = inSize;
            angle = inAngle;
            force = inForce;
            attackAnimation = inAnimation;
            timing = inTiming;
            stunTime = inStun;
            duration = inDuration;
        }
    }
}
