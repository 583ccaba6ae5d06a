/*
 * Command-line demo: logs in with the first two arguments as user and password, then advises and
 * writes the remaining name=value arguments, printing each change reported back. It then checks
 * level 5, lists the alarms and events recorded up to the end of the writes, and disconnects.
 */
#:project ../src/WebConnector_Api/WebConnector_Api.csproj
using Scada.WebEngine.APIRuntimeConnector;
using Scada.WebEngine.ConnectorClient;
using Scada.WebEngine.Data.ScadaAPI;

ulong salt = UInt64.Parse(SaltGenerator.GetNewSaltAsString());
QueryFilter filter = new QueryFilter { From = DateTime.UtcNow };
// Both salts are the same value, so the order in which they reach the password hash cannot matter.
RuntimeApplication application = new RuntimeApplication(args[0], ConnectionContext.EncryptPassword(args[1], salt, salt), salt, salt, "Plant", "localhost");
// A limit of 2 keeps any further '=' inside the value, so "A=x=y" gives name "A" and value "x=y".
string[][] pairs = args.Skip(2).Select(arg => arg.Split('=', 2)).ToArray();
application.VariableBulkChange += (sender, variable) => Console.WriteLine(variable.Name + " = " + variable.Value);
application.Closing += (sender, e) => Console.WriteLine("Session closed");
application.BulkAdviseVariables(pairs.Select(pair => pair[0]));
foreach (string[] pair in pairs)
    application.SetValue(pair[0], pair[1]);
Console.WriteLine("Level 5 allowed: " + application.CheckUserLevel(5));
filter.To = DateTime.UtcNow;
foreach (IAlarm alarm in application.GetAlarmList(filter))
    Console.WriteLine("Alarm: " + alarm.Text);
foreach (IEvent ev in application.GetEventList(filter))
    Console.WriteLine("Event: " + ev.Text);
application.Disconnect();
