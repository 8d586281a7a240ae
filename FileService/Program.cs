/*
 * Boots FileService: registers its services and the upload and delete endpoints, then runs.
 */
using FileService.Extensions;
using FileService.Features;

var builder = WebApplication.CreateBuilder(args);

builder.Services.RegisterServices(builder.Configuration);

var app = builder.Build();

UploadFileEndpoint.Register(app);
DeleteFileEndpoint.Register(app);

app.Run();
