using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;

namespace System.Runtime.InteropServices
{
    /// <summary>
    ///     Provides a set of methods for working with efficient collections that do not have first class support by the framework.
    /// </summary>
    public static class CollectionsMarshal
    {
        /// <summary>
        ///     Get a <see cref="Span{T}"/> view over a <see cref="List{T}"/>'s data.
        ///     Items should not be added or removed from the <see cref="List{T}"/> while the <see cref="Span{T}"/> is in use.
        /// </summary>
        /// <typeparam name="T">The type of the elements in the list.</typeparam>
        /// <param name="list">The list to get the data view over.</param>
        /// <returns>A span view over the data in the list.</returns>
        /// <remarks>
        ///     Returns default when <paramref name="list"/> is null.
        /// </remarks>
        public static Span<T> AsSpan<T>(List<T>? list)
        {
            if (list is null)
            {
                return default;
            }

            return new Span<T>(ListInternals<T>.GetInternalArray(list), 0, list.Count);
        }

        private static class ListInternals<T>
        {
#pragma warning disable CA1810 // Initialize reference type static fields inline
            static ListInternals()
#pragma warning restore CA1810 // Initialize reference type static fields inline
            {
                const string InternalFieldName = "_items";

                FieldInfo fieldInfo = typeof(List<T>).GetField(InternalFieldName, BindingFlags.NonPublic | BindingFlags.Instance)
                    ?? throw new MissingFieldException(typeof(List<>).Name, InternalFieldName);

                var method = new DynamicMethod(InternalFieldName, MethodAttributes.Public | MethodAttributes.Static, CallingConventions.Standard, typeof(T[]), new Type[1] { typeof(List<T>) }, typeof(ListInternals<T>), true);

                ILGenerator generator = method.GetILGenerator();
                generator.Emit(OpCodes.Ldarg_0);
                generator.Emit(OpCodes.Ldfld, fieldInfo);
                generator.Emit(OpCodes.Ret);

                GetInternalArray = (Func<List<T>, T[]>)method.CreateDelegate(typeof(Func<List<T>, T[]>));
            }

            public static Func<List<T>, T[]> GetInternalArray { get; }
        }
    }
}
