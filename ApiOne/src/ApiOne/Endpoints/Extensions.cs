/*
 * Maps four HTTP POST and PUT endpoints that turn JSON request bodies into messages, publish them
 * on the Wolverine bus, write a console line and return 200 OK. Creating a user builds a
 * UserDocument with a new Guid, while renaming takes the user id from the route.
 */
using Microsoft.AspNetCore.Http;
using Marten;
using Messages;
using Wolverine;

namespace ApiOne.Endpoints;

public static class Extensions
{
    public static IEndpointRouteBuilder MapApiOneEndpoints(this IEndpointRouteBuilder endpoints)
    {
        endpoints.MapPost("/send", async (SendMessage request, IMessageBus messageBus) =>
        {
            // Publishing is awaited first, so if it throws, the console line and the OK response
            // are skipped.
            await messageBus.PublishAsync(request);
            Console.WriteLine($"Message received: {request.Message}");
            return Results.Ok();
        });
        
        endpoints.MapPost("/add", async (AddThem request, IMessageBus bus) =>
        {
            await bus.PublishAsync(request);
            Console.WriteLine($"Add Them received: {string.Join(" ", request.Numbers)}");
            return Results.Ok();
        });

        endpoints.MapPost("/users", async (UserCreate user, IMessageBus bus) =>
        {
            await bus.PublishAsync(new UserDocument(Guid.NewGuid(), user.Name));
            Console.WriteLine($"Add Them received: {user}");
            return Results.Ok();
        });
        
        endpoints.MapPut("/users/{id:guid}", async (Guid id, UserCreate user, IMessageBus bus) =>
        {
            await bus.PublishAsync(new UserNameChanged(id, user.Name));
            Console.WriteLine($"updating the user {user}");
            return Results.Ok();
        });
        
        return endpoints;
    }
}

public record UserCreate(string Name);
