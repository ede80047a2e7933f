using Microsoft.AspNetCore.Http;
using Marten;
using Message;
using Messages;
using Wolverine;

namespace ApiOne.Endpoints;

public static class Extensions
{
    public static IEndpointRouteBuilder MapApiOneEndpoints(this IEndpointRouteBuilder endpoints)
    {
        endpoints.MapPost("/send", async (SendMessage request, IMessageBus messageBus) =>
        {
            // A fresh Guid per request keeps identical contents distinct as separate messages.
            await messageBus.PublishAsync(new Message.Message(Id: Guid.NewGuid(), request.Content));
            Console.WriteLine($"Message received: {request.Content}");
            // Success means only that publishing completed, not that any receiver handled the
            // message.
            return Results.Ok();
        });
        
        endpoints.MapPost("/add", async (AddThem request, IMessageBus bus) =>
        {
            await bus.PublishAsync(new TaskRequest(1, 2));
            Console.WriteLine($"Add Them received: {request.One} {request.Two}");
            return Results.Ok();
        });

        endpoints.MapPost("/users", async (UserCreate user, IMessageBus bus) =>
        {
            await bus.PublishAsync(new CreateUser(user.Name));
            Console.WriteLine($"Add Them received: {user}");
            return Results.Ok();
        });
        
        // The guid constraint means a non-Guid id matches no route, so the handler never runs for
        // it.
        endpoints.MapPut("/users/{id:guid}", async (Guid id, UserCreate user, IMessageBus bus) =>
        {
            await bus.PublishAsync(new UpdateUser(id, user.Name));
            Console.WriteLine($"updating the user {user}");
            return Results.Ok();
        });
        
        // Returning the builder lets callers chain further mappings.
        return endpoints;
    }
}

public record UserCreate(string Name);
