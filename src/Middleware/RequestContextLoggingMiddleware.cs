/*
 * Adds a CorrelationId property to log events written while the next middleware runs. The value
 * comes from the X-Correlation-Id header, or from the request's TraceIdentifier.
 */
using Serilog.Context;

namespace PdfConverter.Middleware;

internal sealed class RequestContextLoggingMiddleware(RequestDelegate next)
{
    private const string CorrelationIdHeaderName = "X-Correlation-Id";

    private readonly RequestDelegate _next = next;

    public Task Invoke(HttpContext context)
    {
        using (LogContext.PushProperty("CorrelationId", GetCorrelationId(context)))
        {
            return _next.Invoke(context);
        }
    }

    private static string GetCorrelationId(HttpContext context)
    {
        context.Request.Headers.TryGetValue(
            CorrelationIdHeaderName,
            out var correlationId);
        // A missing header gives empty StringValues, so FirstOrDefault is null and TraceIdentifier
        // is used. A header sent with an empty value gives an empty string instead.
        return correlationId.FirstOrDefault() ?? context.TraceIdentifier;
    }
}
