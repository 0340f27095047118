/*
 * Writes a trace-level log message for each of a fixed set of Revit application and document
 * events once StartLogging has hooked them. Every message starts with a header built from the
 * event-args type name, coloured and, for post events, followed by a failed or cancelled marker.
 * Document changes add one line per transaction name and per added, modified or deleted element
 * id. ANSI colour escapes are inserted only when the console reported colour support at
 * construction; otherwise the colour helpers return empty strings.
 */
using System;
using System.Text;
using ElraLor.LiveSync.Revit.Logging;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Microsoft.Extensions.Logging;

namespace ElraLor.LiveSync.Revit
{
    public class EventLogger
    {
        private UIControlledApplication app;
        private ILogger<EventLogger> logger;
        /// <summary>
        /// Read once in the constructor, so later changes to the console's colour support are not
        /// picked up.
        /// </summary>
        private readonly bool hasConsoleColors;

        public EventLogger(UIControlledApplication application, ILogger<EventLogger> logger)
        {
            app = application;
            this.logger = logger;
            hasConsoleColors = ConsoleWindow.HasColorsEnabled();
        }

        /// <summary>
        /// Each call subscribes another set of anonymous handlers and nothing here removes them, so
        /// it must run once per application or every event is logged repeatedly.
        /// </summary>
        public void StartLogging()
        {
            app.ApplicationClosing += (sender, args) =>
            {
                Log(FormatHeader(args));
            };

            app.ViewActivating += (sender, args) =>
            {
                // Either view can be null; the null-conditional then yields null, which string
                // concatenation prints as an empty name.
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
                // Element lookups below resolve ids against this document after the change has
                // been applied.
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
                    // Ids print in hexadecimal, e.g. an id of 255 gives "+ 0xFF"; green marks
                    // added, yellow modified and red deleted elements.
                    result.AppendLine($"{Color(ConsoleColor.Green)}  + 0x{id.Value():X}{ColorReset}:{FormatRevit(element)}");
                }

                foreach (var id in args.GetModifiedElementIds())
                {
                    var element = document.GetElement(id);
                    result.AppendLine($"{Color(ConsoleColor.Yellow)}  * 0x{id.Value():X}{ColorReset}:{FormatRevit(element)}");
                }

                // Deleted elements can no longer be looked up in the document, so only their ids
                // are printed.
                foreach (var id in args.GetDeletedElementIds())
                {
                    result.AppendLine($"{Color(ConsoleColor.Red)}  - 0x{id.Value():X}{ColorReset}:<null>");
                }

                // Reduce line end
                result.Length -= Environment.NewLine.Length;

                // The header line is always appended, so trimming the final newline cannot make
                // the length negative even when a change lists no transactions or ids.
                Log(result.ToString());
            };
        }

        /// <summary>
        /// Everything goes out at Trace level, so nothing appears unless the logger's minimum level
        /// allows Trace.
        /// </summary>
        private void Log(string message)
        {
            logger.LogTrace(message);
        }

        /// <summary>
        /// ESC[0m is the ANSI reset that ends a coloured run.
        /// </summary>
        private string ColorReset => hasConsoleColors ? "\x1b[0m" : "";

        private string Color(ConsoleColor color, bool changeBackgroundColor = false)
        {
            if (!hasConsoleColors)
            {
                return "";
            }

            // Background codes are the foreground code plus 10, e.g. Red 91 gives 101. A colour
            // missing from the table maps to null, the sum stays null, and ?? turns it into 0,
            // which emits the reset sequence instead.
            int code = (ColorCode(color) + (changeBackgroundColor ? 10 : 0)) ?? 0;
            return $"\x1b[{code}m";
        }

        /// <summary>
        /// Dark colours use the 30–36 range and bright ones 91–97; Gray takes 37 and DarkGray the
        /// bright-black 90.
        /// </summary>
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

        /// <summary>
        /// Category may be null, so its id falls back to -1 and its name to "void"; the element
        /// itself must not be null.
        /// </summary>
        internal static string FormatRevit(Element el)
        {
            return $"'{el.Name}' {el.GetType()} / typeId({el.GetTypeId()}), cat({el.Category?.Id.Value() ?? -1} / {el.Category?.Name ?? "void"})";
        }

        /// <summary>
        /// Only Failed and Cancelled produce text, in red with a leading space; any other status
        /// gives an empty string, so successful events show nothing after the name.
        /// </summary>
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

        /// <summary>
        /// The type name loses its EventArgs suffix, e.g. DocumentSavedEventArgs becomes
        /// DocumentSaved. Post-event args are drawn white and get the status marker, all other args
        /// dark gray.
        /// </summary>
        private string FormatHeader(EventArgs args)
        {
            var name = args.GetType().Name.Replace(nameof(EventArgs), "");

            return args is RevitAPIPostEventArgs post ?
                (Color(ConsoleColor.White) + name + ColorReset + FormatResult(post)) :
                (Color(ConsoleColor.DarkGray) + name + ColorReset);
        }
    }
}
