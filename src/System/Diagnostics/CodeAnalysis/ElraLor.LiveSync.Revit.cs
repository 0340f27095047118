using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using ElraLor.LiveSync.Revit.Logging;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Microsoft.Extensions.Logging;
using ElraLor.LiveSync.Revit.LiveSync;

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

namespace System.Runtime.Versioning
{
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Module | AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Interface | AttributeTargets.Delegate, Inherited = false)]
    internal sealed class RequiresPreviewFeaturesAttribute : Attribute
    {
        public string? Message { get; }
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

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
    internal sealed class OverloadResolutionPriorityAttribute : Attribute
    {
        public int Priority { get; }

        public OverloadResolutionPriorityAttribute(int priority)
        {
            Priority = priority;
        }
    }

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

    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }

    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [AttributeUsage(AttributeTargets.Parameter, Inherited = true, AllowMultiple = false)]
    internal sealed class ParamCollectionAttribute : Attribute
    {
    }

    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
    internal sealed class RequiredMemberAttribute : Attribute
    {
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [AttributeUsage(AttributeTargets.Parameter, Inherited = false)]
    internal sealed class RequiresLocationAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Module | AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Event | AttributeTargets.Interface, Inherited = false)]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    internal sealed class SkipLocalsInitAttribute : Attribute
    {
    }
}

namespace System.Runtime.InteropServices
{
    /// <summary>
    ///     Provides a set of methods for working with efficient collections that do not have first class support by the framework.
    /// </summary>
    public static class CollectionsMarshal
    {
        /// <summary>
        ///     Get a <see cref="Span{T}"/> view over a <see cref="List{T}"/>'s data.
        ///     Items should not be added or removed from the <see cref="List{T}"/> while the <see cref="Span{T}"/> is in use.
        /// </summary>
        /// <typeparam name="T">The type of the elements in the list.</typeparam>
        /// <param name="list">The list to get the data view over.</param>
        /// <returns>A span view over the data in the list.</returns>
        /// <remarks>
        ///     Returns default when <paramref name="list"/> is null.
        /// </remarks>
        public static Span<T> AsSpan<T>(List<T>? list)
        {
            if (list is null)
            {
                return default;
            }

            return new Span<T>(ListInternals<T>.GetInternalArray(list), 0, list.Count);
        }

        private static class ListInternals<T>
        {
#pragma warning disable CA1810 // Initialize reference type static fields inline
            static ListInternals()
#pragma warning restore CA1810 // Initialize reference type static fields inline
            {
                const string InternalFieldName = "_items";

                FieldInfo fieldInfo = typeof(List<T>).GetField(InternalFieldName, BindingFlags.NonPublic | BindingFlags.Instance)
                    ?? throw new MissingFieldException(typeof(List<>).Name, InternalFieldName);

                var method = new DynamicMethod(InternalFieldName, MethodAttributes.Public | MethodAttributes.Static, CallingConventions.Standard, typeof(T[]), new Type[1] { typeof(List<T>) }, typeof(ListInternals<T>), true);

                ILGenerator generator = method.GetILGenerator();
                generator.Emit(OpCodes.Ldarg_0);
                generator.Emit(OpCodes.Ldfld, fieldInfo);
                generator.Emit(OpCodes.Ret);

                GetInternalArray = (Func<List<T>, T[]>)method.CreateDelegate(typeof(Func<List<T>, T[]>));
            }

            public static Func<List<T>, T[]> GetInternalArray { get; }
        }
    }
}

namespace ElraLor.LiveSync.Revit
{
    public static class ArrayWithValueEquality
    {
        public static ArrayWithValueEquality<T> Create<T>(ReadOnlySpan<T> values)
        {
            return new ArrayWithValueEquality<T>(values.ToArray());
        }
    }

