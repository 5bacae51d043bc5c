/*
 * Prints one image file to a named Windows print queue through WPF and can optionally wait for the
 * spooler to finish the job. PrintFile resolves the queue and builds a print ticket, merging in a
 * ticket file if one is given. It then reads the printable area, loads the image, may rotate it to
 * match the page orientation, applies scale, offset and bleed, lays it into a Grid and sends that
 * Grid with PrintVisual. When waiting is requested, it first checks printer status with
 * GetBlockingPrinterError and records the existing job IDs with SnapshotJobIds.
 * WaitForJobCompletion then polls the queue every 400 ms to find the new job and decide its
 * outcome. Failures inside the print path are returned as a PrintResult with Success false rather
 * than thrown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Printing;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;

namespace RentaVel;

/// <summary>
/// Stateless helper; every call builds its own print server, dialog, visual and stopwatches, so
/// calls share no state.
/// </summary>
public static class PrintEngine
{
    /// <summary>
    /// Converts millimetres to WPF device-independent units of 1/96 inch: 1 mm is 96 / 25.4 ≈ 3.78
    /// units, so a 5 mm offset becomes about 18.9 units.
    /// </summary>
    public const double MmToWpfPoints = 96.0 / 25.4;

    /// <summary>
    /// Scale is a percentage, offsets and bleed are in millimetres, layoutMode picks fit, fill or
    /// stretch, and splitMode "2-strip" prints the image twice side by side. The wait timeout is
    /// clamped to 5–600 s later in WaitForJobCompletion.
    /// </summary>
    public static PrintResult PrintFile(
        string filePath,
        string printerName,
        string? ticketPath = null,
        int copies = 1,
        double scale = 100,
        double offsetX = 0,
        double offsetY = 0,
        double bleed = 0,
        string layoutMode = "fit",
        string splitMode = "none",
        string? documentName = null,
        bool autoRotate = true,
        bool waitForCompletion = false,
        int waitTimeoutSeconds = 180)
    {
        // A missing file returns before the stopwatch starts, so no timings are set, and the
        // fallback document name here is the bare file name rather than the prefixed name used
        // below.
        if (!File.Exists(filePath))
        {
            return new PrintResult
            {
                Success = false,
                PrinterName = printerName,
                DocumentName = documentName ?? Path.GetFileName(filePath),
                Error = $"File not found: {filePath}"
            };
        }

        // One stopwatch covers the whole call; SpooledMs and PrintTimeMs are both read from it at
        // different points.
        var sw = System.Diagnostics.Stopwatch.StartNew();
        // docName is both the spooler job title and the main key WaitForJobCompletion uses to find
        // the job again, so it should be distinct from other jobs in the queue.
        var docName = !string.IsNullOrWhiteSpace(documentName)
            ? documentName
            : $"Talteren Print - {Path.GetFileName(filePath)}";

        try
        {
            // A null queue means the name could not be resolved, and no printing is attempted.
            var queue = PrinterManager.ResolvePrintQueue(new LocalPrintServer(), printerName);
            if (queue is null)
            {
                return new PrintResult
                {
                    Success = false,
                    PrinterName = printerName,
                    DocumentName = docName,
                    Error = $"Printer not found: {printerName}"
                };
            }

            var dialog = new System.Windows.Controls.PrintDialog
            {
                PrintQueue = queue
            };

            // The base ticket is the user ticket if present, otherwise the queue default,
            // otherwise an empty ticket.
            var printTicket = queue.UserPrintTicket ?? queue.DefaultPrintTicket ?? new PrintTicket();

            // A ticket path that does not exist is ignored silently, and the base ticket is used.
            if (ticketPath is not null && File.Exists(ticketPath))
            {
                try
                {
                    using var stream = File.OpenRead(ticketPath);
                    var ticketFromFile = new PrintTicket(stream);
                    // The file's settings are validated against the queue's capabilities, and the
                    // validated result becomes the dialog ticket. Settings the queue cannot honour
                    // are adjusted here rather than failing later.
                    var merge = queue.MergeAndValidatePrintTicket(printTicket, ticketFromFile);
                    dialog.PrintTicket = merge.ValidatedPrintTicket;
                }
                catch (Exception ticketEx)
                {
                    // A broken ticket file downgrades to a warning on stderr instead of aborting
                    // the print.
                    Console.Error.WriteLine($"[PrintEngine] Warning: PrintTicket merge failed ({ticketEx.Message}), using base ticket");
                    dialog.PrintTicket = printTicket;
                }
            }
            else
            {
                dialog.PrintTicket = printTicket;
            }

            // Zero or negative copies leave the ticket's own copy count unchanged.
            if (copies > 0)
            {
                dialog.PrintTicket.CopyCount = copies;
            }

            // The imageable area is reported in the same 1/96-inch units as the ticket, with the
            // origin giving the unprintable margin at the top-left of the page.
            double printableWidth = 0, printableHeight = 0, originX = 0, originY = 0;
            try
            {
                // Capabilities are queried for the final ticket, so the media size chosen by the
                // ticket file affects the printable area.
                var caps = queue.GetPrintCapabilities(dialog.PrintTicket);
                if (caps.PageImageableArea is not null)
                {
                    printableWidth = caps.PageImageableArea.ExtentWidth;
                    printableHeight = caps.PageImageableArea.ExtentHeight;
                    originX = caps.PageImageableArea.OriginWidth;
                    originY = caps.PageImageableArea.OriginHeight;
                }
            }
            catch (Exception capEx)
            {
                // A capabilities failure is only logged; the zero width and height left behind
                // trigger the fallback below.
                Console.Error.WriteLine($"[PrintEngine] Warning: GetPrintCapabilities exception: {capEx.Message}");
            }

            // When no usable imageable area was found, the full media size from the ticket is
            // used. If that is unknown too, a fixed 384 by 576 unit area is used.
            if (printableWidth <= 0 || printableHeight <= 0)
            {
                if (dialog.PrintTicket.PageMediaSize is { Width: not null, Height: not null })
                {
                    printableWidth = dialog.PrintTicket.PageMediaSize.Width!.Value;
                    printableHeight = dialog.PrintTicket.PageMediaSize.Height!.Value;
                }
                else
                {
                    printableWidth = 384;
                    printableHeight = 576;
                }
            }

            // OnLoad caching decodes the whole stream during EndInit, which lets the file stream
            // close at the end of the using block. Without it the bitmap would read lazily from a
            // closed stream.
            var bitmap = new BitmapImage();
            using (var stream = File.OpenRead(filePath))
            {
                bitmap.BeginInit();
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.StreamSource = stream;
                bitmap.EndInit();
            }
            // Freezing makes the bitmap immutable, so it can be shared by the rotated bitmap and
            // by several Image elements.
            bitmap.Freeze();

            ImageSource imageSource = bitmap;
            // Orientation is compared by aspect ratio. For example, a 1200×800 image (1.5,
            // landscape) on a 384×576 area (0.67, portrait) differs, so it is rotated. A square
            // image (1.0) counts as portrait.
            var printableAspect = printableWidth / printableHeight;
            var imageAspect = (double)bitmap.PixelWidth / bitmap.PixelHeight;
            
            if (autoRotate && (imageAspect > 1) != (printableAspect > 1))
            {
                var rotatedBitmap = new TransformedBitmap();
                rotatedBitmap.BeginInit();
                rotatedBitmap.Source = bitmap;
                // A positive angle in WPF rotates clockwise, so a landscape image is turned a
                // quarter turn clockwise onto a portrait page.
                rotatedBitmap.Transform = new RotateTransform(90);
                rotatedBitmap.EndInit();
                rotatedBitmap.Freeze();
                imageSource = rotatedBitmap;
            }

            // The group is built once and only attached to the images if at least one transform
            // was added to it.
            var transformGroup = new TransformGroup();

            // Apply centered scaling: 100 is 1.0x
            if (Math.Abs(scale - 100.0) > 0.001 && scale > 0)
            {
                // For example, scale 150 gives a factor of 1.5. A value of 100 (within 0.001) or
                // anything zero or below adds no scale transform. Because RenderTransformOrigin is
                // 0.5, 0.5, the scaling is centred on the image.
                var scaleFactor = scale / 100.0;
                transformGroup.Children.Add(new ScaleTransform(scaleFactor, scaleFactor));
            }

            // For example, offsetX 2 mm moves the image about 7.56 units right. A positive Y moves
            // it down, because the WPF Y axis points downward.
            var offsetXPoints = offsetX * MmToWpfPoints;
            var offsetYPoints = offsetY * MmToWpfPoints;
            if (Math.Abs(offsetXPoints) > 0.001 || Math.Abs(offsetYPoints) > 0.001)
            {
                transformGroup.Children.Add(new TranslateTransform(offsetXPoints, offsetYPoints));
            }

            // Bleed enlarges the layout box by the bleed on every side and moves the origin up and
            // left by the same amount. For example, a 3 mm bleed adds about 11.34 units per side,
            // so the width grows by about 22.68 units.
            var bleedPoints = bleed * MmToWpfPoints;
            printableWidth += bleedPoints * 2;
            printableHeight += bleedPoints * 2;
            originX -= bleedPoints;
            originY -= bleedPoints;

            // Matching is case-insensitive, and any unknown value falls back to Uniform.
            // UniformToFill keeps the aspect ratio and crops; Fill distorts the image to the box.
            var stretchMode = layoutMode.ToLowerInvariant() switch
            {
                "fill" => Stretch.UniformToFill,
                "stretch" => Stretch.Fill,
                _ => Stretch.Uniform // fit is default
            };

            // The Grid is the whole printed visual; its size is the printable area plus bleed, and
            // ClipToBounds crops anything that fill mode or transforms push outside it.
            var root = new Grid
            {
                Width = printableWidth,
                Height = printableHeight,
                Margin = new Thickness(0),
                ClipToBounds = true
            };

            // 2-strip uses two equal star columns, so each copy of the image gets half the width
            // and the stretch mode is applied inside each column separately.
            if (splitMode.Equals("2-strip", StringComparison.OrdinalIgnoreCase))
            {
                root.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                root.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                // Both images use the same source and the same transform group instance.
                var image1 = new System.Windows.Controls.Image
                {
                    Source = imageSource,
                    Stretch = stretchMode,
                    RenderTransform = transformGroup.Children.Count > 0 ? transformGroup : null,
                    RenderTransformOrigin = new System.Windows.Point(0.5, 0.5),
                    ClipToBounds = true
                };
                var image2 = new System.Windows.Controls.Image
                {
                    Source = imageSource,
                    Stretch = stretchMode,
                    RenderTransform = transformGroup.Children.Count > 0 ? transformGroup : null,
                    RenderTransformOrigin = new System.Windows.Point(0.5, 0.5),
                    ClipToBounds = true
                };

                // Column indexes 0 and 1 match the two column definitions added above; without
                // them both images would stack in column 0.
                Grid.SetColumn(image1, 0);
                Grid.SetColumn(image2, 1);
                root.Children.Add(image1);
                root.Children.Add(image2);
            }
            else
            {
                // Outside 2-strip mode, any splitMode value gives a single image filling the whole
                // Grid.
                var image = new System.Windows.Controls.Image
                {
                    Source = imageSource,
                    Stretch = stretchMode,
                    RenderTransform = transformGroup.Children.Count > 0 ? transformGroup : null,
                    RenderTransformOrigin = new System.Windows.Point(0.5, 0.5),
                    ClipToBounds = true
                };
                root.Children.Add(image);
            }

            // The Grid is never hosted in a window, so without this explicit Measure, Arrange and
            // UpdateLayout it would have no arranged size and nothing would be laid out for
            // PrintVisual.
            var size = new System.Windows.Size(printableWidth, printableHeight);
            root.Measure(size);
            // Arranging at the imageable origin places the content at the printable area's offset
            // on the page; with bleed, that origin has been moved up and left past the margin.
            root.Arrange(new Rect(new System.Windows.Point(originX, originY), size));
            root.UpdateLayout();

            // The queue used for printing and reporting is the dialog's queue, or the resolved
            // queue if the dialog has none.
            var activeQueue = dialog.PrintQueue ?? queue;

            // Snapshot existing job IDs BEFORE PrintVisual so we can detect new ones
            HashSet<int>? existingJobIds = null;
            // Status checks and job snapshots only happen in wait mode; fire-and-forget printing
            // skips both.
            if (waitForCompletion)
            {
                // Pre-flight: refuse to enqueue if the printer is in an error state
                // (paper out, offline, jam, cover open). Otherwise the host has to
                // burn the full timeout before a real error surfaces.
                var preflightError = GetBlockingPrinterError(activeQueue);
                if (!string.IsNullOrWhiteSpace(preflightError))
                {
                    sw.Stop();
                    return new PrintResult
                    {
                        Success = false,
                        SpooledMs = 0,
                        PrintTimeMs = sw.ElapsedMilliseconds,
                        Waited = true,
                        FinalStatus = "printer_error",
                        DocumentName = docName,
                        PrinterName = activeQueue.FullName,
                        Error = $"Printer error before print: {preflightError}"
                    };
                }
                // The snapshot must be taken before PrintVisual, so that any job ID missing from
                // it afterwards is a candidate for the job just submitted.
                existingJobIds = SnapshotJobIds(activeQueue);
            }

            // The elapsed time right after PrintVisual returns is recorded as the spool time for
            // the waiting path.
            dialog.PrintVisual(root, docName);
            long spooledMs = sw.ElapsedMilliseconds;

            // In this mode Success only means the visual was handed to the spooler, not that the
            // page came out.
            if (!waitForCompletion)
            {
                sw.Stop();
                return new PrintResult
                {
                    Success = true,
                    SpooledMs = sw.ElapsedMilliseconds,
                    DocumentName = docName,
                    PrinterName = activeQueue.FullName
                };
            }

            // existingJobIds is always set when waiting; the empty-set fallback only satisfies the
            // nullable type.
            return WaitForJobCompletion(activeQueue, docName, existingJobIds ?? new HashSet<int>(),
                waitTimeoutSeconds, spooledMs, sw);
        }
        catch (Exception ex)
        {
            // The catch reports the requested printer name, not the queue's full name, because the
            // queue may not have been resolved when the exception occurred.
            sw.Stop();
            return new PrintResult
            {
                Success = false,
                SpooledMs = sw.ElapsedMilliseconds,
                PrintTimeMs = waitForCompletion ? sw.ElapsedMilliseconds : null,
                Waited = waitForCompletion ? true : null,
                FinalStatus = waitForCompletion ? "failed" : null,
                DocumentName = docName,
                PrinterName = printerName,
                Error = $"Print failed: {ex.Message}"
            };
        }
    }

    /// <summary>
    /// Returns a comma-joined list of printer-level problems, or null when there are none. Any
    /// exception while reading status also gives null, so a status read failure never blocks
    /// printing. Callers inside the poll loop pass refresh false because the loop has already
    /// refreshed the queue.
    /// </summary>
    private static string? GetBlockingPrinterError(PrintQueue queue, bool refresh = true)
    {
        try
        {
            if (refresh) queue.Refresh();
            var errors = new List<string>();
            if (queue.IsOffline) errors.Add("Printer is Offline");
            if (queue.IsNotAvailable) errors.Add("Printer is Not Available");
            if (queue.IsPaused) errors.Add("Printer is Paused");
            if (queue.IsPaperJammed) errors.Add("Paper Jam");
            if (queue.IsOutOfPaper) errors.Add("Out of Paper");
            if (queue.HasPaperProblem) errors.Add("Paper Problem");
            if (queue.IsDoorOpened) errors.Add("Door Open");
            // A false HasToner is reported as a consumable problem alongside the other conditions.
            if (!queue.HasToner) errors.Add("Out of Ribbon/Toner");
            if (queue.NeedUserIntervention) errors.Add("User Intervention Needed");
            if (queue.IsInError) errors.Add("Printer In Error");
            // For example, an offline and paused printer yields "Printer is Offline, Printer is
            // Paused"; the poll loop later splits on the same ", " separator.
            return errors.Count > 0 ? string.Join(", ", errors.Distinct()) : null;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Collects the IDs of every job currently in the queue. Errors are swallowed, so the set may
    /// be partial or empty. With an empty set, every job seen after printing counts as new.
    /// </summary>
    private static HashSet<int> SnapshotJobIds(PrintQueue queue)
    {
        var ids = new HashSet<int>();
        var jobs = new List<PrintSystemJobInfo>();
        PrintJobInfoCollection? snapshot = null;
        try
        {
            snapshot = queue.GetPrintJobInfoCollection();
            foreach (PrintSystemJobInfo job in snapshot)
            {
                jobs.Add(job);
                ids.Add(job.JobIdentifier);
            }
        }
        catch { }
        finally
        {
            // Job info objects and the collection are disposed in all cases, including when the
            // enumeration fails partway through.
            foreach (var job in jobs)
            {
                try { job.Dispose(); } catch { }
            }
            if (snapshot is not null)
            {
                try { snapshot.Dispose(); } catch { }
            }
        }
        return ids;
    }

    /// <summary>
    /// True when either string contains the other, ignoring case. For example, "photo.png" and
    /// "Prefix - photo.png" match because the second contains the first. A blank value on either
    /// side never matches.
    /// </summary>
    private static bool MatchesSubstring(string? candidate, string target) =>
        !string.IsNullOrWhiteSpace(candidate)
            && !string.IsNullOrWhiteSpace(target)
            && (candidate.Contains(target, StringComparison.OrdinalIgnoreCase)
                || target.Contains(candidate, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Polls the queue until the job finishes, fails, is cancelled or times out. The first phase
    /// identifies the new job by ID, and the second phase follows that ID and classifies its state.
    /// Every exit returns a PrintResult with Waited true.
    /// </summary>
    private static PrintResult WaitForJobCompletion(
        PrintQueue queue,
        string docName,
        HashSet<int> existingJobIds,
        int waitTimeoutSeconds,
        long spooledMs,
        System.Diagnostics.Stopwatch sw)
    {
        // For example, 2 becomes 5 s and 1000 becomes 600 s. The default of 180 s gives a
        // timeoutMs of 180000.
        var timeoutSeconds = Math.Clamp(waitTimeoutSeconds, 5, 600);
        var timeoutMs = timeoutSeconds * 1000L;
        // tracked holds the most recent job info seen, and it is only used to report status and
        // cancel on timeout.
        PrintSystemJobInfo? tracked = null;
        int? trackedJobId = null;

        // These flags only ever change from false to true, so they record whether the state was
        // reached at any poll, not the current state.
        bool everSawPrinting = false;
        bool everSawPrinted = false;  // job reached Printed or Completed
        bool cancelledByUs = false;

        string? errorReason = null;
        // errorWatch measures how long an error has been seen without a break; it is reset
        // whenever a poll shows no error.
        Stopwatch? errorWatch = null;

        // stopWatch times only the wait for the timeout, while sw keeps timing the whole call for
        // PrintTimeMs.
        var stopWatch = Stopwatch.StartNew();
        var printerName = queue.FullName;

        while (true)
        {
            var jobList = new List<PrintSystemJobInfo>();
            PrintJobInfoCollection? snapshot = null;
            try
            {
                // Force re-read of printer state (paper out, offline, jam, etc.)
                // so we don't keep using a stale cached snapshot in a retry loop.
                try { queue.Refresh(); } catch { }
                // A fresh collection is read on every poll and disposed in the finally block
                // below.
                snapshot = queue.GetPrintJobInfoCollection();
                foreach (PrintSystemJobInfo job in snapshot)
                {
                    jobList.Add(job);
                }

                // Phase 1: locate the job we just submitted, but bail out fast
                // if it never appears in the spooler queue within ~1.6s.
                if (!trackedJobId.HasValue)
                {
                    // Candidates are jobs whose ID was absent from the pre-print snapshot; older
                    // jobs are never considered.
                    var newJobs = jobList
                        .Where(j => !existingJobIds.Contains(j.JobIdentifier))
                        .ToList();

                    // The first match tried is an exact name, and the highest ID among matches is
                    // taken as the most recent job.
                    var matchedJob = newJobs
                        .Where(j => string.Equals(j.Name, docName, StringComparison.OrdinalIgnoreCase)
                                 || string.Equals(j.JobName, docName, StringComparison.OrdinalIgnoreCase))
                        .OrderByDescending(j => j.JobIdentifier)
                        .FirstOrDefault();

                    // If no exact name matches, a substring match in either direction is tried, in
                    // case the spooler decorates the job title.
                    matchedJob ??= newJobs
                        .Where(j => MatchesSubstring(j.Name, docName) || MatchesSubstring(j.JobName, docName))
                        .OrderByDescending(j => j.JobIdentifier)
                        .FirstOrDefault();

                    // The last fallback is any new job submitted by the current Windows user.
                    matchedJob ??= newJobs
                        .Where(j => string.Equals(j.Submitter, Environment.UserName, StringComparison.OrdinalIgnoreCase))
                        .OrderByDescending(j => j.JobIdentifier)
                        .FirstOrDefault();

                    if (matchedJob is not null)
                    {
                        // Once set, the ID stays fixed for the rest of the loop, and later polls
                        // only look for that job.
                        trackedJobId = matchedJob.JobIdentifier;
                    }
                    else if (stopWatch.ElapsedMilliseconds >= 1600)
                    {
                        // If no new job has appeared within 1.6 s, which is about the fifth poll,
                        // the job is assumed to have passed through the spooler already. A printer
                        // error reported at that moment turns this into a failure; otherwise it is
                        // reported as completed_fast.
                        var queueError = GetBlockingPrinterError(queue, refresh: false);
                        sw.Stop();
                        if (!string.IsNullOrWhiteSpace(queueError))
                        {
                            return new PrintResult
                            {
                                Success = false,
                                SpooledMs = spooledMs,
                                PrintTimeMs = sw.ElapsedMilliseconds,
                                Waited = true,
                                FinalStatus = "printer_error",
                                DocumentName = docName,
                                PrinterName = printerName,
                                Error = $"Printer error after spool: {queueError}"
                            };
                        }
                        return new PrintResult
                        {
                            Success = true,
                            SpooledMs = spooledMs,
                            PrintTimeMs = sw.ElapsedMilliseconds,
                            Waited = true,
                            FinalStatus = "completed_fast",
                            DocumentName = docName,
                            PrinterName = printerName
                        };
                    }
                }

                if (trackedJobId.HasValue)
                {
                    // Each poll looks the job up by ID in the new snapshot, because job info
                    // objects from earlier polls have been disposed.
                    var job = jobList.FirstOrDefault(j => j.JobIdentifier == trackedJobId.Value);

                    // The job has left the queue, and its earlier history decides how that is
                    // reported.
                    if (job is null)
                    {
                        sw.Stop();
                        // Disappearing after an error that lasted at least 1 s is treated as a
                        // failure, and the stored error text is returned.
                        if (errorReason is not null && errorWatch is not null && errorWatch.ElapsedMilliseconds >= 1000)
                        {
                            return new PrintResult
                            {
                                Success = false,
                                SpooledMs = spooledMs,
                                PrintTimeMs = sw.ElapsedMilliseconds,
                                JobId = trackedJobId,
                                Waited = true,
                                FinalStatus = "failed",
                                DocumentName = docName,
                                PrinterName = printerName,
                                Error = errorReason
                            };
                        }
                        // cancelledByUs comes from the job's deleting or deleted flags, so any
                        // deletion before it was seen printing is reported as cancelled.
                        if (cancelledByUs && !everSawPrinting && !everSawPrinted)
                        {
                            return new PrintResult
                            {
                                Success = false,
                                SpooledMs = spooledMs,
                                PrintTimeMs = sw.ElapsedMilliseconds,
                                JobId = trackedJobId,
                                Waited = true,
                                FinalStatus = "cancelled",
                                DocumentName = docName,
                                PrinterName = printerName,
                                Error = $"Print job #{trackedJobId} was cancelled in Windows Print Queue"
                            };
                        }
                        // Otherwise disappearance is counted as completion, since finished jobs
                        // are removed from the queue.
                        return new PrintResult
                        {
                            Success = true,
                            SpooledMs = spooledMs,
                            PrintTimeMs = sw.ElapsedMilliseconds,
                            JobId = trackedJobId,
                            Waited = true,
                            FinalStatus = "completed",
                            DocumentName = docName,
                            PrinterName = printerName
                        };
                    }

                    // The flags are updated before the error checks, so a job that printed and
                    // then errored still counts as having printed.
                    tracked = job;
                    everSawPrinting = everSawPrinting || job.IsPrinting;
                    everSawPrinted = everSawPrinted || job.IsPrinted || job.IsCompleted;
                    cancelledByUs = cancelledByUs || job.IsDeleting || job.IsDeleted;

                    // Job-level conditions come first; printer-level conditions are appended to
                    // the same list below.
                    var errorParts = new List<string>();
                    if (job.IsPaperOut) errorParts.Add("Out of Paper");
                    if (job.IsOffline) errorParts.Add("Printer is Offline");
                    if (job.IsUserInterventionRequired) errorParts.Add("User Intervention Needed");
                    if (job.IsInError) errorParts.Add("Job In Error");
                    if (job.IsBlocked) errorParts.Add("Job Blocked");
                    if (job.IsPaused) errorParts.Add("Job Paused");

                    // Printer-level problems are merged into the job's list by splitting on the
                    // separator GetBlockingPrinterError uses, and Distinct later removes labels
                    // present in both.
                    var livePrinterError = GetBlockingPrinterError(queue, refresh: false);
                    if (!string.IsNullOrWhiteSpace(livePrinterError))
                    {
                        foreach (var part in livePrinterError.Split(", ", StringSplitOptions.RemoveEmptyEntries))
                        {
                            errorParts.Add(part);
                        }
                    }

                    // Clearing the reason and the timer here means only an error lasting across
                    // consecutive polls can reach the thresholds.
                    if (errorParts.Count == 0)
                    {
                        errorReason = null;
                        errorWatch = null;

                        // The job counts as done only when it is printed or completed and is no
                        // longer printing or spooling.
                        if ((job.IsCompleted || job.IsPrinted) && !job.IsPrinting && !job.IsSpooling)
                        {
                            sw.Stop();
                            return new PrintResult
                            {
                                Success = true,
                                SpooledMs = spooledMs,
                                PrintTimeMs = sw.ElapsedMilliseconds,
                                JobId = trackedJobId,
                                Waited = true,
                                FinalStatus = "completed",
                                DocumentName = docName,
                                PrinterName = printerName
                            };
                        }

                        // A deleted job that was never seen printing or printed is reported as
                        // cancelled while it is still listed.
                        if (job.IsDeleted && !everSawPrinted && !everSawPrinting)
                        {
                            sw.Stop();
                            return new PrintResult
                            {
                                Success = false,
                                SpooledMs = spooledMs,
                                PrintTimeMs = sw.ElapsedMilliseconds,
                                JobId = trackedJobId,
                                Waited = true,
                                FinalStatus = "cancelled",
                                DocumentName = docName,
                                PrinterName = printerName,
                                Error = $"Print job #{trackedJobId} was cancelled"
                            };
                        }
                    }
                    else
                    {
                        // The message is rebuilt on each error poll, so it shows the latest set of
                        // conditions.
                        errorReason = $"Printer/job error (#{trackedJobId}): {string.Join(", ", errorParts.Distinct())}";
                        errorWatch ??= Stopwatch.StartNew();

                        // After 5 s of continuous errors, which is about 13 polls at 400 ms, the
                        // job is cancelled and the error is returned instead of waiting for the
                        // full timeout.
                        if (errorWatch.ElapsedMilliseconds >= 5000)
                        {
                            try { job.Cancel(); } catch { }
                            sw.Stop();
                            return new PrintResult
                            {
                                Success = false,
                                SpooledMs = spooledMs,
                                PrintTimeMs = sw.ElapsedMilliseconds,
                                JobId = trackedJobId,
                                Waited = true,
                                FinalStatus = "error",
                                DocumentName = docName,
                                PrinterName = printerName,
                                Error = errorReason
                            };
                        }
                    }
                }

                // The timeout is checked once per poll after both phases, measured from the start
                // of the wait.
                if (stopWatch.ElapsedMilliseconds >= timeoutMs)
                {
                    if (trackedJobId.HasValue)
                    {
                        // The status text is read before Cancel, so the message shows the state
                        // the job was stuck in.
                        var status = tracked?.JobStatus.ToString() ?? "Unknown";
                        try { tracked?.Cancel(); } catch { }
                        sw.Stop();
                        return new PrintResult
                        {
                            Success = false,
                            SpooledMs = spooledMs,
                            PrintTimeMs = sw.ElapsedMilliseconds,
                            JobId = trackedJobId,
                            Waited = true,
                            FinalStatus = "timeout",
                            DocumentName = docName,
                            PrinterName = printerName,
                            Error = $"Print timeout after {timeoutSeconds}s: job #{trackedJobId} stuck in Windows queue (status: {status}). Please check printer."
                        };
                    }
                    sw.Stop();
                    return new PrintResult
                    {
                        Success = false,
                        SpooledMs = spooledMs,
                        PrintTimeMs = sw.ElapsedMilliseconds,
                        Waited = true,
                        FinalStatus = "timeout",
                        DocumentName = docName,
                        PrinterName = printerName,
                        Error = $"Print timeout after {timeoutSeconds}s waiting for job in Windows queue."
                    };
                }
            }
            finally
            {
                // Every job info and the collection are disposed on each poll, including polls
                // that return a result.
                foreach (var job in jobList)
                {
                    try { job.Dispose(); } catch { }
                }
                if (snapshot is not null)
                {
                    try { snapshot.Dispose(); } catch { }
                }
            }

            // 400ms keeps the host status refresh well under a second
            // without thrashing the spooler.
            Thread.Sleep(400);
        }
    }
}
