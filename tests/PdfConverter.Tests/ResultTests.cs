/*
 * Pins the rules of the Result type: a success may not carry an error and a failure must carry
 * one, reading Value throws on a failure even when a value was given, a plain value converts to a
 * success, and Create turns null into a NullValue failure.
 */
using PdfConverter.Models;

namespace PdfConverter.Tests;

public class ResultTests
{
    [Fact]
    public void Constructor_RefusesSuccessWithAnErrorAndFailureWithout()
    {
        Assert.True(Result.Success().IsSuccess);
        Assert.Throws<InvalidOperationException>(() => new Result(true, Error.NullValue));
        Assert.Throws<InvalidOperationException>(() => Result.Failure(Error.None));
    }

    [Fact]
    public void Value_ThrowsOnAFailure()
    {
        Result<string> success = "pdf";
        var failure = Result.Failure("kept", Error.NullValue);

        Assert.Equal("pdf", success.Value);
        Assert.True(failure.IsFailure);
        Assert.Throws<InvalidOperationException>(() => failure.Value);
    }

    [Fact]
    public void Create_FailsOnNull()
    {
        var result = Result.Create<string?>(null);

        Assert.True(result.IsFailure);
        Assert.Equal(Error.NullValue, result.Error);
    }
}
