// Stand-in for Unity's value types (Unity cannot be had here): Vector2, Vector3, Color, Rect
// and Mathf, with the members that the scripts and the other stand-ins use.
using System;
using System.Globalization;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float iX, float iY)
        {
            x = iX;
            y = iY;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2})", x, y);
        }
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float iX, float iY, float iZ)
        {
            x = iX;
            y = iY;
            z = iZ;
        }

        public static Vector3 operator +(Vector3 iA, Vector3 iB)
        {
            return new Vector3(iA.x + iB.x, iA.y + iB.y, iA.z + iB.z);
        }

        public static Vector3 operator -(Vector3 iA, Vector3 iB)
        {
            return new Vector3(iA.x - iB.x, iA.y - iB.y, iA.z - iB.z);
        }

        public static Vector3 operator *(Vector3 iA, float iScale)
        {
            return new Vector3(iA.x * iScale, iA.y * iScale, iA.z * iScale);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
        }
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float iR, float iG, float iB, float iA)
        {
            r = iR;
            g = iG;
            b = iB;
            a = iA;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
        }
    }

    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float iX, float iY, float iWidth, float iHeight)
        {
            x = iX;
            y = iY;
            width = iWidth;
            height = iHeight;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", x, y, width, height);
        }
    }

    public static class Mathf
    {
        public static float Abs(float iValue)
        {
            return Math.Abs(iValue);
        }
    }
}
