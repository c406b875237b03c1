/*
 * Turns HTML markup or a URL from PdfConverterRequest into PDF bytes through three engines. The
 * first is DinkToPdf through the injected IConverter (ToPdf). The second is the MiLib PdfConvert
 * wrapper, which writes a file and reads it back. The third is headless Chromium via Playwright,
 * which also goes through a file on disk. Paths built from request folder and file names are
 * passed through InsideWorkingFolder, which rejects any that resolve outside the current
 * directory. ToPdf catches every exception and returns an empty array. The other two return empty
 * arrays only on their own failure checks and let other exceptions propagate.
 */
using System.Runtime.InteropServices;
using System.Text;
using DinkToPdf;
using DinkToPdf.Contracts;
using MiLib.PdfUtility;
using Microsoft.Extensions.Logging;
using Microsoft.VisualBasic;
using Microsoft.Playwright;
using PdfConverter.Models;

namespace PdfConverter.PdfGenerator;

public class PdfService(IConverter converter, ILogger<PdfService> logger) : IPdfService
{
    private readonly IConverter _converter = converter;
    private readonly ILogger<PdfService> _logger = logger;

    /// <summary>
    /// Returns an HTML page, not PDF bytes. A null or empty message is replaced by a default text
    /// before being placed inside the page body.
    /// </summary>
    public string DisplayEmptyPdf(string? message = null)
    {
        var sb = new StringBuilder();
        if (string.IsNullOrEmpty(message))
        {
            message =
                "Opps! Request content cannot be null or empty. If otherwise kindly contact the administrator. Thanks.";
        }

        sb.Append($@"
                        <html>
                            <head>
                            </head>
                            <body>
                                <br><br><br><br><br><br>
                                <div class='header'><h1>Attention!!!</h1></div>
                                    <div class='firstheader'>
                                   {message}. Thanks.
                                    </div>
                                ");
        sb.Append(@"</body>
                        </html>");

        return sb.ToString();
    }

    // Main conversion entry point
    public byte[] ToPdf(PdfConverterRequest request)
    {
        var logMessagePrefix = "DinkToPdf Conversion:";

        try
        {
            // Parsing ignores case, so "letter" gives PaperKind.Letter and "landscape" gives
            // Landscape. Null or unknown text falls back to A4 and Portrait.
            var paperSize = ParseEnumOrDefault<PaperKind>(request.PaperSize, PaperKind.A4);
            var orientation = ParseEnumOrDefault<Orientation>(request.Orientation, Orientation.Portrait);

            var result = ConvertWithDinkToPdf(request, paperSize, orientation);
            // A null or zero-length result from the converter is treated as failure and ends in
            // the empty array returned at the end of the method.
            if (result is not null && result.Length > 0)
            {
                _logger.LogInformation(logMessagePrefix + " Conversion successful");
                _logger.LogInformation($"{logMessagePrefix} FileBytes: {result?.Length} after conversion");
                return result;
            }
            else
            {
                _logger.LogInformation(logMessagePrefix + " Conversion unsuccessful");
                _logger.LogInformation($"{logMessagePrefix} FileBytes: {result?.Length} after conversion");
            }

        }
        catch (Exception ex)
        {
            _logger.LogCritical($"Error when trying to convert URL request {request} to PDF in the {nameof(ConvertUrlToPdfWithMiLibPdfUtility)} Class - {ex.Message}");
            return [];
        }

        return [];
    }

    private byte[] ConvertWithDinkToPdf(PdfConverterRequest request, PaperKind paperSize, Orientation orientation)
    {
        // DuplicatedCopy selects a two-object document, the same content rendered twice with
        // different footers. Otherwise a single object is rendered.
        var doc = request.DuplicatedCopy
            ? CreateDuplicatedDocument(request, paperSize, orientation)
            : CreateSingleDocument(request, paperSize, orientation);

        // Only when a file name is given does the document also get an Out path on disk. Without
        // one, no output file path is set.
        if (!string.IsNullOrWhiteSpace(request.OutputFileName))
            SetOutputFilePath(doc, request.OutputFolderName, request.OutputFileName);

        return _converter.Convert(doc);
    }

    // MiLib.PdfUtility Converter (async version)
    public async Task<byte[]> ConvertWithMiLibPdfUtility(PdfConverterRequest request)
    {
        var logMessagePrefix = "MilibPdf Conversion:";

        string output;
        // Both folder and file name must be non-blank to use them. The folder is checked and
        // created first, then the relative path folder/name.pdf is resolved against the current
        // directory.
        if (!string.IsNullOrWhiteSpace(request.OutputFolderName) && !string.IsNullOrWhiteSpace(request.OutputFileName))
        {
            Directory.CreateDirectory(InsideWorkingFolder(request.OutputFolderName));
            output = InsideWorkingFolder(Path.Combine(request.OutputFolderName, request.OutputFileName + ".pdf"));
        }
        else
        {
            var currentDir = Directory.GetCurrentDirectory();
            var outputFolder = Path.Combine(currentDir, "PdfGeneratedFiles");

            if (!Directory.Exists(outputFolder))
                Directory.CreateDirectory(outputFolder);
            // Without a requested location, a GUID name such as 3f2a...e1.pdf under
            // PdfGeneratedFiles avoids clashes between concurrent requests.
            output = Path.Combine(outputFolder, $"{Guid.NewGuid():N}.pdf");
        }

        // This overwrites the caller's request object. ConvertUrlToPdfWithMiLibPdfUtility reads
        // the output path from OutputFileName and also uses it as the escaped document title.
        request.OutputFileName = output;
        var response = ConvertUrlToPdfWithMiLibPdfUtility(request);

        if (response)
        {
            _logger.LogInformation(logMessagePrefix + " Conversion successful");
            // The file is read back only after the converter reported no exception. The file
            // itself stays on disk.
            var filebytes = await File.ReadAllBytesAsync(output);
            _logger.LogInformation($"{logMessagePrefix} FileBytes: {filebytes.Length} after conversion");
            return filebytes;
        }
        else
        {
            _logger.LogInformation(logMessagePrefix + " Conversion unsuccessful");
            _logger.LogInformation($"{logMessagePrefix} FileBytes: {string.Empty} after conversion");
        }

        return [];
    }

    private static TEnum ParseEnumOrDefault<TEnum>(string? value, TEnum defaultValue) where TEnum : struct
        => Enum.TryParse<TEnum>(value, true, out var result) ? result : defaultValue;

    /// <summary>
    /// JavaScript and plugins are enabled only for the single-copy layout. The duplicated layout
    /// sets encoding alone.
    /// </summary>
    private static HtmlToPdfDocument CreateSingleDocument(PdfConverterRequest request, PaperKind paperSize, Orientation orientation)
    {
        return new HtmlToPdfDocument
        {
            GlobalSettings = new GlobalSettings
            {
                PaperSize = paperSize,
                ColorMode = ColorMode.Color,
                Orientation = orientation
            },
            Objects =
        {
            new ObjectSettings
            {
                WebSettings = { DefaultEncoding = "utf-8", EnableJavascript = true,enablePlugins=true },
                HtmlContent = request.HtmlContentOrUrlPath
            }
        }
        };
    }

    /// <summary>
    /// Both objects use the same content and PagesCount and differ only in the centred footer text,
    /// "Original" then "Duplicate", so the output holds the original pages followed by the copy.
    /// </summary>
    private static HtmlToPdfDocument CreateDuplicatedDocument(PdfConverterRequest request, PaperKind paperSize, Orientation orientation)
    {
        return new HtmlToPdfDocument
        {
            GlobalSettings = new GlobalSettings
            {
                PaperSize = paperSize,
                ColorMode = ColorMode.Color,
                Orientation = orientation
            },
            Objects =
        {
            new ObjectSettings
            {
                PagesCount = request.PagesCount,
                HtmlContent = request.HtmlContentOrUrlPath,
                WebSettings = { DefaultEncoding = "utf-8" },
                FooterSettings = { FontSize = 9, Line = false, Center = "Original" }
            },
            new ObjectSettings
            {
                PagesCount = request.PagesCount,
                HtmlContent = request.HtmlContentOrUrlPath,
                WebSettings = { DefaultEncoding = "utf-8" },
                FooterSettings = { FontSize = 9, Line = false, Center = "Duplicate" }
            }
        }
        };
    }

    private static void SetOutputFilePath(HtmlToPdfDocument doc, string? folder, string fileName)
    {
        var currentDir = Directory.GetCurrentDirectory();
        // A null folder means the current directory itself. A rooted folder such as /tmp replaces
        // currentDir in Path.Combine and is then rejected by the check.
        var outputFolder = InsideWorkingFolder(Path.Combine(currentDir, folder ?? ""));
        if (!Directory.Exists(outputFolder))
            Directory.CreateDirectory(outputFolder);


        var outfileName = InsideWorkingFolder(Path.Combine(outputFolder, fileName + ".pdf"));
        doc.GlobalSettings.Out = outfileName;
    }

    /// <summary>
    /// The path is made relative to the current directory; Path.GetRelativePath resolves relative
    /// inputs against it. With /app as the current directory, "out/a.pdf" gives "out/a.pdf" and
    /// passes. "out/../../x" gives "../x" and throws. A path on another drive stays rooted and also
    /// throws. The input path is returned unchanged.
    /// </summary>
    private static string InsideWorkingFolder(string path)
    {
        var relativePath = Path.GetRelativePath(Directory.GetCurrentDirectory(), path);
        return relativePath == ".." || relativePath.StartsWith(".." + Path.DirectorySeparatorChar) || Path.IsPathRooted(relativePath)
            ? throw new ArgumentException($"The output path {path} is outside the working folder.")
            : path;
    }

    /// <summary>
    /// The shown callers use the defaults, so MiLib output is Landscape with a top margin of 10. A
    /// blank value leaves that parameter out of ExtraParams.
    /// </summary>
    private bool ConvertUrlToPdfWithMiLibPdfUtility(PdfConverterRequest request, string orientation = "Landscape", string marginTop = "10")
    {
        try
        {
            var extraParams = new Dictionary<string, string>();
            if (!string.IsNullOrWhiteSpace(orientation))
                extraParams.Add("orientation", orientation);
            if (!string.IsNullOrWhiteSpace(marginTop))
                extraParams.Add("margin-top", marginTop);
            if (!string.IsNullOrWhiteSpace(request.OutputFileName))
                extraParams.Add("title", Uri.EscapeDataString(request.OutputFileName));

            _logger.LogDebug("Pdf Generation URL: " + request.HtmlContentOrUrlPath);
            PdfConvert.Environment.Debug = false;

            var pdfDocument = new PdfDocument
            {
                ExtraParams = extraParams
            };
            // Only absolute http or https URLs are handed over as a URL to fetch. Anything else,
            // including file: URIs, is treated as HTML markup.
            if (IsValidUrl(request.HtmlContentOrUrlPath))
            {
                pdfDocument.Url = request.HtmlContentOrUrlPath;
            }
            else
            {
                pdfDocument.Html = request.HtmlContentOrUrlPath;
            }


            PdfConvert.ConvertHtmlToPdf(pdfDocument,
                new PdfOutput(){ OutputFilePath = request.OutputFileName });
        }
        catch (Exception ex)
        {
            _logger.LogCritical($"Error when trying to convert URL {request.HtmlContentOrUrlPath} to PDF in the {nameof(ConvertUrlToPdfWithMiLibPdfUtility)} Class - {ex.Message}");
            return false;
        }

        return true;
    }
    public bool IsValidUrl(string url)
    {
        return Uri.TryCreate(url, UriKind.Absolute, out var uriResult) &&
               (uriResult.Scheme == Uri.UriSchemeHttp || uriResult.Scheme == Uri.UriSchemeHttps);
    }

    /// <summary>
    /// Checks only that the text is a well-formed absolute URI, with no restriction on the scheme.
    /// </summary>
    public bool IsWellFormedUrl(string url)
    {
        return Uri.IsWellFormedUriString(url, UriKind.Absolute);
    }

    public async Task<byte[]> ConvertWithPlayWrightPdfUtilityAsync(PdfConverterRequest request)
    {
        
        var logMessagePrefix = "PlaywrightPdf Conversion:";
        // The Playwright instance and browser are disposed when the method returns, including when
        // an exception propagates.
        using var playwright = await Microsoft.Playwright.Playwright.CreateAsync();

        await using var browser = await playwright.Chromium.LaunchAsync(new BrowserTypeLaunchOptions { Headless = true });

        var page = await browser.NewPageAsync();

        // The request text is always loaded as HTML markup through SetContentAsync, and the page
        // is never navigated to a URL.
        await page.SetContentAsync(request.HtmlContentOrUrlPath);

        var currentDir = Directory.GetCurrentDirectory();
        
        var outputFolder = Path.Combine(currentDir, "PdfGeneratedInvoiceFiles");

        if (!Directory.Exists(outputFolder))
            Directory.CreateDirectory(outputFolder);
        // Output always goes to PdfGeneratedInvoiceFiles under a fresh GUID name as fixed A4. The
        // request's paper, orientation and output names are not used here.
        var fullPathName = Path.Combine(outputFolder, $"{Guid.NewGuid():N}.pdf");

        await page.PdfAsync(new PagePdfOptions { Format = "A4", Path = fullPathName });

        await page.CloseAsync();
        // Success is judged only by the file existing after PdfAsync. Its bytes are returned and
        // the file stays on disk.
        if (File.Exists(fullPathName))
        {
            _logger.LogInformation(logMessagePrefix + " Conversion successful");
            var filebytes = await File.ReadAllBytesAsync(fullPathName);
            _logger.LogInformation($"{logMessagePrefix} FileBytes: {filebytes.Length} after conversion");
            return filebytes;
        }
        else
        {
            _logger.LogInformation(logMessagePrefix + " Conversion unsuccessful");
            _logger.LogInformation($"{logMessagePrefix} FileBytes: {string.Empty} after conversion");
        }

        return [];
    }
}
