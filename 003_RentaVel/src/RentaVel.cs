/*
 * Runs a command-line front end to the Windows print system through System.Printing and WPF. Main
 * takes the first argument as a command and folds the remaining tokens into a case-insensitive
 * flag dictionary. It then dispatches to an Execute method, which reads flags by alias through
 * GetValue, calls PrinterManager, PrintEngine or CalibrationGenerator, and writes the result to
 * standard output as indented JSON. PrinterManager enumerates queues, turns a queue's hardware
 * flags into one status record through EvaluateStatus, and edits a PrintTicket in the native
 * dialog, saving it as XML. Queue lookup by name goes through ResolvePrintQueue, and no state is
 * shared across calls apart from the static JSON options.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Printing;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Windows.Controls;
using System.Windows.Media;

namespace RentaVel
{
    /// <summary>
    /// Each method that needs a print server creates its own LocalPrintServer, and the class holds
    /// no state between calls. Every healthy status result, whether for one printer or for the full
    /// list, comes from EvaluateStatus.
    /// </summary>
    public static class PrinterManager
    {
        /// <summary>
        /// Returns local and connected queues. Nearly every property read sits in its own try
        /// block, so one queue that cannot be read does not stop the enumeration. A queue whose
        /// status cannot be read still appears in the list, with HasError true and the exception
        /// message as its Description.
        /// </summary>
        public static List<PrinterSummary> ListPrinters()
        {
            var server = new LocalPrintServer();
            var types = new[] { EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Connections };
            string defaultName = string.Empty;
            try
            {
                // Reading the default queue can throw. When it does, defaultName stays empty, and
                // the guard in the IsDefault test then marks no queue as default.
                defaultName = server.DefaultPrintQueue?.FullName ?? string.Empty;
            }
            catch { }

            PrintQueueCollection queues;
            try
            {
                // If enumerating connections as well as local queues throws, the call is retried
                // with local queues only. A failure on the retry escapes to Main, which reports it
                // as JSON with exit code 2.
                queues = server.GetPrintQueues(types);
            }
            catch
            {
                queues = server.GetPrintQueues(new[] { EnumeratedPrintQueueTypes.Local });
            }

            var list = new List<PrinterSummary>();
            foreach (var q in queues)
            {
                string name = string.Empty;
                try
                {
                    // FullName is preferred, since for connected queues it carries the server
                    // prefix; Name is the fallback. A queue for which both reads fail or come back
                    // blank is skipped.
                    name = q.FullName;
                }
                catch
                {
                    try { name = q.Name; } catch { }
                }

                if (string.IsNullOrWhiteSpace(name))
                    continue;

                try
                {
                    // Refresh makes the flags read by EvaluateStatus current rather than the
                    // values cached when the collection was built.
                    q.Refresh();
                    var statusDetail = EvaluateStatus(q);
                    bool isDefault = !string.IsNullOrEmpty(defaultName) && string.Equals(name, defaultName, StringComparison.OrdinalIgnoreCase);

                    string serverName = string.Empty;
                    try
                    {
                        // Server names arrive as "\\SRV", and the backslashes are stripped so the
                        // value can be compared with Environment.MachineName.
                        serverName = (q.HostingPrintServer?.Name ?? string.Empty).TrimStart('\\');
                    }
                    catch { }

                    string portName = string.Empty;
                    try
                    {
                        portName = q.QueuePort?.Name ?? string.Empty;
                    }
                    catch { }

                    string driverName = string.Empty;
                    try
                    {
                        driverName = q.QueueDriver?.Name ?? string.Empty;
                    }
                    catch { }

                    // A queue counts as a network queue if its name or its port starts with the
                    // UNC prefix, or if its hosting server is neither this machine nor
                    // "localhost". For example, "\\srv\Label" is network, while a queue hosted on
                    // a server whose name equals the local machine name with a plain port is not.
                    bool isNetwork = name.StartsWith("\\\\")
                                     || portName.StartsWith("\\\\")
                                     || (!string.IsNullOrEmpty(serverName) && !string.Equals(serverName, Environment.MachineName, StringComparison.OrdinalIgnoreCase)
                                                                           && !string.Equals(serverName, "localhost", StringComparison.OrdinalIgnoreCase));

                    // Name and FullName both receive the resolved name, and Description repeats
                    // the status text.
                    list.Add(new PrinterSummary
                    {
                        Name = name,
                        FullName = name,
                        Status = statusDetail.StatusText,
                        IsDefault = isDefault,
                        DriverName = driverName,
                        PortName = portName,
                        IsNetwork = isNetwork,
                        IsOnline = statusDetail.IsOnline,
                        IsReady = statusDetail.IsReady,
                        HasError = statusDetail.HasError,
                        Description = statusDetail.StatusText
                    });
                }
                catch (Exception ex)
                {
                    // The values from the try block are out of scope here, so driver and port are
                    // read again. Network detection falls back to the UNC name test alone, since
                    // server data may be what failed.
                    bool isDefault = !string.IsNullOrEmpty(defaultName) && string.Equals(name, defaultName, StringComparison.OrdinalIgnoreCase);
                    string driverName = string.Empty;
                    try { driverName = q.QueueDriver?.Name ?? string.Empty; } catch { }
                    string portName = string.Empty;
                    try { portName = q.QueuePort?.Name ?? string.Empty; } catch { }
                    list.Add(new PrinterSummary
                    {
                        Name = name,
                        FullName = name,
                        Status = "Error reading status",
                        IsDefault = isDefault,
                        DriverName = driverName,
                        PortName = portName,
                        IsNetwork = name.StartsWith("\\\\"),
                        IsOnline = false,
                        IsReady = false,
                        HasError = true,
                        Description = ex.Message
                    });
                }
            }
            return list;
        }

        /// <summary>
        /// Returns an error record for a blank name, for a name that does not resolve, and for any
        /// failure during refresh or evaluation. Every error record sets HasError, IsOffline and
        /// IsNotAvailable and clears IsOnline, IsReady and HasToner, so callers can test a single
        /// flag. Exceptions thrown inside ResolvePrintQueue's enumeration are not caught here.
        /// </summary>
        public static PrinterStatusDetail GetPrinterStatus(string printerName)
        {
            if (string.IsNullOrWhiteSpace(printerName))
            {
                return new PrinterStatusDetail
                {
                    PrinterName = string.Empty,
                    IsOnline = false,
                    HasError = true,
                    StatusText = "Printer name is required",
                    IsReady = false,
                    IsNotAvailable = true,
                    IsOffline = true,
                    HasToner = false
                };
            }

            var server = new LocalPrintServer();
            var q = ResolvePrintQueue(server, printerName);
            if (q == null)
            {
                return new PrinterStatusDetail
                {
                    PrinterName = printerName,
                    IsOnline = false,
                    HasError = true,
                    StatusText = "Printer not found",
                    IsReady = false,
                    IsNotAvailable = true,
                    IsOffline = true,
                    HasToner = false
                };
            }

            try
            {
                q.Refresh();
                // A successful query produces exactly the same record shape that ListPrinters
                // summarizes.
                return EvaluateStatus(q);
            }
            catch (Exception ex)
            {
                return new PrinterStatusDetail
                {
                    PrinterName = q.FullName,
                    IsOnline = false,
                    HasError = true,
                    StatusText = "Status query failed: " + ex.Message,
                    IsReady = false,
                    IsNotAvailable = true,
                    IsOffline = true,
                    HasToner = false
                };
            }
        }

        /// <summary>
        /// Reads every queue property once into a local, then picks the status text by precedence.
        /// Any problem flag gives the comma-joined flag list; otherwise a paused queue gives
        /// "Paused"; otherwise queued jobs give "Printing"; otherwise the text is "Ready". For
        /// example, a queue that is offline with low toner gives "Offline, Ribbon/Toner Low",
        /// HasError true and IsReady false.
        /// </summary>
        public static PrinterStatusDetail EvaluateStatus(PrintQueue q)
        {
            bool hasPaperProblem = q.HasPaperProblem;
            bool isOutOfPaper = q.IsOutOfPaper;
            bool isPaperJammed = q.IsPaperJammed;
            bool hasToner = q.HasToner;
            bool isTonerLow = q.IsTonerLow;
            bool isDoorOpened = q.IsDoorOpened;
            bool isInError = q.IsInError;
            bool isNotAvailable = q.IsNotAvailable;
            bool isOffline = q.IsOffline;
            bool isOutOfMemory = q.IsOutOfMemory;
            bool isOutputBinFull = q.IsOutputBinFull;
            bool isPaused = q.IsPaused;
            bool needsUserIntervention = q.NeedUserIntervention;

            var flags = new List<string>();
            if (isOffline) flags.Add("Offline");
            if (isOutOfPaper) flags.Add("Out of Paper");
            if (hasPaperProblem) flags.Add("Paper Problem");
            if (isPaperJammed) flags.Add("Paper Jam");
            if (isDoorOpened) flags.Add("Door Open");
            // A queue that reports HasToner false is counted as a problem, so it sets HasError.
            if (!hasToner) flags.Add("Out of Ribbon/Toner");
            if (isTonerLow) flags.Add("Ribbon/Toner Low");
            if (isInError) flags.Add("In Error");
            if (isNotAvailable) flags.Add("Not Available");
            if (isOutOfMemory) flags.Add("Out of Memory");
            if (isOutputBinFull) flags.Add("Output Bin Full");
            if (needsUserIntervention) flags.Add("User Intervention Needed");

            // HasError depends only on the flag list, so any single flag among the twelve problem
            // conditions, not just IsInError, sets it. Paused is not in the list.
            bool hasError = flags.Count > 0;
            string statusText;
            if (hasError)
            {
                statusText = string.Join(", ", flags);
            }
            else if (isPaused)
            {
                statusText = "Paused";
            }
            else if (q.NumberOfJobs > 0)
            {
                statusText = "Printing";
            }
            else
            {
                statusText = "Ready";
            }

            // Offline and Not Available already put entries in the flag list, so readiness reduces
            // to having no flags and not being paused. A paused queue with no problems therefore
            // has HasError false and IsReady false.
            bool isReady = !hasError && !isPaused && !isOffline && !isNotAvailable;

            return new PrinterStatusDetail
            {
                PrinterName = q.FullName,
                IsOnline = !isOffline,
                HasError = hasError,
                StatusText = statusText,
                IsReady = isReady,
                HasPaperProblem = hasPaperProblem,
                IsOutOfPaper = isOutOfPaper,
                IsPaperJammed = isPaperJammed,
                HasToner = hasToner,
                IsTonerLow = isTonerLow,
                IsDoorOpened = isDoorOpened,
                IsInError = isInError,
                IsNotAvailable = isNotAvailable,
                IsOffline = isOffline,
                IsOutOfMemory = isOutOfMemory,
                IsOutputBinFull = isOutputBinFull,
                IsPaused = isPaused,
                NeedUserIntervention = needsUserIntervention
            };
        }

        /// <summary>
        /// Chooses the ticket path in this order: an explicit outputPath; otherwise settingsDir, or
        /// a per-user ApplicationData subfolder when settingsDir is blank, combined with a file
        /// name. printerNum 2 selects the second file, and any other value, including 0 or 3,
        /// selects the first. The method shows the native dialog and writes the ticket only when
        /// the user confirms.
        /// </summary>
        public static ConfigureResult ConfigurePrinter(int printerNum, string printerName, string settingsDir, string outputPath)
        {
            string ticketPath;
            if (!string.IsNullOrWhiteSpace(outputPath))
            {
                ticketPath = outputPath;
            }
            else
            {
                string dir = !string.IsNullOrWhiteSpace(settingsDir) ? settingsDir : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "com.dalrofen.app", "settings");
                string filename = printerNum == 2 ? "printer_settings_2.xml" : "printer_settings.xml";
                ticketPath = Path.Combine(dir, filename);
            }

            var dialog = new PrintDialog();
            var server = new LocalPrintServer();
            PrintQueue queue = null;
            if (!string.IsNullOrWhiteSpace(printerName))
            {
                // A non-blank name that cannot be resolved falls back to the default queue, so the
                // dialog may open on a different printer than the one requested.
                queue = ResolvePrintQueue(server, printerName);
            }
            if (queue == null)
                queue = server.DefaultPrintQueue;

            if (queue == null)
            {
                return new ConfigureResult { Success = false, PrinterName = printerName ?? string.Empty, TicketSaved = false, Error = "No print queue found or default printer unavailable" };
            }

            dialog.PrintQueue = queue;

            // A saved ticket is merged over the queue's user ticket, or over its default ticket,
            // and then validated. This lets the device adjust settings it cannot honour. A load or
            // merge failure is logged to stderr, which keeps stdout to the single JSON result, and
            // the dialog starts from the queue's own ticket instead.
            if (File.Exists(ticketPath))
            {
                try
                {
                    using (var fs = File.OpenRead(ticketPath))
                    {
                        var loadedTicket = new PrintTicket(fs);
                        var baseTicket = queue.UserPrintTicket ?? queue.DefaultPrintTicket ?? new PrintTicket();
                        var merged = queue.MergeAndValidatePrintTicket(baseTicket, loadedTicket);
                        dialog.PrintTicket = merged.ValidatedPrintTicket;
                    }
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("[Configure] Notice: existing ticket load failed, using default: " + ex.Message);
                    dialog.PrintTicket = queue.UserPrintTicket ?? queue.DefaultPrintTicket;
                }
            }
            else
            {
                dialog.PrintTicket = queue.UserPrintTicket ?? queue.DefaultPrintTicket;
            }

            // This zero-size, fully transparent, topmost window that does not appear in the
            // taskbar gives the process an active window while the modal dialog runs. The finally
            // block closes it even if ShowDialog throws.
            var owner = new System.Windows.Window
            {
                Width = 0,
                Height = 0,
                WindowStyle = System.Windows.WindowStyle.None,
                ShowInTaskbar = false,
                ShowActivated = true,
                Topmost = true,
                Opacity = 0,
                AllowsTransparency = true,
                Background = System.Windows.Media.Brushes.Transparent,
                WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen
            };

            bool? result;
            try
            {
                owner.Show();
                owner.Activate();
                result = dialog.ShowDialog();
            }
            finally
            {
                try
                {
                    owner.Close();
                }
                catch { }
            }

            // ShowDialog returns true only when the user confirms. A cancel returns Success false
            // with Error null, while a save failure sets Error, so callers can tell the two apart.
            if (result == true)
            {
                try
                {
                    // The directory is created first because the default settings folder may not
                    // exist yet. File.Create overwrites any earlier ticket at the same path.
                    string dirPath = Path.GetDirectoryName(ticketPath);
                    if (!string.IsNullOrWhiteSpace(dirPath))
                    {
                        Directory.CreateDirectory(dirPath);
                    }

                    using (var fs = File.Create(ticketPath))
                    {
                        dialog.PrintTicket.SaveTo(fs);
                    }
                    // PrinterName reports the queue the user picked in the dialog, which may
                    // differ from the queue that was requested.
                    return new ConfigureResult { Success = true, PrinterName = dialog.PrintQueue?.FullName ?? queue.FullName, TicketSaved = true };
                }
                catch (Exception ex)
                {
                    return new ConfigureResult { Success = false, PrinterName = dialog.PrintQueue?.FullName ?? queue.FullName, TicketSaved = false, Error = "Failed to save PrintTicket XML: " + ex.Message };
                }
            }
            else
            {
                return new ConfigureResult { Success = false, PrinterName = dialog.PrintQueue?.FullName ?? queue.FullName, TicketSaved = false, Error = null };
            }
        }

        /// <summary>
        /// A blank name returns the default queue, or null if reading it throws. Otherwise the
        /// method first tries a direct lookup. If that throws, it scans local and connected queues
        /// for a case-insensitive match on FullName or Name and returns null when none matches. For
        /// example, a connection passed as "\\srv\Label" can fail the direct lookup and still match
        /// a connected queue's FullName.
        /// </summary>
        public static PrintQueue ResolvePrintQueue(LocalPrintServer server, string printerName)
        {
            if (string.IsNullOrWhiteSpace(printerName))
            {
                try { return server.DefaultPrintQueue; } catch { return null; }
            }

            try
            {
                return server.GetPrintQueue(printerName);
            }
            catch { }

            var types = new[] { EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Connections };
            return server.GetPrintQueues(types).FirstOrDefault(q =>
                string.Equals(q.FullName, printerName, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(q.Name, printerName, StringComparison.OrdinalIgnoreCase)
            );
        }
    }

    public class Program
    {
        /// <summary>
        /// Shared by every command. Output is indented, and property names keep their declared
        /// casing.
        /// </summary>
        private static readonly JsonSerializerOptions JsonOpts = new JsonSerializerOptions { WriteIndented = true };

        /// <summary>
        /// The configure path builds WPF UI objects, which require a single-threaded apartment
        /// thread.
        /// </summary>
        [STAThread]
        public static int Main(string[] args)
        {
            // Running with no arguments prints the usage text and returns exit code 1.
            if (args == null || args.Length == 0)
            {
                PrintUsage();
                return 1;
            }

            // The command is lowercased, so "LIST" and "list" are the same. Flags are read
            // starting after the command token.
            string command = args[0].ToLowerInvariant();
            var parsed = ParseArguments(args, 1);

            try
            {
                switch (command)
                {
                    case "list":
                    case "enumerate":
                        return ExecuteList();

                    case "status":
                    case "health":
                        return ExecuteStatus(parsed);

                    case "configure":
                    case "dialog":
                        return ExecuteConfigure(parsed);

                    case "print":
                    case "spool":
                        return ExecutePrint(parsed);

                    case "test":
                    case "test-print":
                        return ExecuteTest(parsed);

                    case "help":
                    case "--help":
                    case "-h":
                        PrintUsage();
                        return 0;

                    default:
                        Console.Error.WriteLine("[RentaVel] Error: Unknown command '" + command + "'.");
                        PrintUsage();
                        return 1;
                }
            }
            catch (Exception ex)
            {
                // Any exception that escapes a command becomes a JSON object with the message and
                // stack trace, and exit code 2 separates it from the ordinary failure code 1.
                var errObj = new { success = false, command, error = ex.Message, stack = ex.StackTrace };
                Console.WriteLine(JsonSerializer.Serialize(errObj, JsonOpts));
                return 2;
            }
        }

        private static int ExecuteList()
        {
            var printers = PrinterManager.ListPrinters();
            Console.WriteLine(JsonSerializer.Serialize(printers, JsonOpts));
            return 0;
        }

        private static int ExecuteStatus(Dictionary<string, string> args)
        {
            // Aliases are tried in order, and the first one present wins.
            string printer = GetValue(args, "printer", "p", "printer-name", "name") ?? string.Empty;
            if (string.IsNullOrWhiteSpace(printer))
            {
                // A missing printer flag yields the same record shape as GetPrinterStatus errors,
                // with exit code 1.
                var errDet = new PrinterStatusDetail { PrinterName = string.Empty, IsOnline = false, HasError = true, StatusText = "Missing required flag: --printer <name>", IsReady = false, IsNotAvailable = true, IsOffline = true, HasToner = false };
                Console.WriteLine(JsonSerializer.Serialize(errDet, JsonOpts));
                return 1;
            }

            // Once a name is given, the exit code is 0 even when the printer is missing or faulty.
            // The printer's condition is carried only in the JSON fields.
            var status = PrinterManager.GetPrinterStatus(printer);
            Console.WriteLine(JsonSerializer.Serialize(status, JsonOpts));
            return 0;
        }

        private static int ExecuteConfigure(Dictionary<string, string> args)
        {
            int printerNum = 1;
            string numStr = GetValue(args, "printer-num", "printer-number", "num", "n");
            // An absent or non-numeric printer number leaves the default of 1.
            if (!string.IsNullOrWhiteSpace(numStr) && int.TryParse(numStr, out int parsedNum))
            {
                printerNum = parsedNum;
            }

            string printer = GetValue(args, "printer", "p", "printer-name", "name");
            string settingsDir = GetValue(args, "settings-dir", "settings-directory", "dir");
            string outputPath = GetValue(args, "output", "o", "ticket", "out");

            var result = PrinterManager.ConfigurePrinter(printerNum, printer, settingsDir, outputPath);
            Console.WriteLine(JsonSerializer.Serialize(result, JsonOpts));
            // Exit code 1 covers both a cancelled dialog and a failed save. The JSON Error field
            // tells them apart.
            return result.Success ? 0 : 1;
        }

        private static int ExecutePrint(Dictionary<string, string> args)
        {
            string filePath = GetValue(args, "file", "f", "image", "input");
            string printer = GetValue(args, "printer", "p", "printer-name", "name");

            // Both flags are required, and the error record echoes whatever values were supplied.
            if (string.IsNullOrWhiteSpace(filePath) || string.IsNullOrWhiteSpace(printer))
            {
                var err = new PrintResult { Success = false, PrinterName = printer ?? string.Empty, DocumentName = filePath ?? string.Empty, Error = "Both --file <path> and --printer <name> are required flags" };
                Console.WriteLine(JsonSerializer.Serialize(err, JsonOpts));
                return 1;
            }

            string ticket = GetValue(args, "ticket", "t", "settings");
            int copies = 1;
            // A missing, non-numeric, zero or negative copy count falls back to 1.
            if (int.TryParse(GetValue(args, "copies", "c"), out var c) && c > 0) copies = c;

            double scale = 100.0;
            // Numbers are parsed with the invariant culture, so a dot is always the decimal
            // separator whatever the system locale. Because NumberStyles.Any allows group
            // separators, "1,5" is read as 15.
            if (double.TryParse(GetValue(args, "scale", "s"), NumberStyles.Any, CultureInfo.InvariantCulture, out var s)) scale = s;

            double offX = 0;
            if (double.TryParse(GetValue(args, "offset-x", "ox", "x"), NumberStyles.Any, CultureInfo.InvariantCulture, out var ox)) offX = ox;

            double offY = 0;
            if (double.TryParse(GetValue(args, "offset-y", "oy", "y"), NumberStyles.Any, CultureInfo.InvariantCulture, out var oy)) offY = oy;

            double bleed = 0;
            if (double.TryParse(GetValue(args, "bleed", "b"), NumberStyles.Any, CultureInfo.InvariantCulture, out var bl)) bleed = bl;

            // The layout and split strings are passed on as given, with no check against the modes
            // listed in the usage text.
            string layout = GetValue(args, "layout", "l") ?? "fit";
            string split = GetValue(args, "split") ?? "none";
            string docName = GetValue(args, "doc-name", "document-name", "title");
            bool autoRotate = true;
            var autoRotateRaw = GetValue(args, "auto-rotate", "rotate");
            // bool.TryParse accepts only "true" or "false" in any case. A bare "--auto-rotate" is
            // stored by ParseArguments as "true", and any other value leaves the default.
            if (!string.IsNullOrWhiteSpace(autoRotateRaw) && bool.TryParse(autoRotateRaw, out var ar)) autoRotate = ar;

            bool waitForCompletion = false;
            var waitRaw = GetValue(args, "wait", "w");
            // A bare "--wait" likewise becomes "true" and turns waiting on.
            if (!string.IsNullOrWhiteSpace(waitRaw) && bool.TryParse(waitRaw, out var wr)) waitForCompletion = wr;

            int waitTimeoutSeconds = 180;
            var timeoutRaw = GetValue(args, "wait-timeout", "timeout");
            if (!string.IsNullOrWhiteSpace(timeoutRaw) && int.TryParse(timeoutRaw, out var to))
                waitTimeoutSeconds = Math.Clamp(to, 5, 600);

            var result = PrintEngine.PrintFile(filePath, printer, ticket, copies, scale, offX, offY, bleed, layout, split, docName, autoRotate, waitForCompletion, waitTimeoutSeconds);
            Console.WriteLine(JsonSerializer.Serialize(result, JsonOpts));
            return result.Success ? 0 : 1;
        }

        private static int ExecuteTest(Dictionary<string, string> args)
        {
            int printerNum = 1;
            string numStr = GetValue(args, "printer-num", "printer-number", "num", "n");
            // An absent or non-numeric printer number leaves the default of 1.
            if (!string.IsNullOrWhiteSpace(numStr) && int.TryParse(numStr, out var pn)) printerNum = pn;

            string printer = GetValue(args, "printer", "p", "printer-name", "name") ?? string.Empty;
            string outputFile = GetValue(args, "output", "o", "file", "out");
            string ticket = GetValue(args, "ticket", "t", "settings");

            double scale = 100.0;
            if (double.TryParse(GetValue(args, "scale", "s"), NumberStyles.Any, CultureInfo.InvariantCulture, out var s)) scale = s;

            double offX = 0;
            if (double.TryParse(GetValue(args, "offset-x", "ox", "x"), NumberStyles.Any, CultureInfo.InvariantCulture, out var ox)) offX = ox;

            double offY = 0;
            if (double.TryParse(GetValue(args, "offset-y", "oy", "y"), NumberStyles.Any, CultureInfo.InvariantCulture, out var oy)) offY = oy;

            double bleed = 0;
            if (double.TryParse(GetValue(args, "bleed", "b"), NumberStyles.Any, CultureInfo.InvariantCulture, out var bl)) bleed = bl;

            // Without an output path, the image goes to the temp folder, named with the printer
            // number and the local time to the second, so repeated runs do not overwrite each
            // other.
            if (string.IsNullOrWhiteSpace(outputFile))
            {
                outputFile = Path.Combine(Path.GetTempPath(), $"talteren_test_card_p{printerNum}_{DateTime.Now:yyyyMMdd_HHmmss}.png");
            }

            string path;
            try
            {
                // The generator returns the path actually written, and that path, not outputFile,
                // is what gets printed and reported.
                path = CalibrationGenerator.GenerateCalibrationImage(outputFile, printerNum, printer, scale, offX, offY, bleed);
            }
            catch (Exception ex)
            {
                // A generation failure reports the requested output path with exit code 1.
                var errObj = new TestResult { Success = false, PrinterName = printer, TestFile = outputFile, SpooledMs = 0, Error = "Calibration image generation failed: " + ex.Message };
                Console.WriteLine(JsonSerializer.Serialize(errObj, JsonOpts));
                return 1;
            }

            // Without a printer name the command only generates the image and reports success with
            // no spool time.
            if (string.IsNullOrWhiteSpace(printer))
            {
                var genObj = new TestResult { Success = true, PrinterName = string.Empty, TestFile = path, SpooledMs = 0 };
                Console.WriteLine(JsonSerializer.Serialize(genObj, JsonOpts));
                return 0;
            }

            // The test page is printed as one copy in fit layout with no split, no auto-rotation
            // and no waiting. The scale, offsets and bleed given on the command line are reused.
            var printResult = PrintEngine.PrintFile(path, printer, ticket, 1, scale, offX, offY, bleed, "fit", "none", $"Talteren Calibration Test - Printer #{printerNum}", false, false, 180);
            var testObj = new TestResult { Success = printResult.Success, PrinterName = printer, TestFile = path, SpooledMs = printResult.SpooledMs, Error = printResult.Error };
            Console.WriteLine(JsonSerializer.Serialize(testObj, JsonOpts));
            return testObj.Success ? 0 : 1;
        }

        /// <summary>
        /// Both "--key" and "-key" forms accept "key=value" or take the next token as the value.
        /// The next token is taken unless it starts with "-" and is not a number, so "--offset-x
        /// -2.5" gives "-2.5", while "--wait --printer X" stores wait as "true". Keys are
        /// case-insensitive, a repeated key keeps its last value, and tokens that do not follow a
        /// flag are ignored. "--name=" stores an empty string.
        /// </summary>
        private static Dictionary<string, string> ParseArguments(string[] args, int startIndex)
        {
            var dict = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (int i = startIndex; i < args.Length; i++)
            {
                string arg = args[i];
                if (arg.StartsWith("--"))
                {
                    string key = arg.Substring(2);
                    string val = null;
                    int eqIndex = key.IndexOf('=');
                    if (eqIndex >= 0)
                    {
                        val = key.Substring(eqIndex + 1);
                        key = key.Substring(0, eqIndex);
                    }
                    else if (i + 1 < args.Length && (!args[i + 1].StartsWith("-") || double.TryParse(args[i + 1], NumberStyles.Any, CultureInfo.InvariantCulture, out _)))
                    {
                        val = args[++i];
                    }
                    else
                    {
                        val = "true";
                    }
                    dict[key] = val;
                }
                else if (arg.StartsWith("-"))
                {
                    string key = arg.Substring(1);
                    string val = null;
                    int eqIndex = key.IndexOf('=');
                    if (eqIndex >= 0)
                    {
                        val = key.Substring(eqIndex + 1);
                        key = key.Substring(0, eqIndex);
                    }
                    else if (i + 1 < args.Length && (!args[i + 1].StartsWith("-") || double.TryParse(args[i + 1], NumberStyles.Any, CultureInfo.InvariantCulture, out _)))
                    {
                        val = args[++i];
                    }
                    else
                    {
                        val = "true";
                    }
                    dict[key] = val;
                }
            }
            return dict;
        }

        /// <summary>
        /// Returns the value of the first alias present, even if that value is empty, and returns
        /// null when no alias is present.
        /// </summary>
        private static string GetValue(Dictionary<string, string> dict, params string[] keys)
        {
            foreach (var k in keys)
            {
                if (dict.TryGetValue(k, out var v))
                    return v;
            }
            return null;
        }

        /// <summary>
        /// Usage goes to stdout. The unknown-command message that can precede it goes to stderr.
        /// </summary>
        private static void PrintUsage()
        {
            Console.WriteLine("RentaVel — High Performance Windows Direct Print Engine");
            Console.WriteLine("Usage: RentaVel <command> [options]");
            Console.WriteLine();
            Console.WriteLine("Commands:");
            Console.WriteLine("  list                                                  Enumerate local & network printers");
            Console.WriteLine("  status --printer \"<name>\"                             Check 13 hardware flags & instant health");
            Console.WriteLine("  configure --printer-num <1|2> --printer \"<name>\"      Open native PrintDialog and save PrintTicket XML");
            Console.WriteLine("  print --file \"<path>\" --printer \"<name>\" [options]    Silent WPF direct spool to printer");
            Console.WriteLine("  test --printer-num <1|2> --printer \"<name>\" [options] Render calibration grid & spool test page");
            Console.WriteLine();
            Console.WriteLine("Print Options:");
            Console.WriteLine("  --ticket \"<xml_path>\"     Path to PrintTicket XML delta");
            Console.WriteLine("  --copies <N>             Number of copies (default: 1)");
            Console.WriteLine("  --scale <float>          Scaling percentage (default: 100)");
            Console.WriteLine("  --offset-x <float>       Horizontal margin/offset in mm (default: 0)");
            Console.WriteLine("  --offset-y <float>       Vertical margin/offset in mm (default: 0)");
            Console.WriteLine("  --bleed <float>          Bleed expansion in mm (default: 0)");
            Console.WriteLine("  --layout \"<fit|fill|stretch>\" Layout scaling mode (default: fit)");
            Console.WriteLine("  --split \"<none|2-strip>\"  Split mode (default: none)");
            Console.WriteLine("  --doc-name \"<title>\"     Spooler document name");
            Console.WriteLine("  --auto-rotate <bool>     Auto-rotate 90° if aspect ratio differs (default: true)");
            Console.WriteLine("  --wait                   Wait until Windows Print Spooler finishes the job");
            Console.WriteLine("  --wait-timeout <sec>     Max wait seconds when --wait is enabled (5..600, default: 180)");
        }
    }
}
