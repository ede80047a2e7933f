/*
 * Message handlers: three log the incoming message through the supplied logger, and the AddThem
 * handler answers with a NumbersAdded carrying the sum of the request's numbers.
 */
using Messages;
using Microsoft.Extensions.Logging;
using Wolverine;
using Wolverine.Attributes;

public static class MessageHandler {
    public static void Handle(SendMessage message, Microsoft.Extensions.Logging.ILogger logger) 
        => logger.LogInformation("Sent: {MessageReceived}", message.Message);
    public static void Handle(UserDocument user, Microsoft.Extensions.Logging.ILogger logger) 
        => logger.LogInformation("Got user: {User}", user);
    public static void Handle(UserNameChanged change, Microsoft.Extensions.Logging.ILogger logger) 
        => logger.LogInformation("User {Id} changed name to {NewName}", change.Id, change.NewName);
    public static NumbersAdded Handle(AddThem request) 
        => new NumbersAdded(addTheseNumbers(request.Numbers.ToArray()));

    /// <summary>
    /// Sums with plain int addition, so an overflow wraps in an unchecked context; an empty
    /// sequence gives 0, and {2, 3, 4} gives 9.
    /// </summary>
    private static int addTheseNumbers(params int[] numbers) {
        int sum = 0;
        foreach (var number in numbers) {
            sum += number;
        }
        return sum;
    }
}
