namespace PdfConverter.Models;

/// <summary>
/// Records compare by value, so any Error with two empty strings equals None.
/// </summary>
public record Error(string Code = "", string Name = "")
{
    /// <summary>Represents the absence of an error.</summary>
    public static readonly Error None = new(string.Empty, string.Empty);

    public static readonly Error NullValue = new("Error.NullValue", "Null value was provided");
}
