// Stand-in for the DinkToPdf package: the converter contract; SynchronizedConverter serves it over Debian's wkhtmltopdf.
namespace DinkToPdf.Contracts;

public interface IConverter
{
    byte[] Convert(HtmlToPdfDocument document);
}
