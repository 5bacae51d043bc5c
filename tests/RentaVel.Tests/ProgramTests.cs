/*
 * Tests run Program.Main in-process through Run, which sends Console output and error to string
 * writers and restores them afterwards. They then check exit codes, usage text and the JSON that
 * the status and print commands write to standard output.
 */
using System;
using System.IO;
using System.Text.Json;
using Xunit;

namespace RentaVel.Tests;

/// <summary>
/// Runs Program.Main the way the command line does, on the paths that need no printer or WPF.
/// </summary>
public class ProgramTests
{
    /// <summary>
    /// The finally block restores the original writers even if Main throws, so later tests still
    /// write to the real console.
    /// </summary>
    private static (int Code, string Out, string Err) Run(params string[] args)
    {
        var oldOut = Console.Out;
        var oldErr = Console.Error;
        var stdout = new StringWriter();
        var stderr = new StringWriter();
        Console.SetOut(stdout);
        Console.SetError(stderr);
        try
        {
            // Tuple elements are evaluated left to right, so Main finishes before either buffer is
            // read.
            return (Program.Main(args), stdout.ToString(), stderr.ToString());
        }
        finally
        {
            Console.SetOut(oldOut);
            Console.SetError(oldErr);
        }
    }

    [Fact]
    public void NoArgumentsPrintsUsageAndFails()
    {
        var (code, output, _) = Run();
        Assert.Equal(1, code);
        Assert.Contains("Usage: RentaVel <command> [options]", output);
    }

    [Theory]
    [InlineData("help")]
    [InlineData("--help")]
    [InlineData("-h")]
    public void HelpPrintsUsageAndSucceeds(string command)
    {
        var (code, output, _) = Run(command);
        Assert.Equal(0, code);
        Assert.Contains("Print Options:", output);
    }

    [Fact]
    public void UnknownCommandIsReportedOnStandardError()
    {
        var (code, output, error) = Run("Frobnicate");
        Assert.Equal(1, code);
        // The message is expected to show the command in lower case, so "Frobnicate" is reported
        // as 'frobnicate'.
        Assert.Contains("Unknown command 'frobnicate'", error);
        Assert.Contains("Usage:", output);
    }

    [Theory]
    [InlineData("status")]
    [InlineData("HEALTH", "--printer=")]
    public void StatusWithoutPrinterAnswersAnErrorStatus(params string[] args)
    {
        // "HEALTH" is expected to behave like "status", and an empty "--printer=" value counts as
        // a missing printer.
        var (code, output, _) = Run(args);
        Assert.Equal(1, code);
        var json = JsonDocument.Parse(output).RootElement;
        Assert.True(json.GetProperty("has_error").GetBoolean());
        Assert.False(json.GetProperty("is_ready").GetBoolean());
        Assert.Equal("Missing required flag: --printer <name>", json.GetProperty("status_text").GetString());
    }

    [Theory]
    [InlineData("", "print", "--printer", "P1")]
    [InlineData("photo.jpg", "spool", "--file=photo.jpg")]
    [InlineData("photo.jpg", "print", "-f", "photo.jpg", "--Printer=", "--copies", "2")]
    public void PrintWithoutFileOrPrinterAnswersAnError(string document, params string[] args)
    {
        // document_name is expected to echo the --file or -f value even when the printer is
        // missing, and to be empty when no file is given.
        var (code, output, _) = Run(args);
        Assert.Equal(1, code);
        var json = JsonDocument.Parse(output).RootElement;
        Assert.False(json.GetProperty("success").GetBoolean());
        Assert.Equal(document, json.GetProperty("document_name").GetString());
        Assert.Equal("Both --file <path> and --printer <name> are required flags", json.GetProperty("error").GetString());
    }
}
