namespace Windows.Win32.Foundation
{
    /// <summary>Defines a generic handle.</summary>
    [global::System.Diagnostics.DebuggerDisplay("{" + nameof(Value) + "}")]
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.269+368685089b.RR")]
    internal readonly unsafe struct HANDLE : global::System.IEquatable<HANDLE>
    {
        internal readonly void* Value;

        internal HANDLE(void* value)
        {
            Value = value;
        }

        internal HANDLE(global::System.IntPtr value) : this((void*)value)
        {
        }

        internal static HANDLE Null => new HANDLE((void*)0);

        internal bool IsNull => Value == (void*)0;

        /// <inheritdoc/>
        public static implicit operator void*(HANDLE value) => value.Value;

        /// <inheritdoc/>
        public static explicit operator HANDLE(void* value) => new HANDLE(value);

        /// <inheritdoc/>
        public static bool operator ==(HANDLE left, HANDLE right) => left.Value == right.Value;

        /// <inheritdoc/>
        public static bool operator !=(HANDLE left, HANDLE right) => !(left == right);

        /// <inheritdoc/>

        public bool Equals(HANDLE other) => Value == other.Value;

        /// <inheritdoc/>
        public override bool Equals(object obj) => obj is HANDLE other && Equals(other);

        /// <inheritdoc/>
        public override int GetHashCode() => (int)Value;

        /// <inheritdoc/>
        public override string ToString() => $"0x{(nuint)Value:x}";

        /// <inheritdoc/>
        public static implicit operator global::System.IntPtr(HANDLE value) => new global::System.IntPtr(value.Value);

        /// <inheritdoc/>
        public static explicit operator HANDLE(global::System.IntPtr value) => new HANDLE(value.ToPointer());

        /// <inheritdoc/>
        public static explicit operator HANDLE(global::System.UIntPtr value) => new HANDLE(value.ToPointer());
    }

    /// <summary>Defines a handle to a window.</summary>
    [global::System.Diagnostics.DebuggerDisplay("{" + nameof(Value) + "}")]
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.269+368685089b.RR")]
    internal readonly unsafe struct HWND : global::System.IEquatable<HWND>
    {
        internal readonly void* Value;

        internal HWND(void* value)
        {
            Value = value;
        }

        internal HWND(global::System.IntPtr value) : this((void*)value)
        {
        }

        internal static HWND Null => new HWND((void*)0);

        internal bool IsNull => Value == (void*)0;

        /// <inheritdoc/>
        public static implicit operator void*(HWND value) => value.Value;

        /// <inheritdoc/>
        public static explicit operator HWND(void* value) => new HWND(value);

        /// <inheritdoc/>
        public static bool operator ==(HWND left, HWND right) => left.Value == right.Value;

        /// <inheritdoc/>
        public static bool operator !=(HWND left, HWND right) => !(left == right);

        /// <inheritdoc/>

        public bool Equals(HWND other) => Value == other.Value;

        /// <inheritdoc/>
        public override bool Equals(object obj) => obj is HWND other && Equals(other);

        /// <inheritdoc/>
        public override int GetHashCode() => (int)Value;

        /// <inheritdoc/>
        public override string ToString() => $"0x{(nuint)Value:x}";

        /// <inheritdoc/>
        public static implicit operator global::System.IntPtr(HWND value) => new global::System.IntPtr(value.Value);

        /// <inheritdoc/>
        public static explicit operator HWND(global::System.IntPtr value) => new HWND(value.ToPointer());

        /// <inheritdoc/>
        public static explicit operator HWND(global::System.UIntPtr value) => new HWND(value.ToPointer());

        /// <inheritdoc/>
        public static implicit operator HANDLE(HWND value) => new HANDLE(value.Value);
    }

