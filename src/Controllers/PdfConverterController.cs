/*
 * Exposes three POST endpoints under api/v1/PdfConverter, each handing the request body to a
 * different converter on the injected IPdfService. WithContent runs first and fills a null or
 * empty HtmlContentOrUrlPath with the markup that DisplayEmptyPdf returns. Pdf then turns the
 * returned bytes into the HTTP answer.
 */
using Asp.Versioning;
using Microsoft.AspNetCore.Mvc;
using PdfConverter.Models;
using PdfConverter.PdfGenerator;

namespace PdfConverter.Controllers;

[ApiController]
[ApiVersion("1")]
[Route("api/v{version:apiVersion}/[controller]")]
public class PdfConverterController(IPdfService pdfService) : ControllerBase
{
    private readonly IPdfService _pdfService = pdfService;

    [HttpPost("DinkToPdf")]
    public IActionResult DinkToPdf(PdfConverterRequest request) =>
        Pdf(_pdfService.ToPdf(WithContent(request)));

    [HttpPost("MiLibPdfUtility")]
    public async Task<IActionResult> MiLibPdfUtility(PdfConverterRequest request) =>
        Pdf(await _pdfService.ConvertWithMiLibPdfUtility(WithContent(request)));

    [HttpPost("PlayWright")]
    public async Task<IActionResult> PlayWright(PdfConverterRequest request) =>
        Pdf(await _pdfService.ConvertWithPlayWrightPdfUtilityAsync(WithContent(request)));

    /// <summary>
    /// Changes the request in place and returns the same instance, so the converter sees the
    /// substituted content.
    /// </summary>
    private PdfConverterRequest WithContent(PdfConverterRequest request)
    {
        if (string.IsNullOrEmpty(request.HtmlContentOrUrlPath))
            request.HtmlContentOrUrlPath = _pdfService.DisplayEmptyPdf();
        return request;
    }

    /// <summary>
    /// A zero-length array gives a ProblemDetails response, which is status 500 by default, instead
    /// of an empty file.
    /// </summary>
    private IActionResult Pdf(byte[] pdf) =>
        pdf.Length > 0 ? File(pdf, "application/pdf") : Problem("The conversion gave no PDF.");
}
