/*
 * Builds the web host: Serilog takes its settings from configuration, controllers are versioned
 * with 1.0 as the default, and Swagger documents are generated per version group. The DinkToPdf
 * converter is one shared singleton, while PdfService is created per request.
 * RequestContextLoggingMiddleware is added before Serilog's request logging, so each request's
 * completion log is written inside it.
 */
using Asp.Versioning;
using DinkToPdf;
using DinkToPdf.Contracts;
using PdfConverter.Middleware;
using PdfConverter.OpenApi;
using PdfConverter.PdfGenerator;
using Serilog;

var builder = WebApplication.CreateBuilder(args);
builder.Host.UseSerilog((context, configuration) => configuration.ReadFrom.Configuration(context.Configuration));

builder.Services.AddControllers();
builder.Services.AddApiVersioning(options =>
{
    options.DefaultApiVersion = new ApiVersion(1, 0);
    options.ReportApiVersions = true;
}).AddMvc().AddApiExplorer(options =>
{
    // Version 1.0 formats as the group name "v1", which gives the /swagger/v1/swagger.json path.
    options.GroupNameFormat = "'v'VVV";
    // Puts the version number into {version:apiVersion}, so the described paths read
    // /api/v1/PdfConverter/...
    options.SubstituteApiVersionInUrl = true;
});
builder.Services.AddSwaggerGen();
builder.Services.ConfigureOptions<ConfigureSwaggerOptions>();
// Every request shares this one converter instance, and with it the lock the converter takes.
builder.Services.AddSingleton<IConverter>(new SynchronizedConverter(new PdfTools()));
builder.Services.AddScoped<IPdfService, PdfService>();

var app = builder.Build();
app.UseMiddleware<RequestContextLoggingMiddleware>();
app.UseSerilogRequestLogging();
app.UseSwagger();
app.UseSwaggerUI(options =>
{
    foreach (var description in app.DescribeApiVersions())
    {
        options.SwaggerEndpoint($"/swagger/{description.GroupName}/swagger.json", description.GroupName);
    }
});
app.MapControllers();
app.Run();
