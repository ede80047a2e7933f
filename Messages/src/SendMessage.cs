/*
 * Wraps one string in a record; instances with equal strings compare equal.
 */
namespace Messages;

public record SendMessage(string Message);
