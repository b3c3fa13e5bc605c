// Stand-in for the Unity engine's math types (Vector3, Quaternion, Mathf, Random): not Unity's
// code, only the members that the game's scripts and the example call.
using System;
using System.Globalization;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 up => new Vector3(0, 1, 0);
        public static Vector3 back => new Vector3(0, 0, -1);
        public static Vector3 left => new Vector3(-1, 0, 0);
        public static Vector3 right => new Vector3(1, 0, 0);

        public float magnitude => MathF.Sqrt(x * x + y * y + z * z);
        public Vector3 normalized => magnitude > 1e-5f ? this * (1 / magnitude) : zero;

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        // Equal when less than 1e-5 apart, as in Unity.
        public static bool operator ==(Vector3 a, Vector3 b) => (a - b).magnitude < 1e-5f;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);

        internal static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        internal static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);

        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;

        public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta)
        {
            Vector3 delta = target - current;
            float distance = delta.magnitude;
            return distance <= maxDistanceDelta || distance == 0 ? target : current + delta * (maxDistanceDelta / distance);
        }

        /// <summary>
        /// Turns a towards b as directions from the origin by the fraction t of the angle between
        /// them, and blends the lengths linearly. Parallel or zero vectors blend linearly.
        /// </summary>
        public static Vector3 Slerp(Vector3 a, Vector3 b, float t)
        {
            t = Mathf.Clamp(t, 0, 1);
            float lengthA = a.magnitude, lengthB = b.magnitude;
            Vector3 linear = a + (b - a) * t;
            if (lengthA < 1e-6f || lengthB < 1e-6f)
                return linear;
            Vector3 dirA = a * (1 / lengthA), dirB = b * (1 / lengthB);
            float cos = Mathf.Clamp(Dot(dirA, dirB), -1, 1);
            Vector3 across = dirB - dirA * cos;
            if (across.magnitude < 1e-6f)
                return linear;
            float angle = MathF.Acos(cos) * t;
            Vector3 dir = dirA * MathF.Cos(angle) + across.normalized * MathF.Sin(angle);
            return dir * (lengthA + (lengthB - lengthA) * t);
        }

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        const float Deg = 180 / MathF.PI;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity => new Quaternion(0, 0, 0, 1);

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
            a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            Vector3 axis = new Vector3(q.x, q.y, q.z);
            Vector3 t = Vector3.Cross(axis, v) * 2;
            return v + t * q.w + Vector3.Cross(axis, t);
        }

        internal Quaternion Inverse() => new Quaternion(-x, -y, -z, w);

        static Quaternion AxisAngle(Vector3 axis, float degrees)
        {
            float half = degrees / Deg / 2;
            Vector3 v = axis * MathF.Sin(half);
            return new Quaternion(v.x, v.y, v.z, MathF.Cos(half));
        }

        /// <summary>Turns z degrees about z, then x about x, then y about y, as in Unity.</summary>
        public static Quaternion Euler(float x, float y, float z) =>
            AxisAngle(Vector3.up, y) * AxisAngle(Vector3.right, x) * AxisAngle(new Vector3(0, 0, 1), z);

        /// <summary>The angles that Euler takes back to this rotation, each in [0, 360).</summary>
        public Vector3 eulerAngles
        {
            get
            {
                float sinX = 2 * (w * x - y * z);
                if (MathF.Abs(sinX) > 0.99999f)
                    return new Vector3(Wrap(MathF.CopySign(90, sinX)), Wrap(MathF.Atan2(-2 * (x * z - w * y), 1 - 2 * (y * y + z * z)) * Deg), 0);
                return new Vector3(Wrap(MathF.Asin(sinX) * Deg),
                    Wrap(MathF.Atan2(2 * (x * z + w * y), 1 - 2 * (x * x + y * y)) * Deg),
                    Wrap(MathF.Atan2(2 * (x * y + w * z), 1 - 2 * (x * x + z * z)) * Deg));
            }
        }

        static float Wrap(float angle)
        {
            angle %= 360;
            if (angle < 0)
                angle += 360;
            return angle >= 360 ? 0 : angle;
        }

        /// <summary>Turns a towards b by the fraction t, the shorter way round.</summary>
        public static Quaternion Slerp(Quaternion a, Quaternion b, float t)
        {
            t = Mathf.Clamp(t, 0, 1);
            float cos = a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
            if (cos < 0)
            {
                b = new Quaternion(-b.x, -b.y, -b.z, -b.w);
                cos = -cos;
            }
            float weightA = 1 - t, weightB = t;
            if (cos < 0.9995f)
            {
                float angle = MathF.Acos(cos), sin = MathF.Sin(angle);
                weightA = MathF.Sin(weightA * angle) / sin;
                weightB = MathF.Sin(t * angle) / sin;
            }
            Quaternion q = new Quaternion(a.x * weightA + b.x * weightB, a.y * weightA + b.y * weightB,
                a.z * weightA + b.z * weightB, a.w * weightA + b.w * weightB);
            float length = MathF.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
            return new Quaternion(q.x / length, q.y / length, q.z / length, q.w / length);
        }

        /// <summary>The rotation whose forward (+z) is forward and whose up leans to +Y.</summary>
        public static Quaternion LookRotation(Vector3 forward)
        {
            Vector3 f = forward.normalized;
            return Euler(-MathF.Asin(Mathf.Clamp(f.y, -1, 1)) * Deg, MathF.Atan2(f.x, f.z) * Deg, 0);
        }
    }

    public static class Mathf
    {
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
    }

    public static class Random
    {
        internal static System.Random Source = new System.Random(1);

        /// <summary>From min up to max, max excluded.</summary>
        public static int Range(int min, int max) => min >= max ? min : Source.Next(min, max);

        /// <summary>From min to max, both included.</summary>
        public static float Range(float min, float max) => min + (max - min) * (float)(Source.Next() / (double)(int.MaxValue - 1));
    }
}
