// Stand-in support: the compiler type net48 lacks for `init` accessors (used by UserDataChange).
namespace System.Runtime.CompilerServices
{
    internal static class IsExternalInit { }
}
