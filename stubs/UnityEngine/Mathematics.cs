// Stand-in for the Unity.Mathematics package's bool3 (three bools with public x, y, z fields), as the game's calls use it.

using System;

namespace Unity.Mathematics
{
    [Serializable]
    public struct bool3
    {
        public bool x;
        public bool y;
        public bool z;
    }
}
