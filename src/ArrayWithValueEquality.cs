/*
 * Wraps an array in a read-only struct that compares and hashes by its elements, in order, rather
 * than by reference. Collection expressions build it through Create, which copies the span into a
 * new array, while the constructor keeps the array it is given. Equality and hashing both use
 * EqualityComparer<T>.Default on each element, and enumeration walks the stored array.
 */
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

    /// <summary>
    /// Lets a collection expression such as [1, 2] targeting this type call
    /// ArrayWithValueEquality.Create.
    /// </summary>
    [CollectionBuilder(typeof(ArrayWithValueEquality), "Create")]
    public readonly struct ArrayWithValueEquality<T> : IEnumerable<T>, IEnumerable, IEquatable<ArrayWithValueEquality<T>>
    {
        /// <summary>
        /// A default struct leaves this null: two defaults compare equal, but hashing or
        /// enumerating one throws.
        /// </summary>
        private readonly T[] items;

        /// <summary>
        /// Stores the array without copying it, so later changes to that array show up in equality,
        /// hashing and enumeration.
        /// </summary>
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

        /// <summary>
        /// Computes hash = hash * 31 + element hash, with null elements counting as 0; for example,
        /// elements hashing to 1 and 2 give (0 * 31 + 1) * 31 + 2 = 33. Overflow wraps in the
        /// default unchecked context.
        /// </summary>
        private static int ArrayHash(T[] array)
        {
            int hash = 0;
            EqualityComparer<T> comparer = EqualityComparer<T>.Default;
            foreach (T item in array)
            {
                int hashCode = ((item == null) ? 0 : comparer.GetHashCode(item));
                hash = hash * 31 + hashCode;
            }

            return hash;
        }

        private static bool ArraysEqual(T[] left, T[] right)
        {
            // The same array reference, including both null, is equal without comparing elements.
            if (left == right)
            {
                return true;
            }

            if (left.Length != right.Length)
            {
                return false;
            }

            EqualityComparer<T> comparer = EqualityComparer<T>.Default;
            for (int i = 0; i < left.Length; i++)
            {
                if (!comparer.Equals(left[i], right[i]))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
