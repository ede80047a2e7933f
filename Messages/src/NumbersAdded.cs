/*
 * Carries one integer in a positional record with value-based equality.
 */
namespace Messages;

public record NumbersAdded(int Sum);
