/*
 * Builds and runs the web host: it registers controllers and Swagger, initializes the secrets
 * connector, then maps controller routes.
 */
using Swashbuckle.AspNetCore.SwaggerGen;
using VaultConnector;
using VaultConnector.Models;

public class Program
{
  private static void Main(string[] args)
  {
    var builder = WebApplication.CreateBuilder(args);

    // Add services to the container.

    builder.Services.AddControllers();

    builder.Services.AddEndpointsApiExplorer();

    builder.Services.AddSwaggerGen();

    // This runs before Build and Run, so the connector is ready before any controller validates an
    // ApiKey.
    SecretsConnector.Initialize(VaultType.OpenBao, VaultEnvironment.Prod, VaultAuthMethod.EnvVariables);

    var app = builder.Build();

    // Configure the HTTP request pipeline.

    app.UseSwagger();
    app.UseSwaggerUI();

    app.MapControllers();

    app.Run();


  }
}
