/*
 * Wraps plain ints in distinct struct types, so temperatures, times, flows and N2 values cannot be
 * passed for one another. Limits<T> can still compare and clamp them through IComparable. An int
 * converts in implicitly, but getting it back out takes an explicit cast, or toRaw for TypeFlow.
 */
using System;

namespace OvenCommander.Prg
{
    /// <summary>
    /// A program's temperature, time, flow and N2 values, comparable so Limits can clamp them.
    /// </summary>
    public struct TypeTemp : IComparable<TypeTemp>
    {
        private int value_;

        /// <summary>
        /// Conversion stores the int unchanged, and a default instance holds 0.
        /// </summary>
        public static implicit operator TypeTemp(int aValue)
        {
            return new TypeTemp { value_ = aValue };
        }

        public static explicit operator int(TypeTemp aValue)
        {
            return aValue.value_;
        }

        /// <summary>
        /// Ordering is exactly that of the wrapped ints.
        /// </summary>
        public int CompareTo(TypeTemp aOther)
        {
            return value_.CompareTo(aOther.value_);
        }
    }

    public struct TypeTime : IComparable<TypeTime>
    {
        private int value_;

        public static implicit operator TypeTime(int aValue)
        {
            return new TypeTime { value_ = aValue };
        }

        public static explicit operator int(TypeTime aValue)
        {
            return aValue.value_;
        }

        public int CompareTo(TypeTime aOther)
        {
            return value_.CompareTo(aOther.value_);
        }
    }

    public struct TypeFlow : IComparable<TypeFlow>
    {
        private int value_;

        public static implicit operator TypeFlow(int aValue)
        {
            return new TypeFlow { value_ = aValue };
        }

        /// <summary>
        /// TypeFlow has no cast back to int; this is its only way out.
        /// </summary>
        public int toRaw()
        {
            return value_;
        }

        public int CompareTo(TypeFlow aOther)
        {
            return value_.CompareTo(aOther.value_);
        }
    }

    public struct TypeN2 : IComparable<TypeN2>
    {
        private int value_;

        public static implicit operator TypeN2(int aValue)
        {
            return new TypeN2 { value_ = aValue };
        }

        public static explicit operator int(TypeN2 aValue)
        {
            return aValue.value_;
        }

        public int CompareTo(TypeN2 aOther)
        {
            return value_.CompareTo(aOther.value_);
        }
    }
}
