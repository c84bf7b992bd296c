// Stand-in for the Unity.Mathematics package's bool3 (three bools with public x, y, z fields), as the game's calls use it.

using System;

namespace Unity.Mathematics
{
    /// <summary>Three booleans, x, y and z, as plain assignable fields.</summary>
    [Serializable]
    public struct bool3 : IEquatable<bool3>
    {
        public bool x;
        public bool y;
        public bool z;

        public bool3(bool x, bool y, bool z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        /// <summary>All three set to v.</summary>
        public bool3(bool v)
        {
            x = v;
            y = v;
            z = v;
        }

        public bool Equals(bool3 other)
        {
            return x == other.x && y == other.y && z == other.z;
        }

        public override bool Equals(object other)
        {
            return other is bool3 b && Equals(b);
        }

        public override int GetHashCode()
        {
            return (x ? 1 : 0) | (y ? 2 : 0) | (z ? 4 : 0);
        }

        public override string ToString()
        {
            return "bool3(" + (x ? "true" : "false") + ", " + (y ? "true" : "false") + ", " + (z ? "true" : "false") + ")";
        }
    }
}
