using Asp.Versioning.ApiExplorer;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace PdfConverter.OpenApi;

/// <summary>
/// Every named options instance gets the same per-version documents, because the name is ignored.
/// </summary>
internal sealed class ConfigureSwaggerOptions(IApiVersionDescriptionProvider provider) :
    IConfigureNamedOptions<SwaggerGenOptions>
{
    /// <summary>
    /// Configures the swagger options.
    /// </summary>
    /// <param name="options">The <see cref="SwaggerGenOptions"/> options to configure.</param>
    public void Configure(SwaggerGenOptions options)
    {
        // add a swagger document for each discovered API version
        foreach (var description in provider.ApiVersionDescriptions)
        {
            // GroupName keys each document, so every API version gets a Swagger document of its
            // own.
            options.SwaggerDoc(description.GroupName, CreateVersionInfo(description));
        }
    }

    /// <summary>
    /// Configure each API discovered for Swagger Documentation.
    /// </summary>
    /// <param name="name">The name of the options instance.</param>
    /// <param name="options">The options instance to configure.</param>
    public void Configure(string? name, SwaggerGenOptions options) => Configure(options);

    private static OpenApiInfo CreateVersionInfo(ApiVersionDescription apiVersionDescription)
    {
        var info = new OpenApiInfo
        {
            Title = $"Api v{apiVersionDescription.ApiVersion}",
            Version = apiVersionDescription.ApiVersion.ToString(),
        };

        if (apiVersionDescription.IsDeprecated)
        {
            // Description starts out null, so the text is stored with its leading space.
            info.Description += " This API version has been deprecated.";
        }

        return info;
    }
}
