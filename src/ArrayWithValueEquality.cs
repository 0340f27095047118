using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace ElraLor.LiveSync.Revit
{
    public static class ArrayWithValueEquality
    {
        public static ArrayWithValueEquality<T> Create<T>(ReadOnlySpan<T> values)
        {
            return new ArrayWithValueEquality<T>(values.ToArray());
        }
    }

    [CollectionBuilder(typeof(ArrayWithValueEquality), "Create")]
    public readonly struct ArrayWithValueEquality<T> : IEnumerable<T>, IEnumerable, IEquatable<ArrayWithValueEquality<T>>
    {
        private readonly T[] items;

        public ArrayWithValueEquality(T[] values)
        {
            items = values;
        }

        private T[] Values => items;

        public bool Equals(ArrayWithValueEquality<T> other)
        {
            return ArraysEqual(Values, other.Values);
        }

        public override bool Equals(object? obj)
        {
            if (obj is ArrayWithValueEquality<T> other)
            {
                return Equals(other);
            }

            return false;
        }

        public override int GetHashCode()
        {
            return ArrayHash(items);
        }

        public static bool operator ==(ArrayWithValueEquality<T> left, ArrayWithValueEquality<T> right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(ArrayWithValueEquality<T> left, ArrayWithValueEquality<T> right)
        {
            return !(left == right);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return ((IEnumerable<T>)items).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private static int ArrayHash(T[] a)
        {
            int num = 0;
            EqualityComparer<T> @default = EqualityComparer<T>.Default;
            foreach (T val in a)
            {
                int hashCode = ((val == null) ? 0 : @default.GetHashCode(val));
                num = num * 31 + hashCode;
            }

            return num;
        }

        private static bool ArraysEqual(T[] a, T[] b)
        {
            if (a == b)
            {
                return true;
            }

            if (a.Length != b.Length)
            {
                return false;
            }

            EqualityComparer<T> @default = EqualityComparer<T>.Default;
            for (int i = 0; i < a.Length; i++)
            {
                if (!@default.Equals(a[i], b[i]))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
