/*
 * Wraps a list of integers in a positional record.
 */
namespace Messages;

/// <summary>
/// Equality compares list references, not the lists' elements.
/// </summary>
public record AddThem(List<int> Numbers);
