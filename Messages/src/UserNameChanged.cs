/*
 * Pairs a Guid with a name string; equality compares both values.
 */
namespace Messages;

public record UserNameChanged(Guid Id, string NewName);
