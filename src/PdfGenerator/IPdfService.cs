/*
 * Conversion contract the controller depends on. Three byte-returning methods back one endpoint
 * each, and DisplayEmptyPdf supplies the fallback markup.
 */
using PdfConverter.Models;

namespace PdfConverter.PdfGenerator;

public interface IPdfService
{
    string DisplayEmptyPdf(string? message = null);

    byte[] ToPdf(PdfConverterRequest request);

    Task<byte[]> ConvertWithMiLibPdfUtility(PdfConverterRequest request);

    bool IsValidUrl(string url);

    bool IsWellFormedUrl(string url);

    Task<byte[]> ConvertWithPlayWrightPdfUtilityAsync(PdfConverterRequest request);
}
