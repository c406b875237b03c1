/*
 * Carries either success or a failure Error, plus an optional typed value that can only be read on
 * success. The factories are the usual way to build results. Create and the implicit conversion
 * turn a null value into a NullValue failure.
 */
using System.Diagnostics.CodeAnalysis;


namespace PdfConverter.Models;

public class Result
{
    public Result(bool isSuccess, Error error)
    {
        // Success must carry Error.None, and failure must carry any other Error. Error is a record
        // compared by value, so a failure built with new Error("", "") also throws here.
        if (isSuccess && error != Error.None)
        {
            throw new InvalidOperationException();
        }

        if (!isSuccess && error == Error.None)
        {
            throw new InvalidOperationException();
        }

        IsSuccess = isSuccess;
        Error = error;
    }

    public bool IsSuccess { get; }

    public bool IsFailure => !IsSuccess;
    public Error Error { get; }

    public static Result Success() => new(true, Error.None);

    public static Result Failure(Error error) => new(false, error);

    public static Result<TValue> Success<TValue>(TValue value) =>
            new(value, true, Error.None);

    public static Result<TValue> Failure<TValue>(Error error) =>
        new(default, false, error);

    /// <summary>
    /// The value is kept, but Value still throws because IsSuccess is false.
    /// </summary>
    public static Result<TValue> Failure<TValue>(TValue value, Error error) =>
        new(value, false, error);

    public static Result<TValue> Create<TValue>(TValue value) =>
        value is null
            ? Failure<TValue>(Error.NullValue)
            : Success(value);
}

public sealed class Result<TValue> : Result
{
    private readonly TValue _value;

    public Result(TValue value, bool isSuccess, Error error) : base(
        isSuccess,
        error) =>
        _value = value;

    [NotNull]
    public TValue Value => IsSuccess
        ? _value
        : throw new InvalidOperationException("The value of a failure result " +
                                              "can not be accessed.");

    /// <summary>
    /// Lets a method return a bare value. A null value becomes Failure with Error.NullValue rather
    /// than throwing.
    /// </summary>
    public static implicit operator Result<TValue>(TValue value) =>
        Create(value);
}
