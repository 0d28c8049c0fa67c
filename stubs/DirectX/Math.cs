// Stand-in for the math types of Managed DirectX 1.1 (namespace Microsoft.DirectX), which is
// Windows-only and served by no registry. The math is real, handed on to System.Numerics, in
// Direct3D's row-vector convention: a * b applies a first, a translation sits in the fourth row.
using Numerics = System.Numerics;

namespace Microsoft.DirectX
{
    public struct Vector2
    {
        public float X;
        public float Y;

        public Vector2(float valueX, float valueY)
        {
            X = valueX;
            Y = valueY;
        }

        public static Vector2 Empty
        {
            get { return new Vector2(); }
        }

        public float Length()
        {
            return (float)System.Math.Sqrt(X * X + Y * Y);
        }

        /// <summary>
        /// Transforms this point in place by the matrix, dividing by the resulting w.
        /// </summary>
        public void TransformCoordinate(Matrix sourceMatrix)
        {
            Numerics.Vector4 v = Numerics.Vector4.Transform(new Numerics.Vector2(X, Y), sourceMatrix.value);
            X = v.X / v.W;
            Y = v.Y / v.W;
        }

        public static Vector2 operator +(Vector2 left, Vector2 right)
        {
            return new Vector2(left.X + right.X, left.Y + right.Y);
        }

        public static Vector2 operator -(Vector2 left, Vector2 right)
        {
            return new Vector2(left.X - right.X, left.Y - right.Y);
        }

        public static Vector2 operator *(Vector2 left, float right)
        {
            return new Vector2(left.X * right, left.Y * right);
        }
    }

    public struct Vector3
    {
        public float X;
        public float Y;
        public float Z;

        public Vector3(float valueX, float valueY, float valueZ)
        {
            X = valueX;
            Y = valueY;
            Z = valueZ;
        }
    }

    public struct Matrix
    {
        internal Numerics.Matrix4x4 value;

        Matrix(Numerics.Matrix4x4 value)
        {
            this.value = value;
        }

        public static Matrix Identity
        {
            get { return new Matrix(Numerics.Matrix4x4.Identity); }
        }

        public static Matrix Translation(float offsetX, float offsetY, float offsetZ)
        {
            return new Matrix(Numerics.Matrix4x4.CreateTranslation(offsetX, offsetY, offsetZ));
        }

        public static Matrix RotationZ(float angle)
        {
            return new Matrix(Numerics.Matrix4x4.CreateRotationZ(angle));
        }

        public static Matrix Scaling(float x, float y, float z)
        {
            return new Matrix(Numerics.Matrix4x4.CreateScale(x, y, z));
        }

        public static Matrix Invert(Matrix source)
        {
            Numerics.Matrix4x4 inverse;
            Numerics.Matrix4x4.Invert(source.value, out inverse);
            return new Matrix(inverse);
        }

        /// <summary>
        /// Left-handed orthographic projection: the view volume width by height, depth zn to zf
        /// mapped to 0..1.
        /// </summary>
        public static Matrix OrthoLH(float width, float height, float znearPlane, float zfarPlane)
        {
            Numerics.Matrix4x4 m = Numerics.Matrix4x4.Identity;
            m.M11 = 2 / width;
            m.M22 = 2 / height;
            m.M33 = 1 / (zfarPlane - znearPlane);
            m.M43 = znearPlane / (znearPlane - zfarPlane);
            return new Matrix(m);
        }

        public static Matrix operator *(Matrix left, Matrix right)
        {
            return new Matrix(left.value * right.value);
        }
    }
}