    [CollectionBuilder(typeof(ArrayWithValueEquality), "Create")]
    public readonly struct ArrayWithValueEquality<T> : IEnumerable<T>, IEnumerable, IEquatable<ArrayWithValueEquality<T>>
    {
        private readonly T[] items;

        public ArrayWithValueEquality(T[] values)
        {
            items = values;
        }

        private T[] Values => items;

        public bool Equals(ArrayWithValueEquality<T> other)
        {
            return ArraysEqual(Values, other.Values);
        }

        public override bool Equals(object? obj)
        {
            if (obj is ArrayWithValueEquality<T> other)
            {
                return Equals(other);
            }

            return false;
        }

        public override int GetHashCode()
        {
            return ArrayHash(items);
        }

        public static bool operator ==(ArrayWithValueEquality<T> left, ArrayWithValueEquality<T> right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(ArrayWithValueEquality<T> left, ArrayWithValueEquality<T> right)
        {
            return !(left == right);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return ((IEnumerable<T>)items).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private static int ArrayHash(T[] a)
        {
            int num = 0;
            EqualityComparer<T> @default = EqualityComparer<T>.Default;
            foreach (T val in a)
            {
                int hashCode = ((val == null) ? 0 : @default.GetHashCode(val));
                num = num * 31 + hashCode;
            }

            return num;
        }

        private static bool ArraysEqual(T[] a, T[] b)
        {
            if (a == b)
            {
                return true;
            }

            if (a.Length != b.Length)
            {
                return false;
            }

            EqualityComparer<T> @default = EqualityComparer<T>.Default;
            for (int i = 0; i < a.Length; i++)
            {
                if (!@default.Equals(a[i], b[i]))
                {
                    return false;
                }
            }

            return true;
        }
    }
    public class DynamicRevitUiState
    {
        public LiveSyncState State { get; init; }
        public bool CameraSyncEnabled { get; init; }
        public bool CameraSyncAvailable { get; init; }

        public static DynamicRevitUiState Default { get; } = new()
        {
            State = LiveSyncState.Stop,
        };
    }

    public class EndPoints
    {
        public required string UrlLumionWww { get; init; }
        public required string UrlPluginSupport { get; init; }
        public required string UrlPluginDownload { get; init; }
        public required string UrlAxogramDownload { get; init; }

        public static EndPoints CreateAxogramEndpoints(RevitVersionInformation revitVersion, LumionVersionInformation lumionVersion)
        {
            var ga = GenerateGaTracker(revitVersion, lumionVersion);
            return new EndPoints {
                UrlLumionWww = "https://www.vendor.example/axogram" + ga,
                UrlPluginSupport = "https://www.vendor.example/axogram/support" + ga,
                UrlPluginDownload = "https://www.vendor.example/axogram/revit" + ga,
                UrlAxogramDownload = "https://www.vendor.example/axogram/revit" + ga
            };
        }

        public static EndPoints CreateLiveSyncEndpoints(RevitVersionInformation revitVersion, LumionVersionInformation lumionVersion)
        {
            var ga = GenerateGaTracker(revitVersion, lumionVersion);
            return new EndPoints {
                UrlLumionWww = "https://www.vendor.example" + ga,
                UrlPluginSupport = "https://www.vendor.example/support.html" + ga,
                UrlPluginDownload = "https://www.vendor.example/revit-exporters.html" + ga,
                UrlAxogramDownload = "https://www.vendor.example/axogram/revit" + ga
            };
        }

        private static string GenerateGaTracker(RevitVersionInformation revitVersion, LumionVersionInformation lumionVersion)
        {
            return "?utm_source=" + Uri.EscapeDataString(revitVersion.RevitVersion) +
                "&utm_medium=" + Uri.EscapeDataString(lumionVersion.AssemblyShortVersion) +
                "&utm_campaign=" + Uri.EscapeDataString("Revit LiveSync");
        }
    }

    public class IniFileParser
    {
        public Dictionary<string, Dictionary<string, string>> ReadIniFile(Stream stream)
        {
            using var reader = new StreamReader(stream);
            var result = new Dictionary<string, Dictionary<string, string>>();

            Dictionary<string, string>? currentSection = null;

            while (reader.ReadLine() is { } line)
            {
                if (string.IsNullOrWhiteSpace(line))
                {
                    continue;
                }

                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    var sectionName = line[1..^1];
                    if (!result.TryGetValue(sectionName, out currentSection))
                    {
                        currentSection = new();
                        result[sectionName] = currentSection;
                    }
                }
                else if (currentSection is not null)
                {
                    var parts = line.Split(["="], 2, StringSplitOptions.None);
                    if (parts.Length == 2)
                    {
                        currentSection[parts[0]] = parts[1];
                    }
                }
            }

            return result;
        }
    }
    public class EventLogger
    {
        private UIControlledApplication app;
        private ILogger<EventLogger> logger;
        private readonly bool hasConsoleColors;

        public EventLogger(UIControlledApplication application, ILogger<EventLogger> logger)
        {
            app = application;
            this.logger = logger;
            hasConsoleColors = ConsoleWindow.HasColorsEnabled();
        }

        public void StartLogging()
        {
            app.ApplicationClosing += (sender, args) =>
            {
                Log(FormatHeader(args));
            };

            app.ViewActivating += (sender, args) =>
            {
                Log(FormatHeader(args) + ": " + args.CurrentActiveView?.Name + " -> " + args.NewActiveView?.Name);
            };

            app.ViewActivated += (sender, args) =>
            {
                Log(FormatHeader(args) + ": " + args.PreviousActiveView?.Name + " -> " + args.CurrentActiveView?.Name);
            };

            app.ControlledApplication.ApplicationInitialized += (sender, args) =>
            {
                Log(FormatHeader(args));
            };

            app.ControlledApplication.DocumentCreating += (sender, args) =>
            {
                Log($"{FormatHeader(args)}: {args.DocumentType} {args.Template}");
            };

            app.ControlledApplication.DocumentCreated += (sender, args) =>
            {
                Log(FormatHeader(args) + ": " + args.Document.Title);
            };

            app.ControlledApplication.DocumentOpening += (sender, args) =>
            {
                Log($"{FormatHeader(args)}: {args.DocumentType} {args.PathName}");
            };

            app.ControlledApplication.DocumentOpened += (sender, args) =>
            {
                Log(FormatHeader(args) + ": " + args.Document.Title);
            };

            app.ControlledApplication.DocumentSaving += (sender, args) =>
            {
                Log(FormatHeader(args) + ": " + args.Document.Title);
            };

            app.ControlledApplication.DocumentSaved += (sender, args) =>
            {
                Log(FormatHeader(args) + ": " + args.Document.Title);
            };

            app.ControlledApplication.DocumentSavingAs += (sender, args) =>
            {
                Log(FormatHeader(args) + ": " + args.Document.Title + " -> " + args.PathName);
            };

            app.ControlledApplication.DocumentSavedAs += (sender, args) =>
            {
                Log(FormatHeader(args) + ": " + args.Document.Title + " " + args.OriginalPath + " -> " + args.Document.PathName);
            };

            app.ControlledApplication.DocumentClosing += (sender, args) =>
            {
                Log($"{FormatHeader(args)}: {args.DocumentId}, {args.Document.Title}");
            };

            app.ControlledApplication.DocumentClosed += (sender, args) =>
            {
                Log($"{FormatHeader(args)}: {args.DocumentId}");
            };

            app.ControlledApplication.DocumentSynchronizingWithCentral += (sender, args) =>
            {
                Log(FormatHeader(args) + ": " + args.Document.Title);
            };

            app.ControlledApplication.DocumentSynchronizedWithCentral += (sender, args) =>
            {
                Log(FormatHeader(args) + ": " + args.Document.Title);
            };

            app.ControlledApplication.DocumentReloadingLatest += (sender, args) =>
            {
                Log(FormatHeader(args) + ": " + args.Document.Title);
            };

            app.ControlledApplication.DocumentReloadedLatest += (sender, args) =>
            {
                Log(FormatHeader(args) + ": " + args.Document.Title);
            };

            app.ControlledApplication.DocumentChanged += (sender, args) =>
            {
                var document = args.GetDocument();

                var result = new StringBuilder();
                result.AppendLine($"{FormatHeader(args)}: {args.Operation} {document.Title}");

                foreach (var name in args.GetTransactionNames())
                {
                    result.AppendLine("  " + name);
                }

                foreach (var id in args.GetAddedElementIds())
                {
                    var element = document.GetElement(id);
                    result.AppendLine($"{Color(ConsoleColor.Green)}  + 0x{id.Value():X}{ColorReset}:{FormatRevit(element)}");
                }

                foreach (var id in args.GetModifiedElementIds())
                {
                    var element = document.GetElement(id);
                    result.AppendLine($"{Color(ConsoleColor.Yellow)}  * 0x{id.Value():X}{ColorReset}:{FormatRevit(element)}");
                }

                foreach (var id in args.GetDeletedElementIds())
                {
                    result.AppendLine($"{Color(ConsoleColor.Red)}  - 0x{id.Value():X}{ColorReset}:<null>");
                }

                // Reduce line end
                result.Length -= Environment.NewLine.Length;

                Log(result.ToString());
            };
        }

        private void Log(string str)
        {
            logger.LogTrace(str);
        }

        private string ColorReset => hasConsoleColors ? "\x1b[0m" : "";

        private string Color(ConsoleColor color, bool changeBackgroundColor = false)
        {
            if (!hasConsoleColors)
            {
                return "";
            }

            int code = (ColorCode(color) + (changeBackgroundColor ? 10 : 0)) ?? 0;
            return $"\x1b[{code}m";
        }

        private static int? ColorCode(ConsoleColor color)
        {
            return color switch {
                ConsoleColor.Black => 30,
                ConsoleColor.DarkRed => 31,
                ConsoleColor.DarkGreen => 32,
                ConsoleColor.DarkYellow => 33,
                ConsoleColor.DarkBlue => 34,
                ConsoleColor.DarkMagenta => 35,
                ConsoleColor.DarkCyan => 36,
                ConsoleColor.DarkGray => 90,

                ConsoleColor.Gray => 37,
                ConsoleColor.Red => 91,
                ConsoleColor.Green => 92,
                ConsoleColor.Yellow => 93,
                ConsoleColor.Blue => 94,
                ConsoleColor.Magenta => 95,
                ConsoleColor.Cyan => 96,
                ConsoleColor.White => 97,

                _ => default,
            };
        }

        internal static string FormatRevit(Element el)
        {
            return $"'{el.Name}' {el.GetType()} / typeId({el.GetTypeId()}), cat({el.Category?.Id.Value() ?? -1} / {el.Category?.Name ?? "void"})";
        }

        private string FormatResult(RevitAPIPostEventArgs args)
        {
            string result;
            switch (args.Status)
            {
            case RevitAPIEventStatus.Failed:
                result = " " + Color(ConsoleColor.Red) + "(failed)" + ColorReset;
                break;

            case RevitAPIEventStatus.Cancelled:
                result = " " + Color(ConsoleColor.Red) + "(cancelled)" + ColorReset;
                break;

            default:
                result = "";
                break;
            }

            return result;
        }

        private string FormatHeader(EventArgs args)
        {
            var name = args.GetType().Name.Replace(nameof(EventArgs), "");

            return args is RevitAPIPostEventArgs post ?
                (Color(ConsoleColor.White) + name + ColorReset + FormatResult(post)) :
                (Color(ConsoleColor.DarkGray) + name + ColorReset);
        }
    }
    public sealed class ExceptionLogger : IDisposable
    {
        private readonly static AsyncLocal<bool> isInsideLumionCode = new();
        private readonly static Guid lumionGuid = new("968c26fd-c5d2-49d0-af10-5106ff036cfa");
        private UIControlledApplication app;
        private ILogger<ExceptionLogger> logger;
        [ThreadStatic]
        private static bool inExceptionHandler;
        private readonly Thread mainThread;
        private bool isDisposed;

        public ExceptionLogger(UIControlledApplication app, ILogger<ExceptionLogger> logger)
        {
            this.app = app;
            this.logger = logger;

            mainThread = Thread.CurrentThread;
        }

        public static void SetInsideLumionCode()
        {
            isInsideLumionCode.Value = true;
        }

        public void StartLoggingExceptions()
        {
            AppDomain.CurrentDomain.FirstChanceException += OnFirstChanceException;
            AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
        }

        private void OnFirstChanceException(object? sender, FirstChanceExceptionEventArgs args)
        {
            if (inExceptionHandler)
            {
                Console.WriteLine($"nested Exception ({args.Exception.GetType()}) in FirstChanceException");
                return;
            }

            inExceptionHandler = true;
            try
            {
                if (Thread.CurrentThread == mainThread)
                {
                    // The exceptions caused by the WPF app in the UI thread should not be recorded, except for the main dispatcher errors
                    if (isDisposed || app.ActiveAddInId?.GetGUID() != lumionGuid)
                    {
                        return; 
                    }
                }
                else
                {
                    // The additional threads should log exceptions only from within the Lumion code as all LS logic is located there
                    if (!isInsideLumionCode.Value)
                    {
                        return; 
                    }
                }

                try
                {
                    logger.LogWarning(args.Exception, "FirstChanceException");
                }
                catch
                {
                    Console.WriteLine($"FirstChanceException: {args.Exception}");
                }
            }
            finally
            {
                inExceptionHandler = false;
            }
        }

        private void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            if (e.ExceptionObject is Exception ex)
            {
                logger.LogError(ex, "UnhandledException");
            }
            else
            {
                logger.LogError("UnhandledException {ExceptionObject}", e.ExceptionObject);
            }
        }

        public void Dispose()
        {
            isDisposed = true;
        }
    }
    public class LumionVersionInformation
    {
        public LumionVersionInformation()
        {
            var fileLocation = Assembly.GetExecutingAssembly().Location;
            AssemblyVersion = FileVersionInfo.GetVersionInfo(fileLocation).FileVersion;
            if (Version.TryParse(AssemblyVersion, out var v))
            {
                AssemblyShortVersion = $"{v.Major}.{v.Minor}.{v.Build}";
                AssemblyBuildVersion = $"{v.Major}.{v.Minor}.{v.Build}.{v.Revision}";
                // This has been made a string and not an int to be 
                // consistent with `AssemblyBuildVersion`
                AssemblyBuildName = $"{v.Revision}";
            }
            else
            {
                AssemblyShortVersion = AssemblyVersion;
                AssemblyBuildVersion = AssemblyVersion;
            }
        }
        public string AssemblyVersion { get; }
        public string AssemblyShortVersion { get; }
        public string AssemblyBuildVersion { get; }
        /// <summary>A standard Lumion build revision code.</summary>
        public string AssemblyBuildName { get; }
    }
}
