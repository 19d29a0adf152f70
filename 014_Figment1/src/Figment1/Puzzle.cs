/*
 * Holds one puzzle's placement and settings and, on each update, asks the owning PuzzleManager
 * about the area around the puzzle's position. The constructor only stores its arguments. Update
 * passes position and threshold to manager.checkArea, and when that returns 0 it dispatches on
 * levelid and then on type. Both switches recognise the values 0 through 4, and any other value
 * goes to a default branch.
 */
using Microsoft.Xna.Framework;
using Figment1.Sprites;

namespace Figment1
{
    class Puzzle
    {
        /// <summary>
        /// Point handed to checkArea on every Update call, together with threshold.
        /// </summary>
        public Vector2 position;
        public int type;
        /// <summary>
        /// Second argument to checkArea. The manager decides how it is used.
        /// </summary>
        public int threshold;
        private Level level;
        /// <summary>
        /// Selects the outer branch in Update. Values outside 0 to 4 take the default branch.
        /// </summary>
        public int levelid;
        /// <summary>
        /// Update calls checkArea on this without a null check, so it must be set before the first
        /// Update.
        /// </summary>
        private PuzzleManager manager;

        /// <summary>
        /// Stores each argument as given with no validation, so a null manager only fails later, in
        /// Update.
        /// </summary>
        public Puzzle(Level level, PuzzleManager manager, Vector2 position, int levelid, int type, int threshold)
        {
            this.manager = manager;
            this.threshold = threshold;
            this.level = level;
            this.position = position;
            this.type = type;
            this.levelid = levelid;

        }

        /// <summary>
        /// Called once per game tick. All work is gated by the checkArea result, so any result
        /// other than 0 skips the whole dispatch for that tick.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            if (manager.checkArea(position, threshold) == 0)
            {
                switch (levelid)
                {
                    case 0:
                        // Inner dispatch on type. The same five-way shape repeats for every level
                        // id.
                        switch (type)
                        {
                            case 0:
                                break;
                            case 1:
                                break;
                            case 2:
                                break;
                            case 3:
                                break;
                            case 4:
                                break;
                            default:
                                break;
                        }
                        break;
                    case 1:
                        switch (type)
                        {
                            case 0:
                                break;
                            case 1:
                                break;
                            case 2:
                                break;
                            case 3:
                                break;
                            case 4:
                                break;
                            default:
                                break;
                        }
                        break;
                    case 2:
                        switch (type)
                        {
                            case 0:
                                break;
                            case 1:
                                break;
                            case 2:
                                break;
                            case 3:
                                break;
                            case 4:
                                break;
                            default:
                                break;
                        }
                        break;
                    case 3:
                        switch (type)
                        {
                            case 0:
                                break;
                            case 1:
                                break;
                            case 2:
                                break;
                            case 3:
                                break;
                            case 4:
                                break;
                            default:
                                break;
                        }
                        break;
                    case 4:
                        switch (type)
                        {
                            case 0:
                                break;
                            case 1:
                                break;
                            case 2:
                                break;
                            case 3:
                                break;
                            case 4:
                                break;
                            default:
                                break;
                        }
                        break;
                    default:
                        break;
                }

            }
        }
    }
}