    /// <summary>Represents a null-terminated constant string.</summary>
    [global::System.Diagnostics.DebuggerDisplay("{" + nameof(DebuggerDisplay) + "}")]
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.269+368685089b.RR")]
    internal readonly unsafe struct PCWSTR : global::System.IEquatable<PCWSTR>
    {
        internal readonly char* Value;

        internal PCWSTR(char* value)
        {
            Value = value;
        }

        /// <inheritdoc/>
        public static explicit operator char*(PCWSTR value) => value.Value;

        /// <inheritdoc/>
        public static implicit operator PCWSTR(char* value) => new PCWSTR(value);

        /// <inheritdoc/>

        public bool Equals(PCWSTR other) => Value == other.Value;

        /// <inheritdoc/>
        public override bool Equals(object obj) => obj is PCWSTR other && Equals(other);

        /// <inheritdoc/>
        public override int GetHashCode() => (int)Value;

        /// <summary>
        /// Gets the length of the null-terminated string in characters.
        /// </summary>
        internal int Length
        {
            get
            {
                var resultPtr = Value;
                if (resultPtr != null)
                {
                    while (*resultPtr != 0)
                        ++resultPtr;
                }

                return checked((int)(resultPtr - Value));
            }
        }

        /// <inheritdoc/>
        public override string ToString() => Value != null ? new string(Value) : default(string);

        internal global::System.ReadOnlySpan<char> AsSpan() => Value != null ? new global::System.ReadOnlySpan<char>(Value, this.Length) : default(global::System.ReadOnlySpan<char>);

        private string DebuggerDisplay => ToString();
    }

    [global::System.Diagnostics.DebuggerDisplay("{" + nameof(Value) + "}")]
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.269+368685089b.RR")]
    internal readonly struct BOOL : global::System.IEquatable<BOOL>
    {
        internal readonly int Value;

        internal BOOL(int value) => this.Value = value;

        internal BOOL(bool value) => this.Value = value ? 1 : 0;

        /// <inheritdoc/>
        public static implicit operator bool(BOOL value) => value.Value != 0;

        /// <inheritdoc/>
        public static implicit operator BOOL(bool value) => new BOOL(value);

        /// <inheritdoc/>
        public static explicit operator BOOL(int value) => new BOOL(value);

        /// <inheritdoc/>
        public static bool operator ==(BOOL left, BOOL right) => left.Value == right.Value;

        /// <inheritdoc/>
        public static bool operator !=(BOOL left, BOOL right) => !(left == right);

        /// <inheritdoc/>
        public bool Equals(BOOL other) => Value == other.Value;

        /// <inheritdoc/>
        public override bool Equals(object obj) => obj is BOOL other && Equals(other);

        /// <inheritdoc/>
        public override int GetHashCode() => Value;
    }

    [global::System.Diagnostics.DebuggerDisplay("{" + nameof(Value) + "}")]
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.269+368685089b.RR")]
    internal readonly struct HRESULT : global::System.IEquatable<HRESULT>
    {
        internal readonly int Value;

        internal HRESULT(int value) => this.Value = value;

        internal static readonly HRESULT S_OK = (HRESULT)0;

        /// <inheritdoc/>
        public static implicit operator int(HRESULT value) => value.Value;

        /// <inheritdoc/>
        public static explicit operator HRESULT(int value) => new HRESULT(value);

        /// <inheritdoc/>
        public static bool operator ==(HRESULT left, HRESULT right) => left.Value == right.Value;

        /// <inheritdoc/>
        public static bool operator !=(HRESULT left, HRESULT right) => !(left == right);

        /// <inheritdoc/>
        public bool Equals(HRESULT other) => Value == other.Value;

        /// <inheritdoc/>
        public override bool Equals(object obj) => obj is HRESULT other && Equals(other);

        /// <inheritdoc/>
        public override int GetHashCode() => Value;

        internal bool Succeeded => Value >= 0;

        internal bool Failed => Value < 0;

        /// <inheritdoc cref="global::System.Runtime.InteropServices.Marshal.ThrowExceptionForHR(int, global::System.IntPtr)" />
        internal HRESULT ThrowOnFailure(global::System.IntPtr errorInfo = default)
        {
            global::System.Runtime.InteropServices.Marshal.ThrowExceptionForHR(this.Value, errorInfo);
            return this;
        }

        /// <inheritdoc/>
        public override string ToString() => string.Format(global::System.Globalization.CultureInfo.InvariantCulture, "0x{0:X8}", this.Value);
    }
}
