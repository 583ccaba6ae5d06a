/*
 * Checks RuntimeApplication against the runtime described by runtime.xml: log-in outcomes and user
 * levels, delivery of advised changes, session closing, and time-filtered alarm and event lists.
 * Sessions and written records stay in static state shared across tests, so each test opens fresh
 * sessions and uses narrow time windows.
 */
using System;
using System.Collections.Generic;
using Scada.WebEngine.APIRuntimeConnector;
using Scada.WebEngine.ConnectorClient;
using Scada.WebEngine.Data.ScadaAPI;
using Xunit;

namespace Tests;

public class RuntimeApplicationTests
{
    /// <summary>
    /// EncryptPassword gets the salts as 2 then 1, the constructor as 1 then 2; the hash appends
    /// the salts in order, so swapping either pair fails the password check.
    /// </summary>
    private static RuntimeApplication LogIn(string user, string password, string project = "Plant") =>
        new RuntimeApplication(user, ConnectionContext.EncryptPassword(password, 2, 1), 1, 2, project, "localhost");

    [Fact]
    public void LogInChecksPasswordProjectAndLevel()
    {
        Assert.Throws<ScadaLogInException>(() => LogIn("admin", "wrong"));
        // Mill is not a project in runtime.xml, and the failure surfaces as
        // ScadaConnectionException.
        Assert.Throws<ScadaConnectionException>(() => LogIn("admin", "admin", "Mill"));
        Assert.True(LogIn("admin", "admin").CheckUserLevel(5));
        Assert.False(LogIn("operator", "op").CheckUserLevel(5));
    }

    [Fact]
    public void AdvisedVariablesArriveUntilUnadviseAndSessionsClose()
    {
        RuntimeApplication watcher = LogIn("operator", "op");
        RuntimeApplication writer = LogIn("admin", "admin");
        List<object> values = new List<object>();
        watcher.VariableBulkChange += (sender, variable) => values.Add(variable.Value);
        watcher.BulkAdviseVariables(new[] { "Tank.Level", "Tank.Name" });
        writer.SetValue("Tank.Level", 95);
        writer.SetValue("Tank.Name", "Pump");
        watcher.UnadviseVariables();
        writer.SetValue("Tank.Level", 10);
        // The int 95 arrives as the double 95.0, and the write of 10 after UnadviseVariables is
        // absent.
        Assert.Equal(new object[] { 95.0, "Pump" }, values);
        int closed = 0;
        watcher.Closing += (sender, e) => closed++;
        writer.Closing += (sender, e) => closed++;
        watcher.Disconnect();
        Assert.Equal(1, closed);
        // CloseFinally closes writer, the only session left open with a counting handler.
        RuntimeApplication.CloseFinally();
        Assert.Equal(2, closed);
    }

    [Fact]
    public void ListsHoldOnlyWritesWithinTheFilter()
    {
        RuntimeApplication application = LogIn("admin", "admin");
        application.SetValue("Tank.Level", 99);
        // From is taken after the 99 write, so only the 95 write and its alarm fall inside the
        // window.
        QueryFilter filter = new QueryFilter { From = DateTime.UtcNow };
        application.SetValue("Tank.Level", 95);
        filter.To = DateTime.UtcNow;
        Assert.Equal("Tank.Level above 90", Assert.Single(application.GetAlarmList(filter)).Text);
        Assert.Equal("admin set Tank.Level to 95", Assert.Single(application.GetEventList(filter)).Text);
    }
}
