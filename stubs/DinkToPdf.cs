// Stand-in for the DinkToPdf package: hands on to Debian's wkhtmltopdf, one run per object, joined with pdfunite.
using DinkToPdf.Contracts;
using Stubs;

namespace DinkToPdf;

public enum PaperKind { A0, A1, A2, A3, A4, A5, A6, A7, A8, A9, B0, B1, B2, B3, B4, B5, B6, B7, B8, B9, B10, C5E, Comm10E, DLE, Executive, Folio, Ledger, Legal, Letter, Tabloid }

public enum Orientation { Landscape, Portrait }

public enum ColorMode { Color, Grayscale }

public class PechkinPaperSize(string name)
{
    public string Name { get; } = name;

    public static implicit operator PechkinPaperSize(PaperKind kind) => new(kind.ToString());
}

public class GlobalSettings
{
    public PechkinPaperSize? PaperSize { get; set; }
    public ColorMode? ColorMode { get; set; }
    public Orientation? Orientation { get; set; }
    public string? Out { get; set; }
}

public class WebSettings
{
    public string? DefaultEncoding { get; set; }
    public bool? EnableJavascript { get; set; }
    public bool? enablePlugins { get; set; }
}

public class FooterSettings
{
    public int? FontSize { get; set; }
    public bool? Line { get; set; }
    public string? Center { get; set; }
}

public class ObjectSettings
{
    public string? HtmlContent { get; set; }
    public bool? PagesCount { get; set; }
    public WebSettings WebSettings { get; set; } = new();
    public FooterSettings FooterSettings { get; set; } = new();
}

public class HtmlToPdfDocument
{
    public GlobalSettings GlobalSettings { get; set; } = new();
    public List<ObjectSettings> Objects { get; } = [];
}

public class PdfTools;

public class SynchronizedConverter(PdfTools tools) : IConverter
{
    private readonly PdfTools _tools = tools;

    public byte[] Convert(HtmlToPdfDocument document)
    {
        var parts = document.Objects.Select(_ => Path.GetTempFileName()).ToList();
        var joined = Path.GetTempFileName();
        try
        {
            lock (_tools)
            {
                for (var i = 0; i < parts.Count; i++)
                    Tool.Run("wkhtmltopdf", [.. Arguments(document.GlobalSettings, document.Objects[i]), "-", parts[i]], document.Objects[i].HtmlContent);
                Tool.Run("pdfunite", [.. parts, joined]);
            }

            var bytes = File.ReadAllBytes(joined);
            if (document.GlobalSettings.Out is not null)
                File.WriteAllBytes(document.GlobalSettings.Out, bytes);
            return bytes;
        }
        finally
        {
            parts.Add(joined);
            parts.ForEach(File.Delete);
        }
    }

    /// <summary>
    /// ObjectSettings.PagesCount is never read here, so it has no effect in this stub, whereas
    /// DinkToPdf passes it on to wkhtmltopdf as an object setting.
    /// </summary>
    private static List<string> Arguments(GlobalSettings global, ObjectSettings settings)
    {
        var (web, footer) = (settings.WebSettings, settings.FooterSettings);
        List<string> arguments = ["--quiet"];
        void Add(string name, object? value)
        {
            if (value is not null)
                arguments.AddRange([name, value.ToString()!]);
        }

        Add("--page-size", global.PaperSize?.Name);
        Add("--orientation", global.Orientation);
        Add("--encoding", web.DefaultEncoding);
        Add("--footer-center", footer.Center);
        Add("--footer-font-size", footer.FontSize);
        if (global.ColorMode == ColorMode.Grayscale)
            arguments.Add("--grayscale");
        if (web.EnableJavascript == true)
            arguments.Add("--enable-javascript");
        if (web.enablePlugins == true)
            arguments.Add("--enable-plugins");
        if (footer.Line is not null)
            arguments.Add(footer.Line.Value ? "--footer-line" : "--no-footer-line");
        return arguments;
    }
}
