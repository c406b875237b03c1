/*
 * Runs the API in-process through WebApplicationFactory and checks the returned PDFs with
 * Poppler's pdftotext and pdfinfo, so those tools and the converters' external programs must be
 * installed. Each conversion test posts JSON through Convert, which also asserts the
 * application/pdf content type. Several tests look for saved copies on disk, relative to the
 * working directory. The URL case serves a page from a loopback TCP listener, and the logging test
 * captures console output.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.Mvc.Testing;

namespace PdfConverter.Tests;

public class PdfConverterApiTests(WebApplicationFactory<Program> factory) : IClassFixture<WebApplicationFactory<Program>>
{
    private readonly HttpClient _client = factory.CreateClient();

    [Fact]
    public async Task Swagger_DescribesTheThreeEndpoints()
    {
        var document = JsonDocument.Parse(await _client.GetStringAsync("/swagger/v1/swagger.json")).RootElement;

        Assert.Equal("Api v1", document.GetProperty("info").GetProperty("title").GetString());
        Assert.Equal(
            ["/api/v1/PdfConverter/DinkToPdf", "/api/v1/PdfConverter/MiLibPdfUtility", "/api/v1/PdfConverter/PlayWright"],
            document.GetProperty("paths").EnumerateObject().Select(p => p.Name).Order());
        Assert.Contains("swagger-ui", await _client.GetStringAsync("/swagger"));
    }

    [Theory]
    [InlineData("A5", "Landscape", "595 x 420 pts (A5)")]
    [InlineData("Nonsense", null, "595 x 842 pts (A4)")]
    public async Task DinkToPdf_UsesPaperSizeAndOrientation(string paperSize, string? orientation, string pageSize)
    {
        var pdf = await Convert("DinkToPdf", new { HtmlContentOrUrlPath = "<p>First</p><p>Second</p>", PaperSize = paperSize, Orientation = orientation });

        // \s+ allows for the line break that pdftotext puts between the two paragraphs.
        Assert.Matches("First\\s+Second", Text(pdf));
        Assert.Contains(pageSize, Info(pdf));
    }

    [Fact]
    public async Task DinkToPdf_DuplicatedCopy_HoldsTheContentTwice()
    {
        var pdf = await Convert("DinkToPdf", new { HtmlContentOrUrlPath = "<p>Invoice 42</p>", DuplicatedCopy = true });

        // Splitting on the phrase gives one more piece than there are occurrences: two copies give
        // three pieces, so 2.
        Assert.Equal(2, Text(pdf).Split("Invoice 42").Length - 1);
        // The trailing \n keeps a count such as 20 from matching.
        Assert.Matches("Pages:\\s+2\\n", Info(pdf));
    }

    [Theory]
    [InlineData("out", "out/invoice.pdf")]
    [InlineData(null, "invoice.pdf")]
    public async Task DinkToPdf_SavesACopyUnderTheOutputFolder(string? folder, string path)
    {
        var pdf = await Convert("DinkToPdf", new { HtmlContentOrUrlPath = "<p>Saved</p>", OutputFolderName = folder, OutputFileName = "invoice" });

        Assert.Equal(pdf, File.ReadAllBytes(path));
    }

    [Fact]
    public async Task MiLibPdfUtility_ConvertsHtmlAndUrls()
    {
        var pdf = await Convert("MiLibPdfUtility", new { HtmlContentOrUrlPath = "<p>From HTML</p>" });
        Assert.Contains("From HTML", Text(pdf));
        // With no paper settings, MiLibPdfUtility output is expected to be landscape A4.
        Assert.Contains("842 x 595 pts", Info(pdf));
        // An unnamed copy gets a name the test cannot know, so the folder is searched for a file
        // with identical bytes.
        Assert.Contains(Directory.GetFiles("PdfGeneratedFiles"), f => File.ReadAllBytes(f).SequenceEqual(pdf));

        pdf = await Convert("MiLibPdfUtility", new { HtmlContentOrUrlPath = "<p>Named</p>", OutputFolderName = "reports", OutputFileName = "report" });
        Assert.Equal(pdf, File.ReadAllBytes("reports/report.pdf"));

        // Port 0 lets the operating system pick a free port, which is read back from LocalEndpoint
        // below.
        using var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        // Not awaited; the loop keeps serving until the listener is disposed at the end of the
        // test.
        _ = Serve(listener, "<p>Fetched page</p>");
        pdf = await Convert("MiLibPdfUtility", new { HtmlContentOrUrlPath = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/" });
        Assert.Contains("Fetched page", Text(pdf));
    }

    [Fact]
    public async Task MiLibPdfUtility_AnswersAProblemWhenTheUrlCannotBeFetched()
    {
        // Nothing is expected to listen on loopback port 1, so the fetch fails and the test
        // asserts a 500 answer.
        var response = await _client.PostAsJsonAsync("/api/v1/PdfConverter/MiLibPdfUtility", new { HtmlContentOrUrlPath = "http://127.0.0.1:1/" });

        Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
    }

    [Fact]
    public async Task PlayWright_ConvertsHtmlToA4()
    {
        var pdf = await Convert("PlayWright", new { HtmlContentOrUrlPath = "<p>From Chromium</p>" });

        Assert.Contains("From Chromium", Text(pdf));
        Assert.Contains("(A4)", Info(pdf));
        Assert.Contains(Directory.GetFiles("PdfGeneratedInvoiceFiles"), f => File.ReadAllBytes(f).SequenceEqual(pdf));
    }

    [Fact]
    public async Task EmptyContent_AnswersTheAttentionPage()
    {
        // An empty string goes through WithContent, so the fallback page's text is expected in
        // place of any content.
        var text = Text(await Convert("DinkToPdf", new { HtmlContentOrUrlPath = "" }));

        Assert.Contains("Attention!!!", text);
        Assert.Contains("Request content cannot be null or empty", text);
    }

    [Fact]
    public async Task Logs_CarryTheCorrelationIdElseTheTraceIdentifier()
    {
        var console = new StringWriter();
        var standardOutput = Console.Out;
        // Console.SetOut is process-wide, so the writer is synchronized for log writes from other
        // threads and restored in finally.
        Console.SetOut(TextWriter.Synchronized(console));
        try
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, "/swagger/v1/swagger.json");
            request.Headers.Add("X-Correlation-Id", "abc-123");
            await _client.SendAsync(request);
            // Sent without the header, so the log is expected to carry some other token, the trace
            // identifier, in the same position.
            await _client.GetAsync("/swagger/index.html");
        }
        finally
        {
            Console.SetOut(standardOutput);
        }

        Assert.Contains("] abc-123 HTTP GET /swagger/v1/swagger.json responded 200", console.ToString());
        Assert.Matches("\\] \\S+ HTTP GET /swagger/index.html responded 200", console.ToString());
    }

    private async Task<byte[]> Convert(string endpoint, object request)
    {
        var response = await _client.PostAsJsonAsync($"/api/v1/PdfConverter/{endpoint}", request);
        Assert.Equal("application/pdf", response.Content.Headers.ContentType?.MediaType);
        return await response.Content.ReadAsByteArrayAsync();
    }

    private static async Task Serve(TcpListener listener, string html)
    {
        while (true)
        {
            using var client = await listener.AcceptTcpClientAsync();
            var stream = client.GetStream();
            var reader = new StreamReader(stream);
            // Reads header lines up to the blank line that ends them, or until the stream ends,
            // before answering once and closing.
            while (!string.IsNullOrEmpty(await reader.ReadLineAsync()))
            {
            }

            await stream.WriteAsync(Encoding.UTF8.GetBytes($"HTTP/1.1 200 OK\r\nContent-Type: text/html\r\nConnection: close\r\n\r\n{html}"));
        }
    }

    private static string Text(byte[] pdf) => Poppler(pdf, "pdftotext", "-");

    private static string Info(byte[] pdf) => Poppler(pdf, "pdfinfo");

    /// <summary>
    /// The PDF goes to a temporary file because both tools take a path. The "-" argument makes
    /// pdftotext print to standard output, and ReadToEnd returns once the tool closes it.
    /// </summary>
    private static string Poppler(byte[] pdf, string tool, params string[] output)
    {
        var path = Path.GetTempFileName();
        File.WriteAllBytes(path, pdf);
        using var process = Process.Start(new ProcessStartInfo(tool, [path, .. output]) { RedirectStandardOutput = true })!;
        return process.StandardOutput.ReadToEnd();
    }
}
