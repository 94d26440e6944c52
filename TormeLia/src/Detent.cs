/*
 * Equality compares only center, so two detents with the same center but different widths count as
 * equal.
 */
using System;
using System.Windows;

using System.Windows.Controls;


namespace TormeLia
{
    public class Detent: IEquatable<Detent>
    {
        public int center { get; set; }
        public int width { get; set; }

        public bool Equals(Detent other)
        {
            return this.center == other.center;
        }
    }
}
