using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Figment1
{
    /// <summary>
    /// Represents a 2D circle for the sake of collision detection.
    /// </summary>
    struct Circle
    {
        /// <summary>
        /// Circle used for collision tests against rectangles.
        /// </summary>
        public Vector2 Center;
        public float Radius;

        /// <summary>
        /// Constructs a new circle.
        /// </summary>
        /// <param name="position">The center point of the circle.</param>
        /// <param name="radius">The circle's radius.</param>
        public Circle(Vector2 position, float radius)
        {
            Center = position;
            Radius = radius;
        }

        /// <summary>
        /// Determines if a circle and rectangle are intersecting.
        /// </summary>
        /// <param name="rectangle">The rectangle to test.</param>
        /// <returns>True if the circle and rectangle are intersecingt, false otherwise.</returns>
        public bool Intersects(Rectangle rectangle)
        {
            // Nearest point of the rectangle to the center, found by clamping each axis.
            Vector2 v = new Vector2(MathHelper.Clamp(Center.X, rectangle.Left, rectangle.Right),
                                    MathHelper.Clamp(Center.Y, rectangle.Top, rectangle.Bottom));

            Vector2 direction = Center - v;
            float distanceSquared = direction.LengthSquared();

            // A distance of zero, meaning the center lies on or inside the rectangle, counts as no
            // intersection.
            return ((distanceSquared > 0) && (distanceSquared < Radius * Radius));
        }        
    }
}
