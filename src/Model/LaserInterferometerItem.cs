/*
 * Defines one immutable row of the laser-interferometer correction table: a row number, a position
 * in command units and an integer correction value, all fixed at construction.
 */
namespace Gantry.Model
{
    /// <summary>
    /// レーザ干渉計ガントリ補正の1行
    /// </summary>
    public class LaserInterferometerItem
    {
        public LaserInterferometerItem(int no, decimal position, int dist)
        {
            No = no;
            Position = position;
            Dist = dist;
        }

        /// <summary>番号</summary>
        public int No { get; }

        /// <summary>位置 [指令単位]</summary>
        public decimal Position { get; }

        /// <summary>補正値 [指令単位]</summary>
        public int Dist { get; }
    }
}
