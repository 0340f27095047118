/*
 * Bit flags for the Windows console mode, holding input-handle flags and output-handle flags in
 * one enum. Because the two sets reuse the same bits, several names share a value.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Windows.Win32.System.Console
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Windows.CsWin32", "0.3.269+368685089b.RR")]
    [global::System.FlagsAttribute]
    [SuppressMessage("StyleCop.CSharp.SpacingRules", "SA1008:Opening parenthesis should be spaced correctly", Justification = "ref/readonly/scoped")]
    [SuppressMessage("StyleCop.CSharp.SpacingRules", "SA1027:Tabs should not be used", Justification = "generated")]
    internal enum CONSOLE_MODE : uint
    {
        /// <summary>
        /// Flags combine with bitwise OR; for example ENABLE_PROCESSED_INPUT | ENABLE_LINE_INPUT |
        /// ENABLE_ECHO_INPUT gives 0x0007.
        /// </summary>
        ENABLE_PROCESSED_INPUT = 0x0001,
        ENABLE_LINE_INPUT = 0x0002,
        ENABLE_ECHO_INPUT = 0x0004,
        ENABLE_QUICK_EDIT_MODE = 0x0040,
        ENABLE_WINDOW_INPUT = 0x0008,
        ENABLE_MOUSE_INPUT = 0x0010,
        ENABLE_INSERT_MODE = 0x0020,
        ENABLE_EXTENDED_FLAGS = 0x0080,
        ENABLE_AUTO_POSITION = 0x0100,
        ENABLE_VIRTUAL_TERMINAL_INPUT = 0x0200,
        /// <summary>
        /// Output flags start here; 0x0001 to 0x0010 repeat input values, so Enum.ToString on such
        /// a value may print either name.
        /// </summary>
        ENABLE_PROCESSED_OUTPUT = 0x0001,
        ENABLE_WRAP_AT_EOL_OUTPUT = 0x0002,
        ENABLE_VIRTUAL_TERMINAL_PROCESSING = 0x0004,
        DISABLE_NEWLINE_AUTO_RETURN = 0x0008,
        ENABLE_LVB_GRID_WORLDWIDE = 0x0010,
    }
}
