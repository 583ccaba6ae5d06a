/*
 * Read-only event and alarm contracts with settable implementations; an alarm adds no members to
 * an event.
 */
using System;

namespace Scada.WebEngine.Data.ScadaAPI;

public interface IEvent
{
    string VariableName { get; }
    string Text { get; }
    DateTime Timestamp { get; }
}

public interface IAlarm : IEvent;

public class Event : IEvent
{
    public string VariableName { get; set; }
    public string Text { get; set; }
    public DateTime Timestamp { get; set; }
}

public class Alarm : Event, IAlarm;
