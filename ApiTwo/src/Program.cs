/*
 * Configures and starts a web host that uses Wolverine for messaging over NATS and Marten for
 * PostgreSQL document storage, with Marten sessions integrated into Wolverine handling. The
 * Settings section is read first because it supplies the database connection.
 */
using ApiTwo;
using JasperFx;
using Marten;
using Messages;
using Microsoft.AspNetCore.Http.Json;
using Weasel.Core;
using Wolverine;
using Wolverine.Http;
using Wolverine.Http.Marten;
using Wolverine.Marten;
using Wolverine.Nats;

var builder = WebApplication.CreateBuilder(args);

var settings = builder.Configuration.GetSection(nameof(Settings)).Get<Settings>();

builder.Host.UseWolverine(options =>
{
    options.UseMartenSessionLogging();
    builder.Host.ApplyJasperFxExtensions();

    options.UseNats();

    // Messages on this subject are handled inline as they arrive rather than through a local
    // queue.
    options.ListenToNatsSubject("esperanti-subject").ProcessInline();
});

builder.Services.Configure<JsonOptions>(options =>
{
    // Lets JSON request bodies give numbers as strings, so "5" is read as 5.
    options.SerializerOptions.NumberHandling = System.Text.Json.Serialization.JsonNumberHandling.AllowReadingFromString;
});

builder.Services.AddMarten(options =>
{
    options.Connection(settings.DatabaseConnection);
    options.DatabaseSchemaName = "users";
    options.DisableNpgsqlLogging = true;
    options.UseSystemTextJsonForSerialization();
}).UseLightweightSessions().IntegrateWithWolverine();

builder.Services.AddWolverineHttp();

var app = builder.Build();

app.MapWolverineEndpoints();

app.MapPost("/publish/user-document", async (IDocumentSession session) =>
{
    // Loads every stored UserDocument and returns the list in a 200 response; this route only
    // reads.
    var users = await session.Query<UserDocument>().ToListAsync();

    return Results.Ok(users);
});

// Runs the web app, or a JasperFx command if one is named in args.
await app.RunJasperFxCommands(args);

public partial class Program;
