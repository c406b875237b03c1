// Stand-in runner shared by the DinkToPdf and MiLib.PdfUtility stand-ins: starts Debian's wkhtmltopdf, or pdfunite from poppler-utils.
using System.Diagnostics;

namespace Stubs;

/// <summary>
/// Runs a program with optional standard input; a nonzero exit throws with its stderr.
/// </summary>
internal static class Tool
{
    public static void Run(string program, IEnumerable<string> arguments, string? input = null)
    {
        var startInfo = new ProcessStartInfo(program) { RedirectStandardInput = true, RedirectStandardError = true };
        foreach (var argument in arguments)
            startInfo.ArgumentList.Add(argument);

        using var process = Process.Start(startInfo)!;
        var error = process.StandardError.ReadToEndAsync();
        process.StandardInput.Write(input);
        process.StandardInput.Close();
        process.WaitForExit();
        if (process.ExitCode != 0)
            throw new InvalidOperationException($"{program} exited with {process.ExitCode}: {error.Result}");
    }
}
