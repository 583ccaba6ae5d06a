/*
 * Session contract for a runtime: advise variables to get their changes through
 * VariableBulkChange, write values, check the user's level, query alarms and events by time
 * window, and disconnect.
 */
using System;
using System.Collections.Generic;

namespace Scada.WebEngine.Data.ScadaAPI;

public interface IRuntimeApplication
{
    event EventHandler<IVariable> VariableBulkChange;
    event EventHandler Closing;
    void BulkAdviseVariables(IEnumerable<string> variables);
    void UnadviseVariables();
    void SetValue(string variableName, object value);
    string GenerateNewSalt();
    bool CheckUserLevel(ushort level);
    IEnumerable<IAlarm> GetAlarmList(QueryFilter filter);
    IEnumerable<IEvent> GetEventList(QueryFilter filter);
    void Disconnect();
}
