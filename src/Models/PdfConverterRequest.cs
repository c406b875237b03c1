/*
 * Request body bound from JSON for all three endpoints; the tests send raw HTML or an http URL in
 * HtmlContentOrUrlPath, and paper names such as A5 as strings.
 */
namespace PdfConverter.Models;

public class PdfConverterRequest
{
    public string? HtmlContentOrUrlPath { get; set; }
    public string? PaperSize { get; set; }
    public string? Orientation { get; set; }
    public bool DuplicatedCopy { get; set; }
    public bool PagesCount { get; set; }
    public string? OutputFileName { get; set; }
    public string? OutputFolderName { get; set; }
}
