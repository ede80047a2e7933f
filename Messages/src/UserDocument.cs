/*
 * Pairs a Guid with a name string in an immutable positional record.
 */
namespace Messages;

public record UserDocument(Guid Id, string Name);
