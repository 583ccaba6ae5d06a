/*
 * Read-only snapshot of a variable's name, value, status bits and timestamp; the record gives
 * value equality.
 */
using System;

namespace Scada.WebEngine.Data.ScadaAPI;

public interface IVariable
{
    string Name { get; }
    object Value { get; }
    ulong StatusBits { get; }
    DateTime Timestamp { get; }
}

public record Variable(string Name, object Value, ulong StatusBits, DateTime Timestamp) : IVariable;
