/*
 * Supplies a shared constant for a quarter turn, pi over two radians.
 */
using System;

namespace DungeonMans
{
    public static class MathX
    {
        public const double PI_OVER_2 = Math.PI / 2.0;
    }
}
