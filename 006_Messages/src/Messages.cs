using System;
using System.Collections.Generic;

namespace Messages;

/// <summary>
/// Record equality compares the Numbers list by reference, not contents.
/// </summary>
public record AddThem(List<int> Numbers);
public record NumbersAdded(int Sum);
public record SendMessage(string Message);
public record UserDocument(Guid Id, string Name);
public record UserNameChanged(Guid Id, string NewName);
