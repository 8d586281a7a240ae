/*
 * Registers the file service's dependencies: shared extensions, the HTTP context accessor, and
 * scoped upload and delete handlers, their validators and the blob storage service, so each
 * request scope gets its own instances.
 */
using FileService.Features;
using FileService.Services;
using QuareVo.Shared.Extensions;

namespace FileService.Extensions;

public static class ServiceExtensions
{
    public static IServiceCollection RegisterServices(this IServiceCollection services, IConfiguration configuration)
    {
        services.AddSharedExtensions();

        services.AddHttpContextAccessor();
        
        services.AddScoped<UploadFileHandler>();
        services.AddScoped<UploadFileRequestValidator>();

        services.AddScoped<DeleteFileHandler>();
        services.AddScoped<DeleteFileRequestValidator>();
        
        services.AddScoped<BlobStorageService>();

        return services;
    }
}
