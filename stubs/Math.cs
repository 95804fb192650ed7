// A plain stand-in for the Unity engine, not the engine itself: the value types and math helpers
// that the game's scripts and the start call.
using System;

namespace UnityEngine
{

    public struct Vector2
    {

        public float x;
        public float y;

        public Vector2(float theX, float theY) { x = theX; y = theY; }

        public static implicit operator Vector2(Vector3 theVector) { return new Vector2(theVector.x, theVector.y); }

    }


    public struct Vector3
    {

        public float x;
        public float y;
        public float z;

        public Vector3(float theX, float theY, float theZ) { x = theX; y = theY; z = theZ; }

        public static Vector3 forward => new Vector3(0, 0, 1);

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3 operator *(float theScale, Vector3 a) { return new Vector3(a.x * theScale, a.y * theScale, a.z * theScale); }
        public static Vector3 operator *(Vector3 a, float theScale) { return theScale * a; }

    }


    /// <summary>
    /// A rotation about z only.
    /// </summary>
    public struct Quaternion
    {

        /// <summary>
        /// One angle about z in place of Unity's four components x, y, z and w. Here the default
        /// value is already the identity, whereas Unity's all-zero default Quaternion is not.
        /// </summary>
        internal float itsAngle;

        public static Quaternion identity => new Quaternion();

    }


    public struct Color
    {

        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float theR, float theG, float theB, float theA) { r = theR; g = theG; b = theB; a = theA; }

    }


    public struct Rect
    {

        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float theX, float theY, float theWidth, float theHeight) { x = theX; y = theY; width = theWidth; height = theHeight; }

    }


    public static class Mathf
    {

        /// <summary>
        /// Math.Clamp throws when theMin is greater than theMax, unlike Unity's Mathf.Clamp, which
        /// returns one of the bounds without throwing.
        /// </summary>
        public static int Clamp(int theValue, int theMin, int theMax) { return Math.Clamp(theValue, theMin, theMax); }

        public static int RoundToInt(float theValue) { return (int)Math.Round(theValue); }

        public static float Repeat(float t, float theLength) { return t - (float)Math.Floor(t / theLength) * theLength; }

        public static float Lerp(float a, float b, float t) { return a + (b - a) * Math.Clamp(t, 0, 1); }


        /// <summary>
        /// Lerps the short way round, so 350 to 10 passes through 0.
        /// </summary>
        public static float LerpAngle(float a, float b, float t)
        {

            float theDelta = Repeat(b - a, 360);
            if (180 < theDelta) theDelta -= 360;
            return a + theDelta * Math.Clamp(t, 0, 1);

        }

    }


    public static class Random
    {

        private static System.Random itsRandom = new System.Random();

        public static int Range(int theMin, int theMax) { return itsRandom.Next(theMin, theMax); }

    }

}
