/*
 * Boots the HTTP host. It registers Swagger, a CORS policy, port 80 and the service's
 * dependencies, and loads the environment's JSON settings. It then creates the Users table, maps
 * the two lookup endpoints and runs.
 */
using UserService.Extensions;

var builder = WebApplication.CreateBuilder(args);

// Swagger, environment
builder.Services.AddEndpointsApiExplorer();
builder.Services.AddSwaggerGen();
if (builder.Environment.IsDevelopment())
    Environment.SetEnvironmentVariable("ASPNETCORE_ENVIRONMENT", "Development");

// CORS
builder.Services.AddCors(options =>
{
	options.AddPolicy("AllowLocalhost", policy =>
	{
		string? allowedOrigin;
		// Inside a container the allowed origin is the UserService host name; elsewhere it is
		// localhost on port 8000.
		if (Environment.GetEnvironmentVariable("DOTNET_RUNNING_IN_CONTAINER") == "true")
			allowedOrigin = "http://UserService:80";
		else
			allowedOrigin = "http://localhost:8000";

		policy.WithOrigins(allowedOrigin)
			  .AllowAnyHeader()
			  .AllowAnyMethod();
	});
});

// Http
builder.WebHost.ConfigureKestrel(options =>
{
    options.ListenAnyIP(80);
});

// Services
builder.Services.RegisterServices(builder.Configuration);

// Both JSON files are required, so startup fails if either file for the current environment name
// is absent.
builder.Configuration
    .AddJsonFile($"appsettings.{builder.Environment.EnvironmentName}.json", optional: false)
	.AddJsonFile($"Validations/{builder.Environment.EnvironmentName}.json", optional: false)
    .AddEnvironmentVariables();


// Init
var app = builder.Build();
// Awaited before app.Run, so the table exists before requests are served and the bus starts
// consuming.
await app.InitializeDatabaseAsync();

app.UseSwagger();
app.UseSwaggerUI(c =>
{
    c.SwaggerEndpoint("/swagger/v1/swagger.json", "QuareVo User Service API V1");
    c.RoutePrefix = string.Empty;
});

app.UseCors("AllowLocalhost");            
app.UseRouting();
app.UseEndpoints(endpoints =>
{

    // GetUser
    UserService.Features.GetUserEndpoint.Register(endpoints);

    // GetUserByEmail
    UserService.Features.GetUserByEmailEndpoint.Register(endpoints);

});
app.Run();
