/*
 * Declares UnscopedRefAttribute so the compiler can use it when the target framework's libraries
 * lack it.
 */
using System;

namespace System.Diagnostics.CodeAnalysis
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Parameter, AllowMultiple = false, Inherited = false)]
    [ExcludeFromCodeCoverage]
    internal sealed class UnscopedRefAttribute : Attribute
    {
        public UnscopedRefAttribute()
        {
        }
    }
}
