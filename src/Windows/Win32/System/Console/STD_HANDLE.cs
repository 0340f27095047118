/*
 * A generated Win32 enum of the values passed to GetStdHandle, typed as uint to match that
 * function's unsigned parameter.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Windows.Win32.System.Console
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Windows.CsWin32", "0.3.269+368685089b.RR")]
    internal enum STD_HANDLE : uint
    {
        STD_INPUT_HANDLE = 4294967286U,
        STD_OUTPUT_HANDLE = 4294967285U,
        STD_ERROR_HANDLE = 4294967284U,
    }
}
