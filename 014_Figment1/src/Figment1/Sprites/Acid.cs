/*
 * A fixed hazard that drops a projectile from its own position every 30 updates and shows a splash
 * wherever a projectile reports one. Update counts frames rather than seconds and hands
 * projectiles to a ProjectileManager. It also copies the manager's splash request into a
 * SplashParticleSystem for that frame only. Draw renders the sprite flipped vertically, then the
 * splash particles, then each live projectile.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Figment1.Particles;

namespace Figment1.Sprites
{
    class Acid : Sprite
    {
        const int projSpeed = 800;
        System.Random randy = new Random();
        public Cue WaspCue;
        public int pause;

        public bool isAttacking;
        public int timer = 30;
        public ProjectileManager projMan;
        public Animation projAnim;
        public Animation projDest;
        private Vector2 home;
        public int distance;
        public int aggroThreshold;
        public int aggroradius;
        public int unaggroThreshold;
        public int unaggroradius;
        public int boredThreshold;
        public int destination;
        public bool movingRight;
        public bool movingUp;
        public AttackProjectile projattproj;
        public Attack projAttack;
        public Animation shootAnimation;
        public Aranha target;
        public SplashParticleSystem SPS;
        public bool spsMake = false;
        public Vector2 spsWhere = Vector2.Zero;
        public Acid(Level level, Vector2 position)
        {
            projAttack = new Attack(new Vector2(0, -50), 35, -10, new Vector2(20, 40), 0, 20, null, 0, 10, 8);
            // The projectile carries the same force, stun time and damage as projAttack.
            projattproj = new AttackProjectile(Vector2.Zero, level, 0, Vector2.Zero, 0, projAttack.force, projAttack.stunTime, 0, projAttack.damage);
            projMan = new ProjectileManager(level);
            pause = 0;
            Level = level;
            Position = position;
            home = position;
            MoveAcceleration = 14000.0f;
            destination = (int)position.X;
            target = null;
            movingRight = true;
            movingUp = true;
            PlayAnimation(Level.LM.HandPitAnimation);
            projAnim = Level.LM.rain;
            projDest = Level.LM.rain;
            shootAnimation = Level.LM.WaspShootAnimation;
            maxHP = maxHP;
            HP = maxHP;
            weight = weight;
            // Gravity is zeroed, so the sprite has no downward acceleration.
            GravityAcceleration = 0;
            SPS = new SplashParticleSystem(3, level.LM.ghostDust);
        }


        public void Update(GameTime gameTime)
        {
            // This counts Update calls, so at 60 updates a second a projectile appears every half
            // second.
            timer--;
            if (timer < 1)
            {
                timer = 30;
                // Each projectile starts at a copy of the current position with speed 800 and uses
                // the rain animation both in flight and when destroyed.
                projMan.addProjectile(new Projectiles(new Vector2(Position.X, Position.Y), projSpeed, 1, 1, (float)(2 * Math.PI), projAnim, projDest, 0, true, Level, projattproj));
            }
            projMan.Update(gameTime, Position.Y);
            if (projMan.SPSMake)
            {
                spsMake = true;
                spsWhere = projMan.DPPSWhere;
            }
            // spsMake is cleared right after this call, so a splash only spawns on frames where
            // the manager set SPSMake. The splash system itself still advances every frame.
            SPS.Update(gameTime, spsMake, spsWhere);
            spsMake = false;
        }

        public void Draw(GameTime gametime, SpriteBatch spritebatch)
        {
            Draw(gametime, spritebatch, Position, SpriteEffects.FlipVertically, .9f);
            SPS.Draw(spritebatch, gametime);
            foreach (Projectiles p in projMan.projectiles) { p.Draw(gametime, spritebatch); }
        }
    }
}
