/*
 * Represents a closed interval over any comparable type and answers validity and containment
 * questions using only CompareTo, with both ends inclusive.
 */
using System;

namespace talnelor
{
    public class Range<T> where T : IComparable<T>
    {
        public T Minimum { get; set; }
        public T Maximum { get; set; }

        public Range(T _min, T _max)
        {
            Minimum = _min;
            Maximum = _max;
        }

        public override string ToString()
        {
            return string.Format("[{0} - {1}]", Minimum, Maximum);
        }

        public bool IsValid()
        {
            return Minimum.CompareTo(Maximum) <= 0;
        }
        public bool ContainsValue(T value)
        {
            return (Minimum.CompareTo(value) <= 0) && (value.CompareTo(Maximum) <= 0);
        }
        public bool IsInsideRange(Range<T> range)
        {
            // True only when both ranges are ordered and both ends of this range fall within the
            // other; for example [3 - 5] is inside [1 - 9].
            return this.IsValid() && range.IsValid() && range.ContainsValue(Minimum) && range.ContainsValue(Maximum);
        }
        public bool ContainsRange(Range<T> range)
        {
           return this.IsValid() && range.IsValid() && this.ContainsValue(range.Minimum) && this.ContainsValue(range.Maximum);
        }
    }
}
