/*
 * Declares an attribute that marks an assembly, module, type or member as needing preview
 * features, with an optional message and link.
 */
using System;

namespace System.Runtime.Versioning
{
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Module | AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Interface | AttributeTargets.Delegate, Inherited = false)]
    internal sealed class RequiresPreviewFeaturesAttribute : Attribute
    {
        public string? Message { get; }
        /// <summary>
        /// Has a setter because no constructor takes it, so it can only be given as a named
        /// argument where the attribute is applied.
        /// </summary>
        public string? Url
        {
            get;
            set;
        }

        public RequiresPreviewFeaturesAttribute()
        {
        }

        public RequiresPreviewFeaturesAttribute(string? message)
        {
            Message = message;
        }
    }
}
