using Marten;
using Marten.Patching;
using Messages;
using Microsoft.Extensions.Logging;

/// <summary>
/// Wolverine finds these static Handle methods by their first parameter's message type.
/// </summary>
public static class MessageHandler
{
    public static void Handle(SendMessage message, ILogger logger)
    {
        logger.LogInformation("Message Published: {Message}.", message.Message);
    }

    /// <summary>
    /// The returned NumbersAdded becomes the reply; the total of 2 and 3 is 5.
    /// </summary>
    public static NumbersAdded Handle(AddThem request)
    {
        return new NumbersAdded(request.Numbers.Sum());
    }

    /// <summary>
    /// Store inserts or replaces the whole document under its id, so a repeated message overwrites
    /// rather than duplicates.
    /// </summary>
    public static async Task Handle(UserDocument user, IDocumentSession session)
    {
        // carry an up-to-date copy of the user document
        // should be the create first before applying patches
        session.Store(user);
        await session.SaveChangesAsync();
    }

    public static async Task Handle(UserNameChanged nameChanged, IDocumentSession session)
    {
        // carry an up-to-date copy of the user document
        // should already exist so just maintain the changes
        session.Patch<UserDocument>(nameChanged.Id)
            .Set(ud => ud.Name, nameChanged.NewName);

        await session.SaveChangesAsync();
    }
}
