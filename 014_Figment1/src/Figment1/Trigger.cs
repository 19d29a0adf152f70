/*
 * Tracks whether either of two players has reached a marker point, using the threshold vector to
 * choose between a horizontal line, a vertical line or a box test. Update is called with both
 * players' coordinates and sets Trip. Triggered is a separate flag that only outside code sets.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
namespace Figment1
{
    class Trigger
    {
        private Level level;
        private Vector2 position;
        private Vector2 threshold;
        private int style;
        private int levelId;
        private bool trip;
        private bool triggered;

        public Level Level { get { return level; } }
        public Vector2 Position { get { return position; } }
        public Vector2 Threshold { get { return threshold; } }
        public int Style { get { return style; } }
        public int LevelId { get { return levelId; } }
        public bool Trip { get { return trip; } }
        public bool Triggered { get { return triggered; } set { triggered = value;  } }

        public Trigger(Level level, Vector2 position, int style, int levelId, Vector2 threshold)
        {
            this.level = level;
            this.position = position;
            this.threshold = threshold;
            this.style = style;
            this.levelId = levelId;
            // Trip starts false; Triggered keeps its default of false.
            trip = false;

        }

        /// <summary>
        /// The aranha and sandman arguments are the two players' coordinates. A threshold component
        /// of -1 marks the axis that a line trigger ignores.
        /// </summary>
        public void Update(GameTime gameTime, float aranhax, float aranhay,
            float sandmanx, float sandmany)
        {
            // Level-specific hacks
            if (LevelId == 6 && level.multiplayer == true)
            {
                // In multiplayer level 6, trip holds only while both players are above the marker
                // (smaller Y), and the threshold tests below are skipped.
                if (aranhay < Position.Y && sandmany < Position.Y)
                    trip = true;
                else
                    trip = false;
                return;
            }

            // Level 2 trips on every update, whatever the player positions.
            if (LevelId == 2)
            {
                trip = true;
                return;
            }


            // Multiplayer triggers: trigger when either player 
            // goes over the line.
            if (threshold.X == -1)
            {
                // Horizontal line trigger.

                if (Math.Abs(position.Y - aranhay) < threshold.Y ||
                    Math.Abs(position.Y - sandmany) < threshold.Y)
                    trip = true;
            }
            else if(threshold.Y == -1)
            {
                // Vertical line trigger

                if (Math.Abs(position.X - aranhax) < threshold.X ||
                    Math.Abs(position.X - sandmanx) < threshold.X)
                    trip = true;

            }
            else
            {
                // In the box test, a player must be within both distances at once. For example,
                // with the marker at (100,200) and a threshold of (30,40), a player at (120,230)
                // trips it because 20<30 and 30<40. The line tests above only ever set trip, so it
                // stays true once reached; this branch clears it again when both players leave.
                if ((Math.Abs(position.X - aranhax) < threshold.X &&
                    Math.Abs(position.Y - aranhay) < threshold.Y)
                    ||
                    (Math.Abs(position.X - sandmanx) < threshold.X &&
                    Math.Abs(position.Y - sandmany) < threshold.Y))
                    trip = true;
                else
                    trip = false;
            }
        }
    }
}
