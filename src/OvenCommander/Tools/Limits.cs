/*
 * Clamps values of any comparable type into the range held by a LimitsData. The LimitsData is kept
 * by reference, so changing its fields changes every Limits built on it.
 */
using System;

namespace OvenCommander.Tools
{
    public class Limits<T> where T : IComparable<T>
    {
        public class LimitsData
        {
            public T min_;
            public T max_;

            public LimitsData(T aMin, T aMax)
            {
                min_ = aMin;
                max_ = aMax;
            }
        }

        private LimitsData data_;

        public Limits(LimitsData aData)
        {
            data_ = aData;
        }

        public T min()
        {
            return data_.min_;
        }

        public T max()
        {
            return data_.max_;
        }

        /// <summary>
        /// Clamps aValue into [min, max].
        /// </summary>
        public T limit(T aValue)
        {
            // With min 0 and max 300: -5 gives 0, 350 gives 300 and 120 stays 120. The min test
            // runs first, so if min exceeds max, a value below min returns min.
            if (aValue.CompareTo(data_.min_) < 0)
                return data_.min_;
            if (aValue.CompareTo(data_.max_) > 0)
                return data_.max_;
            return aValue;
        }
    }
}
