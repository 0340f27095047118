// net48 compile polyfills for language and library features that .NET Framework lacks.
using System.Collections.Generic;

namespace System.Runtime.CompilerServices
{
    internal static class IsExternalInit { }
}

namespace System.Diagnostics.CodeAnalysis
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property, Inherited = false, AllowMultiple = true)]
    internal sealed class MemberNotNullAttribute : Attribute
    {
        public MemberNotNullAttribute(string member) => Members = [member];
        public MemberNotNullAttribute(params string[] members) => Members = members;
        public string[] Members { get; }
    }
}

// In the global namespace, so every file sees these extensions without a using directive.
internal static class Polyfills
{
    public static void Deconstruct<TKey, TValue>(this KeyValuePair<TKey, TValue> pair, out TKey key, out TValue value)
    {
        key = pair.Key;
        value = pair.Value;
    }

    public static bool Contains(this string text, string value, System.StringComparison comparison) => text.IndexOf(value, comparison) >= 0;
}
