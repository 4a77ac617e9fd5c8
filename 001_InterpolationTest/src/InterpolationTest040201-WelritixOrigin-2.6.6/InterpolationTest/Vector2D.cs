/*
 * A mutable double-precision 2D vector value type, used in the tests for positions and velocities;
 * it supports addition, subtraction and scaling, and as a struct it is copied on assignment.
 */
namespace InterpolationTest
{
    public struct Vector2D
    {
        public double X;
        public double Y;

        public Vector2D(double x, double y)
        {
            X = x;
            Y = y;
        }

        public static Vector2D operator +(Vector2D a, Vector2D b)
        {
            return new Vector2D(a.X + b.X, a.Y + b.Y);
        }

        public static Vector2D operator -(Vector2D a, Vector2D b)
        {
            return new Vector2D(a.X - b.X, a.Y - b.Y);
        }

        /// <summary>
        /// Only vector * scalar is defined; 2 * v does not compile.
        /// </summary>
        public static Vector2D operator *(Vector2D a, double f)
        {
            return new Vector2D(a.X * f, a.Y * f);
        }
    }
}
