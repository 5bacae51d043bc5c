/*
 * Draws a printer calibration card as vector shapes on a DrawingVisual, rasterizes it to a 1200 x
 * 1800 pixel bitmap, stamps that bitmap at 300 DPI and writes it out as a PNG. All drawing happens
 * inside one RenderOpen scope in a fixed order: background, borders, ruler ticks, center guides,
 * then the two text boxes, so later shapes paint over earlier ones. The scale, offset and bleed
 * arguments are only printed as text and do not move or resize anything on the card. All text goes
 * through a local DrawText helper that shares the open drawing context and the two Arial
 * typefaces.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace RentaVel;

/// <summary>
/// Generates a high-resolution 2x6 paper strip (1200 x 1800 px) at 300 DPI.
/// Features high-visibility borders, 1mm ruler graduations, crossed registration guides,
/// a dashed strip split marker, and a printout of the printer settings to verify edge alignment.
/// </summary>
public static class CalibrationGenerator
{
    // 4 x 6 inch sheet at 300 DPI (two 2x6 strips side by side)
    public const int CanvasWidth = 1200;
    public const int CanvasHeight = 1800;

    // 300 DPI / 25.4 mm per inch
    public const double PixelsPerMm = 11.811023622047244; // 300 / 25.4

    /// <summary>
    /// Returns the path the PNG was written to; scale is printed with a percent sign and the
    /// offsets and bleed with mm, each to one decimal place.
    /// </summary>
    public static string GenerateCalibrationImage(
        string outputPath,
        int printerNum,
        string printerName,
        double scale,
        double offsetX,
        double offsetY,
        double bleed)
    {
        // Drawing units here are device-independent pixels; because the visual is later rendered
        // at 96 DPI, one unit lands on exactly one output pixel.
        var visual = new DrawingVisual();
        using (var dc = visual.RenderOpen())
        {
            // 1. White background
            dc.DrawRectangle(Brushes.White, null, new Rect(0, 0, CanvasWidth, CanvasHeight));

            var pen = new Pen(Brushes.Black, 1.5);
            // A stroke is centred on its path, so the 3 px black outline drawn at inset 3 covers
            // roughly 1.5 to 4.5 px from each edge and stays inside the canvas.
            var thickBlackPen = new Pen(Brushes.Black, 3.0);
            var redPen = new Pen(new SolidColorBrush(Color.FromRgb(220, 38, 38)), 2.0); // Red Line
            var bluePen = new Pen(new SolidColorBrush(Color.FromRgb(37, 99, 235)), 2.0); // Blue Line
            var greenPen = new Pen(new SolidColorBrush(Color.FromRgb(22, 163, 74)), 2.0); // Green Line

            // 2. Perimeter Borders (Margin guides)
            // Black border: outer edge outline
            dc.DrawRectangle(null, thickBlackPen, new Rect(3, 3, CanvasWidth - 6, CanvasHeight - 6));

            // Red border: 2mm inset border
            double red2mm = 2.0 * PixelsPerMm;
            // The red inset is 2 x 11.81 ≈ 23.6 px, and the rectangle shrinks by it on both sides,
            // e.g. width 1200 - 47.2 ≈ 1152.8 px.
            dc.DrawRectangle(null, redPen, new Rect(red2mm, red2mm, CanvasWidth - red2mm * 2.0, CanvasHeight - red2mm * 2.0));

            // Blue border: 5mm inset border
            double blue5mm = 5.0 * PixelsPerMm;
            // The blue inset works out to about 59.1 px.
            dc.DrawRectangle(null, bluePen, new Rect(blue5mm, blue5mm, CanvasWidth - blue5mm * 2.0, CanvasHeight - blue5mm * 2.0));

            // Green border: 10mm safe zone border
            double green10mm = 10.0 * PixelsPerMm;
            // The green inset works out to about 118.1 px.
            dc.DrawRectangle(null, greenPen, new Rect(green10mm, green10mm, CanvasWidth - green10mm * 2.0, CanvasHeight - green10mm * 2.0));

            // Typefaces
            var fontFamily = new FontFamily("Arial");
            var fontRegular = new Typeface(fontFamily, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);
            var fontBold = new Typeface(fontFamily, FontStyles.Normal, FontWeights.Bold, FontStretches.Normal);

            // 3. Ruler Graduations (Horizontal top & bottom, Vertical left & right)
            // Draw ticks every 1mm; thick major ticks every 5mm; and labels in mm every 10mm.
            // Horizontal ticks (mm 0 to 101)
            for (int i = 0; i <= 101; i++)
            {
                double x = i * PixelsPerMm;
                // The 5 px guard stops ticks that would land on the border; mm 101 falls at about
                // 1192.9 px, under the 1195 limit, so it is still drawn.
                if (x > CanvasWidth - 5) break;

                double tickLen;
                if (i % 10 == 0)
                {
                    tickLen = 32.0; // Major tick + label
                    // Labels appear at 10 through 100 mm; mm 0 is never labelled.
                    if (i > 0 && i < 101)
                    {
                        // Each label is offset 10 px left of its tick and drawn once below the top
                        // ruler and once above the bottom one.
                        DrawText(i.ToString(), x - 10, 36, 14, Brushes.Black, true);
                        DrawText(i.ToString(), x - 10, CanvasHeight - 52, 14, Brushes.Black, true);
                    }
                }
                else if (i % 5 == 0)
                {
                    tickLen = 22.0; // Medium tick
                }
                else
                {
                    tickLen = 12.0; // Micro tick
                }

                // Every tick is mirrored on the top and bottom edges, growing inward by tickLen.
                dc.DrawLine(pen, new Point(x, 0), new Point(x, tickLen));
                dc.DrawLine(pen, new Point(x, CanvasHeight), new Point(x, CanvasHeight - tickLen));
            }

            // Vertical ticks (mm 0 to 152)
            for (int j = 0; j <= 152; j++)
            {
                double y = j * PixelsPerMm;
                // mm 152 would fall at about 1795.3 px, just past the 1795 limit, so the loop
                // breaks and the last tick is mm 151 (about 1783.5 px); labels run from 10 to 150.
                if (y > CanvasHeight - 5) break;

                double tickLen;
                if (j % 10 == 0)
                {
                    tickLen = 32.0;
                    if (j > 0 && j < 152)
                    {
                        // Vertical labels sit 36 px in from the left edge and 56 px in from the
                        // right, raised 8 px toward the tick.
                        DrawText(j.ToString(), 36, y - 8, 14, Brushes.Black, true);
                        DrawText(j.ToString(), CanvasWidth - 56, y - 8, 14, Brushes.Black, true);
                    }
                }
                else if (j % 5 == 0)
                {
                    tickLen = 22.0;
                }
                else
                {
                    tickLen = 12.0;
                }

                dc.DrawLine(pen, new Point(0, y), new Point(tickLen, y));
                dc.DrawLine(pen, new Point(CanvasWidth, y), new Point(CanvasWidth - tickLen, y));
            }

            // 4. Center Reference Line (Single photo split point, dashed)
            // Shown at X: 600 px (exactly halfway across the sheet width)
            double cx = CanvasWidth / 2.0;
            // cx and cy are 600 and 900, the exact middle of the canvas.
            double cy = CanvasHeight / 2.0;

            // Crossed registration targets at the Center split point
            dc.DrawLine(pen, new Point(cx - 200, cy), new Point(cx + 200, cy));
            dc.DrawLine(pen, new Point(cx, cy - 200), new Point(cx, cy + 200));
            // The crosshair arms reach 200 px from the centre, and the two rings have radii of 60
            // and 120 px.
            dc.DrawEllipse(null, pen, new Point(cx, cy), 60, 60);
            dc.DrawEllipse(null, pen, new Point(cx, cy), 120, 120);

            // Dashed vertical line from top to bottom
            var dashPen = new Pen(new SolidColorBrush(Color.FromRgb(75, 85, 99)), 3.0);
            // Dash lengths are multiples of the pen thickness, so with this 3 px pen the pattern
            // is 30 px dashes and 24 px gaps, starting with a dash at the top edge.
            dashPen.DashStyle = new DashStyle(new double[] { 10.0, 8.0 }, 0.0);

            // Drawn after the crosshair, so the dashed line lies over its vertical arm.
            dc.DrawLine(dashPen, new Point(cx, 0), new Point(cx, CanvasHeight));
            // The caption sits 240 px above the centre, clear of the crosshair's top end at 200
            // px; its text is fixed rather than built from cx.
            DrawText("◄ 2x6 CUT LINE (CENTER: 600px) ►", cx - 180, cy - 240, 20, Brushes.DarkSlateGray, true);

            // 5. Summary & Settings Box
            double boxX = 140;
            double boxY = 120;
            // With a 140 px margin on each side the box is 920 px wide, and the top box spans y
            // 120 to 380.
            double boxW = CanvasWidth - boxX * 2.0;
            double boxH = 260;

            dc.DrawRoundedRectangle(
                new SolidColorBrush(Color.FromArgb(240, 248, 250, 252)),
                new Pen(Brushes.LightGray, 1.5),
                new Rect(boxX, boxY, boxW, boxH),
                12,
                12);

            // A null, empty or whitespace name drops the parenthesised part, leaving only the
            // printer number.
            string printerTargetLabel = string.IsNullOrWhiteSpace(printerName)
                ? $"Target: Printer #{printerNum}"
                : $"Target: Printer #{printerNum} ({printerName})";

            DrawText($"TALTEREN BOOTH — PRINTER CALIBRATION CARD", boxX + 30, boxY + 24, 32, new SolidColorBrush(Color.FromRgb(15, 23, 42)), true);
            DrawText(printerTargetLabel, boxX + 30, boxY + 76, 26, new SolidColorBrush(Color.FromRgb(2, 132, 199)), true);

            // These numbers are formatted with the current culture, so on a comma-decimal system
            // 1.5 prints as 1,5; the InvariantCulture passed to FormattedText does not reformat
            // them.
            DrawText($"Scale: {scale:F1}%   |   Offset X: {offsetX:F1} mm   |   Offset Y: {offsetY:F1} mm   |   Bleed: {bleed:F1} mm", boxX + 30, boxY + 124, 22, Brushes.Black, true);
            DrawText($"Timestamp: {DateTime.Now:yyyy-MM-dd HH:mm:ss}   |   Resolution: {CanvasWidth} x {CanvasHeight} px (300 DPI)", boxX + 30, boxY + 168, 18, Brushes.DimGray, false);
            DrawText($"Purpose: Verify border margins, 2-strip cut alignment, and scale calibration.", boxX + 30, boxY + 204, 18, Brushes.DarkSlateGray, false);

            // 6. How to use / Guidelines box near the bottom
            double tableY = CanvasHeight - 340;
            // The bottom box starts 340 px above the canvas bottom, at y 1460, ends at 1670, and
            // reuses the top box's x and width.
            double tableH = 210;
            dc.DrawRoundedRectangle(
                new SolidColorBrush(Color.FromArgb(240, 248, 250, 252)),
                new Pen(Brushes.LightGray, 1.5),
                new Rect(boxX, tableY, boxW, tableH),
                12,
                12);

            DrawText("CALIBRATION & ALIGNMENT GUIDELINES", boxX + 30, tableY + 20, 24, Brushes.Black, true);
            DrawText("1. Outer Edge (Black): Confirms 0 mm border alignment without clipping.", boxX + 30, tableY + 60, 18, Brushes.Black, false);
            DrawText("2. Red Line (2 mm) & Blue Line (5 mm): Use to measure mechanical margin shift.", boxX + 30, tableY + 95, 18, Brushes.Black, false);
            DrawText("3. Center Dashed Line: Check whether automatic 2x6 strip cut splits cleanly.", boxX + 30, tableY + 130, 18, Brushes.Black, false);
            DrawText("4. Measure physical millimeter ticks with a ruler to fine-tune Offset X/Y.", boxX + 30, tableY + 165, 18, new SolidColorBrush(Color.FromRgb(220, 38, 38)), true);

            // Being a local function, it can use dc and both typefaces; calling it before this
            // declaration is allowed because those variables are assigned before the first call.
            void DrawText(string text, double x, double y, double size, Brush brush, bool isBold = false)
            {
                var ft = new FormattedText(
                    text,
                    CultureInfo.InvariantCulture,
                    FlowDirection.LeftToRight,
                    isBold ? fontBold : fontRegular,
                    size,
                    brush,
                    1.0);
                // The point is the top-left corner of the text layout, so every y passed in is the
                // top of the text.
                dc.DrawText(ft, new Point(x, y));
            }
        }

        // Rasterize
        RenderTargetBitmap rtb = new RenderTargetBitmap(CanvasWidth, CanvasHeight, 96.0, 96.0, PixelFormats.Pbgra32);
        // Rendering at 96 DPI maps each drawing unit to one pixel; requesting 300 DPI here would
        // instead scale the drawing up by 300/96 and crop it.
        rtb.Render(visual);

        // Copy the pixels into a bitmap stamped at 300 DPI
        var stride = CanvasWidth * 4;
        var pixels = new byte[CanvasHeight * stride];
        // Pbgra32 uses 4 bytes per pixel, so each row is 4800 bytes and the buffer holds 1800 x
        // 4800 = 8,640,000 bytes.
        rtb.CopyPixels(pixels, stride, 0);

        // The pixels stay the same, but this bitmap carries 300 DPI metadata, so the PNG reports a
        // physical size of 4 x 6 inches.
        var bitmap = new WriteableBitmap(CanvasWidth, CanvasHeight, 300.0, 300.0, PixelFormats.Pbgra32, null);
        bitmap.WritePixels(new Int32Rect(0, 0, CanvasWidth, CanvasHeight), pixels, stride, 0);

        // The fallback name uses the GUID "N" format, 32 hex digits without hyphens, so each call
        // gets a new file.
        string finalPath = !string.IsNullOrWhiteSpace(outputPath)
            ? outputPath
            : Path.Combine(Path.GetTempPath(), $"talteren_calibration_{Guid.NewGuid():N}.png");

        // A bare file name yields an empty directory, in which case nothing is created and the
        // file is written relative to the current directory.
        string? directory = Path.GetDirectoryName(finalPath);
        if (!string.IsNullOrWhiteSpace(directory))
        {
            // CreateDirectory also creates missing parent folders and does nothing if the folder
            // already exists.
            Directory.CreateDirectory(directory);
        }

        var encoder = new PngBitmapEncoder();
        encoder.Frames.Add(BitmapFrame.Create(bitmap));

        // File.Create overwrites any existing file at this path.
        using (var fs = File.Create(finalPath))
        {
            encoder.Save(fs);
        }

        return finalPath;
    }
}
