/*
 * Builds a web host with Marten document storage and Wolverine messaging over NATS, then maps the
 * API endpoints and runs.
 */
using ApiOne.Endpoints;
using Marten;
using Wolverine;
using Wolverine.Nats;

var builder = WebApplication.CreateBuilder(args);

builder.Services.AddMarten(o =>
    {
        o.Connection(builder.Configuration.GetConnectionString("marten")!);
        o.DisableNpgsqlLogging = true;
    })
    .UseLightweightSessions();

builder.Services.AddWolverine(o =>
{
    o.UseNats(builder.Configuration.GetConnectionString("nats")!);
    // Every message published from the endpoints goes to this one subject.
    o.PublishAllMessages().ToNatsSubject("api-one-service-subject");
    o.ListenToNatsSubject("api-one-customer-subject");
});

var app = builder.Build();

app.MapApiOneEndpoints();

app.Run();

public partial class Program;
