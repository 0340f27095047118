/*
 * Declares attributes that the C# compiler looks up by name to enable newer language features on a
 * framework that does not ship them. They are internal, so each assembly carries its own copy
 * without clashing with others. None of them has behavior: the constructors only store arguments,
 * which the compiler reads from or writes into metadata.
 */
using System;
using System.ComponentModel;

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Among applicable overloads, the compiler prefers the one with the higher Priority.
    /// </summary>
    [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
    internal sealed class OverloadResolutionPriorityAttribute : Attribute
    {
        public int Priority { get; }

        public OverloadResolutionPriorityAttribute(int priority)
        {
            Priority = priority;
        }
    }

    /// <summary>
    /// ParameterName names another parameter of the method. The compiler passes that argument's
    /// source text into the parameter marked with this attribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false, Inherited = false)]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    internal sealed class CallerArgumentExpressionAttribute : Attribute
    {
        public string ParameterName
        {
            get;
        }

        public CallerArgumentExpressionAttribute(string parameterName)
        {
            ParameterName = parameterName;
        }
    }

    /// <summary>
    /// Lets collection expressions build the marked type by calling the static method MethodName on
    /// BuilderType.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface, Inherited = false)]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    internal sealed class CollectionBuilderAttribute : Attribute
    {
        public Type BuilderType
        {
            get;
        }

        public string MethodName
        {
            get;
        }

        public CollectionBuilderAttribute(Type builderType, string methodName)
        {
            BuilderType = builderType;
            MethodName = methodName;
        }
    }

    /// <summary>
    /// A compiler that does not understand FeatureName must refuse to use the marked member unless
    /// IsOptional is set. The two constants are the feature names emitted for ref structs and
    /// required members.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = false)]
    internal sealed class CompilerFeatureRequiredAttribute : Attribute
    {
        public const string RefStructs = "RefStructs";
        public const string RequiredMembers = "RequiredMembers";

        public string FeatureName
        {
            get;
        }

        public bool IsOptional
        {
            get;
            set;
        }

        public CompilerFeatureRequiredAttribute(string featureName)
        {
            FeatureName = featureName;
        }
    }

    /// <summary>
    /// Lists the parameters whose values are passed to the interpolated string handler's
    /// constructor; an empty string stands for the receiver.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false, Inherited = false)]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    internal sealed class InterpolatedStringHandlerArgumentAttribute : Attribute
    {
        public string?[] Arguments
        {
            get;
        }

        public InterpolatedStringHandlerArgumentAttribute(string? argument)
        {
            Arguments = new string[1]
            {
                argument
            };
        }

        public InterpolatedStringHandlerArgumentAttribute(params string?[] arguments)
        {
            Arguments = arguments;
        }
    }

    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = false, Inherited = false)]
    internal sealed class InterpolatedStringHandlerAttribute : Attribute
    {
    }

    /// <summary>
    /// A marked method runs once when its module loads, before other code in the module.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }

    /// <summary>
    /// Marks a params parameter whose type is a collection other than an array.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [AttributeUsage(AttributeTargets.Parameter, Inherited = true, AllowMultiple = false)]
    internal sealed class ParamCollectionAttribute : Attribute
    {
    }

    /// <summary>
    /// Emitted on types and members declared with the required modifier.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
    internal sealed class RequiredMemberAttribute : Attribute
    {
    }

    /// <summary>
    /// Marks ref readonly parameters.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [AttributeUsage(AttributeTargets.Parameter, Inherited = false)]
    internal sealed class RequiresLocationAttribute : Attribute
    {
    }

    /// <summary>
    /// Tells the compiler to omit zero-initialization of locals; the compiler accepts it only when
    /// unsafe code is allowed.
    /// </summary>
    [AttributeUsage(AttributeTargets.Module | AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Event | AttributeTargets.Interface, Inherited = false)]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    internal sealed class SkipLocalsInitAttribute : Attribute
    {
    }
}
