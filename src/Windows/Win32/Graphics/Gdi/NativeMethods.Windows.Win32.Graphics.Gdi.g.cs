namespace Windows.Win32.Graphics.Gdi
{
    /// <summary>Represents a handle to a GDI object.</summary>
    /// <remarks>
    /// <para>A GDI object can be any type defined by a <c>Handle*</c> GDI object. For example, a <c>HBITMAP</c> is a handle to a bitmap GDI object.</para>
    /// <para>
    /// This type is used in place of <c>HANDLE</c> to provide type-safe handling for GDI objects.
    /// </para>
    /// </remarks>
    [global::System.Diagnostics.DebuggerDisplay("{" + nameof(Value) + "}")]
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.269+368685089b.RR")]
    internal readonly unsafe struct HGDIOBJ : global::System.IEquatable<HGDIOBJ>
    {
        internal readonly void* Value;

        internal HGDIOBJ(void* value)
        {
            Value = value;
        }

        internal HGDIOBJ(global::System.IntPtr value) : this((void*)value)
        {
        }

        internal static HGDIOBJ Null => new HGDIOBJ((void*)0);

        internal bool IsNull => Value == (void*)0;

        /// <inheritdoc/>
        public static implicit operator void*(HGDIOBJ value) => value.Value;

        /// <inheritdoc/>
        public static explicit operator HGDIOBJ(void* value) => new HGDIOBJ(value);

        /// <inheritdoc/>
        public static bool operator ==(HGDIOBJ left, HGDIOBJ right) => left.Value == right.Value;

        /// <inheritdoc/>
        public static bool operator !=(HGDIOBJ left, HGDIOBJ right) => !(left == right);

        /// <inheritdoc/>

        public bool Equals(HGDIOBJ other) => Value == other.Value;

        /// <inheritdoc/>
        public override bool Equals(object obj) => obj is HGDIOBJ other && Equals(other);

        /// <inheritdoc/>
        public override int GetHashCode() => (int)Value;

        /// <inheritdoc/>
        public override string ToString() => $"0x{(nuint)Value:x}";

        /// <inheritdoc/>
        public static implicit operator global::System.IntPtr(HGDIOBJ value) => new global::System.IntPtr(value.Value);

        /// <inheritdoc/>
        public static explicit operator HGDIOBJ(global::System.IntPtr value) => new HGDIOBJ(value.ToPointer());

        /// <inheritdoc/>
        public static explicit operator HGDIOBJ(global::System.UIntPtr value) => new HGDIOBJ(value.ToPointer());
    }
}
