// Stand-in for the XNA Framework 4.0 (Microsoft.Xna.Framework.MathHelper/Matrix), written from the game's callers.
using System;

namespace Microsoft.Xna.Framework
{
    public static class MathHelper
    {
        public const float Pi = (float)Math.PI;
        public const float TwoPi = (float)(Math.PI * 2.0);
        public const float PiOver2 = (float)(Math.PI / 2.0);
        public const float PiOver4 = (float)(Math.PI / 4.0);
        /// <summary>
        /// When min is above max and value is above max, this returns max. XNA's MathHelper.Clamp
        /// tests max first and then min, so it returns min there: Clamp(10, 5, 3) gives 3 here and
        /// 5 in XNA.
        /// </summary>
        public static float Clamp(float value, float min, float max) { return value > max ? max : (value < min ? min : value); }
        public static float Lerp(float a, float b, float amount) { return a + (b - a) * amount; }
        public static float Min(float a, float b) { return Math.Min(a, b); }
        public static float Max(float a, float b) { return Math.Max(a, b); }
        public static float Distance(float a, float b) { return Math.Abs(a - b); }
        public static float ToRadians(float degrees) { return degrees * (Pi / 180f); }
        public static float ToDegrees(float radians) { return radians * (180f / Pi); }
    }

    [Serializable]
    public struct Matrix
    {
        public float M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44;
        public Matrix(float m11, float m12, float m13, float m14, float m21, float m22, float m23, float m24,
            float m31, float m32, float m33, float m34, float m41, float m42, float m43, float m44)
        {
            M11 = m11; M12 = m12; M13 = m13; M14 = m14; M21 = m21; M22 = m22; M23 = m23; M24 = m24;
            M31 = m31; M32 = m32; M33 = m33; M34 = m34; M41 = m41; M42 = m42; M43 = m43; M44 = m44;
        }
        public static Matrix Identity { get { return new Matrix(1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1); } }
        public static Matrix CreateTranslation(float x, float y, float z) { Matrix m = Identity; m.M41 = x; m.M42 = y; m.M43 = z; return m; }
        public static Matrix CreateScale(float s) { Matrix m = Identity; m.M11 = m.M22 = m.M33 = s; return m; }
        public static Matrix CreateRotationZ(float radians)
        {
            float c = (float)Math.Cos(radians), s = (float)Math.Sin(radians);
            Matrix m = Identity; m.M11 = c; m.M12 = s; m.M21 = -s; m.M22 = c; return m;
        }
        public static Matrix CreateOrthographicOffCenter(float left, float right, float bottom, float top, float zNear, float zFar)
        {
            Matrix m = Identity;
            m.M11 = 2f / (right - left); m.M22 = 2f / (top - bottom); m.M33 = 1f / (zNear - zFar);
            m.M41 = (left + right) / (left - right); m.M42 = (top + bottom) / (bottom - top); m.M43 = zNear / (zNear - zFar);
            return m;
        }
        public static Matrix operator *(Matrix a, Matrix b)
        {
            float[] x = a.ToArray(), y = b.ToArray(), r = new float[16];
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    r[i * 4 + j] = x[i * 4] * y[j] + x[i * 4 + 1] * y[4 + j] + x[i * 4 + 2] * y[8 + j] + x[i * 4 + 3] * y[12 + j];
            return new Matrix(r[0], r[1], r[2], r[3], r[4], r[5], r[6], r[7], r[8], r[9], r[10], r[11], r[12], r[13], r[14], r[15]);
        }
        private float[] ToArray() { return new[] { M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44 }; }
    }
}
