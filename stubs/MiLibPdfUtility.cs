// Stand-in for the MiLib.PdfUtility package: hands on to Debian's wkhtmltopdf.
using Stubs;

namespace MiLib.PdfUtility;

public class PdfDocument
{
    public string? Url { get; set; }
    public string? Html { get; set; }
    public Dictionary<string, string> ExtraParams { get; set; } = [];
}

public class PdfOutput
{
    public string OutputFilePath { get; set; } = "";
}

public class PdfConvertEnvironment
{
    public bool Debug { get; set; }
}

public static class PdfConvert
{
    public static PdfConvertEnvironment Environment { get; } = new();

    public static void ConvertHtmlToPdf(PdfDocument document, PdfOutput output)
    {
        List<string> arguments = Environment.Debug ? [] : ["--quiet"];
        foreach (var (key, value) in document.ExtraParams)
            arguments.AddRange(["--" + key, value]);
        Tool.Run("wkhtmltopdf", [.. arguments, document.Url ?? "-", output.OutputFilePath], document.Url is null ? document.Html : null);
    }
}
