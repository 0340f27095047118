namespace Windows.Win32
{
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.269+368685089b.RR")]
    internal static class PInvoke
    {
        [global::System.Runtime.InteropServices.DllImport("GDI32.dll", ExactSpelling = true)]
        [global::System.Runtime.InteropServices.DefaultDllImportSearchPaths(global::System.Runtime.InteropServices.DllImportSearchPath.System32)]
        internal static extern global::Windows.Win32.Foundation.BOOL DeleteObject(global::Windows.Win32.Graphics.Gdi.HGDIOBJ ho);
        [global::System.Runtime.InteropServices.DllImport("KERNEL32.dll", ExactSpelling = true, SetLastError = true)]
        [global::System.Runtime.InteropServices.DefaultDllImportSearchPaths(global::System.Runtime.InteropServices.DllImportSearchPath.System32)]
        internal static extern global::Windows.Win32.Foundation.BOOL CloseHandle(global::Windows.Win32.Foundation.HANDLE hObject);
        [global::System.Runtime.InteropServices.DllImport("KERNEL32.dll", ExactSpelling = true, SetLastError = true)]
        [global::System.Runtime.InteropServices.DefaultDllImportSearchPaths(global::System.Runtime.InteropServices.DllImportSearchPath.System32)]
        internal static extern global::Windows.Win32.Foundation.BOOL AllocConsole();
        [global::System.Runtime.InteropServices.DllImport("KERNEL32.dll", ExactSpelling = true, SetLastError = true)]
        [global::System.Runtime.InteropServices.DefaultDllImportSearchPaths(global::System.Runtime.InteropServices.DllImportSearchPath.System32)]
        internal static unsafe extern global::Windows.Win32.Foundation.BOOL GetConsoleMode(global::Windows.Win32.Foundation.HANDLE hConsoleHandle, global::Windows.Win32.System.Console.CONSOLE_MODE* lpMode);
        [global::System.Runtime.InteropServices.DllImport("KERNEL32.dll", ExactSpelling = true, SetLastError = true)]
        [global::System.Runtime.InteropServices.DefaultDllImportSearchPaths(global::System.Runtime.InteropServices.DllImportSearchPath.System32)]
        internal static extern global::Windows.Win32.Foundation.HANDLE GetStdHandle(global::Windows.Win32.System.Console.STD_HANDLE nStdHandle);
        [global::System.Runtime.InteropServices.DllImport("KERNEL32.dll", ExactSpelling = true, SetLastError = true)]
        [global::System.Runtime.InteropServices.DefaultDllImportSearchPaths(global::System.Runtime.InteropServices.DllImportSearchPath.System32)]
        internal static extern global::Windows.Win32.Foundation.BOOL SetConsoleMode(global::Windows.Win32.Foundation.HANDLE hConsoleHandle, global::Windows.Win32.System.Console.CONSOLE_MODE dwMode);
        [global::System.Runtime.InteropServices.DllImport("SHLWAPI.dll", ExactSpelling = true)]
        [global::System.Runtime.InteropServices.DefaultDllImportSearchPaths(global::System.Runtime.InteropServices.DllImportSearchPath.System32)]
        internal static unsafe extern global::Windows.Win32.Foundation.HRESULT HashData(byte* pbData, uint cbData, byte* pbHash, uint cbHash);
        [global::System.Runtime.InteropServices.DllImport("USER32.dll", EntryPoint = "FindWindowExW", ExactSpelling = true, SetLastError = true)]
        [global::System.Runtime.InteropServices.DefaultDllImportSearchPaths(global::System.Runtime.InteropServices.DllImportSearchPath.System32)]
        internal static extern global::Windows.Win32.Foundation.HWND FindWindowEx([global::System.Runtime.InteropServices.Optional] global::Windows.Win32.Foundation.HWND hWndParent, [global::System.Runtime.InteropServices.Optional] global::Windows.Win32.Foundation.HWND hWndChildAfter, [global::System.Runtime.InteropServices.Optional] global::Windows.Win32.Foundation.PCWSTR lpszClass, [global::System.Runtime.InteropServices.Optional] global::Windows.Win32.Foundation.PCWSTR lpszWindow);
        [global::System.Runtime.InteropServices.DllImport("USER32.dll", EntryPoint = "SetWindowTextW", ExactSpelling = true, SetLastError = true)]
        [global::System.Runtime.InteropServices.DefaultDllImportSearchPaths(global::System.Runtime.InteropServices.DllImportSearchPath.System32)]
        internal static extern global::Windows.Win32.Foundation.BOOL SetWindowText(global::Windows.Win32.Foundation.HWND hWnd, [global::System.Runtime.InteropServices.Optional] global::Windows.Win32.Foundation.PCWSTR lpString);

        [global::System.Runtime.CompilerServices.OverloadResolutionPriority(1)]
        internal static unsafe global::Windows.Win32.Foundation.BOOL GetConsoleMode(global::System.Runtime.InteropServices.SafeHandle hConsoleHandle, out global::Windows.Win32.System.Console.CONSOLE_MODE lpMode)
        {
            bool hConsoleHandle_addRef = false;
            try
            {
                fixed (global::Windows.Win32.System.Console.CONSOLE_MODE* lpMode_local = &lpMode)
                {
                    global::Windows.Win32.Foundation.HANDLE hConsoleHandle_local;
                    if (hConsoleHandle is null) throw new global::System.ArgumentNullException(nameof(hConsoleHandle));
					hConsoleHandle.DangerousAddRef(ref hConsoleHandle_addRef);
                    hConsoleHandle_local = (global::Windows.Win32.Foundation.HANDLE)hConsoleHandle.DangerousGetHandle();
                    return GetConsoleMode(hConsoleHandle_local, lpMode_local);
                }
            }
            finally
            {
                if (hConsoleHandle_addRef)
                    hConsoleHandle.DangerousRelease();
            }
        }

        [global::System.Runtime.CompilerServices.OverloadResolutionPriority(1)]
        internal static global::Microsoft.Win32.SafeHandles.SafeFileHandle GetStdHandle_SafeHandle(global::Windows.Win32.System.Console.STD_HANDLE nStdHandle)
        {
            return new global::Microsoft.Win32.SafeHandles.SafeFileHandle((nint)GetStdHandle(nStdHandle), false);

        }

        [global::System.Runtime.CompilerServices.OverloadResolutionPriority(1)]
        internal static global::Windows.Win32.Foundation.BOOL SetConsoleMode(global::System.Runtime.InteropServices.SafeHandle hConsoleHandle, global::Windows.Win32.System.Console.CONSOLE_MODE dwMode)
        {
            bool hConsoleHandle_addRef = false;
            try
            {
                global::Windows.Win32.Foundation.HANDLE hConsoleHandle_local;
                if (hConsoleHandle is null) throw new global::System.ArgumentNullException(nameof(hConsoleHandle));
				hConsoleHandle.DangerousAddRef(ref hConsoleHandle_addRef);
                hConsoleHandle_local = (global::Windows.Win32.Foundation.HANDLE)hConsoleHandle.DangerousGetHandle();
                return SetConsoleMode(hConsoleHandle_local, dwMode);
            }
            finally
            {
                if (hConsoleHandle_addRef)
                    hConsoleHandle.DangerousRelease();
            }
        }

        internal static unsafe global::Windows.Win32.Foundation.HRESULT HashData(global::System.ReadOnlySpan<byte> pbData, global::System.Span<byte> pbHash)
        {
            fixed (byte* pbHash_local = &pbHash.GetPinnableReference())
            fixed (byte* pbData_local = &pbData.GetPinnableReference())
            {
                return HashData(pbData_local, (uint)pbData.Length, pbHash_local, (uint)pbHash.Length);
            }
        }

        [global::System.Runtime.CompilerServices.OverloadResolutionPriority(1)]
        internal static unsafe global::Windows.Win32.Foundation.HWND FindWindowEx([global::System.Runtime.InteropServices.Optional] global::Windows.Win32.Foundation.HWND hWndParent, [global::System.Runtime.InteropServices.Optional] global::Windows.Win32.Foundation.HWND hWndChildAfter, [global::System.Runtime.InteropServices.Optional] string lpszClass, [global::System.Runtime.InteropServices.Optional] string lpszWindow)
        {
            fixed (char* lpszWindow_localPtr = lpszWindow)
            fixed (char* lpszClass_localPtr = lpszClass)
            {
                return FindWindowEx(hWndParent, hWndChildAfter, (global::Windows.Win32.Foundation.PCWSTR)lpszClass_localPtr, (global::Windows.Win32.Foundation.PCWSTR)lpszWindow_localPtr);
            }
        }

        [global::System.Runtime.CompilerServices.OverloadResolutionPriority(1)]
        internal static unsafe global::Windows.Win32.Foundation.BOOL SetWindowText(global::Windows.Win32.Foundation.HWND hWnd, [global::System.Runtime.InteropServices.Optional] string lpString)
        {
            fixed (char* lpString_localPtr = lpString)
            {
                return SetWindowText(hWnd, (global::Windows.Win32.Foundation.PCWSTR)lpString_localPtr);
            }
        }

    }
}
