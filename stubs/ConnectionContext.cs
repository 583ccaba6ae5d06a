// Stand-in for the zenon connector client and its runtime: a runtime in this process, set up by runtime.xml.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace Scada.WebEngine.ConnectorClient;

public class ConnectionException(string message) : Exception(message);
public class ScadaSystemConnectionFailedException(string message) : Exception(message);
public class ProjectNotFoundException(string message) : Exception(message);
public class LogInFailedException(string message) : Exception(message);
public class SessionCloseEventArgs : EventArgs;
public enum BulkChangeDataType { DoubleData, StringData }
public record BulkChangeEventArgs(string VariableName, BulkChangeDataType Datatype, double DoubleData, string StringData, ulong StatusBits, DateTime Timestamp);

public class ConnectionContext : IDisposable
{
    private static readonly XElement Runtime = XElement.Load(Path.Combine(AppContext.BaseDirectory, "runtime.xml"));
    private static readonly List<ConnectionContext> Sessions = [];
    private readonly XElement _project;
    private readonly XElement _user;
    private string[] _advised = [];

    public event EventHandler<SessionCloseEventArgs> SessionClosed;
    public event EventHandler<BulkChangeEventArgs> BulkChangeEvent;

    public ConnectionContext(string server, string user, string encryptedPassword, ulong serverSalt, ulong clientSalt, string project, string runtimeType)
    {
        if (server != (string)Runtime.Attribute("server"))
            throw new ConnectionException(server);
        _project = Named(Runtime, "project", project) ?? throw new ProjectNotFoundException(project);
        _user = Named(_project, "user", user);
        if (_user == null || encryptedPassword != EncryptPassword((string)_user.Attribute("password"), serverSalt, clientSalt))
            throw new LogInFailedException(user);
        Sessions.Add(this);
    }

    public static string EncryptPassword(string password, ulong serverSalt, ulong clientSalt) =>
        Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(password + serverSalt + clientSalt)));

    public bool CheckLevel(ushort level) => (int)_user.Attribute("level") >= level;

    public void BulkAdviseVariables(string[] variables) => _advised = _advised.Union(variables).ToArray();

    public void BulkUnadvise() => _advised = [];

    public void SetValue(string name, double value, string text, ulong statusBits, DateTime timestamp)
    {
        _project.Add(Record("Event", name, _user.Attribute("name").Value + " set " + name + " to " + text, timestamp));
        XAttribute limit = Named(_project, "variable", name)?.Attribute("limit");
        if (limit != null && value > (double)limit)
            _project.Add(Record("Alarm", name, name + " above " + limit.Value, timestamp));
        BulkChangeDataType type = Double.TryParse(text, out _) ? BulkChangeDataType.DoubleData : BulkChangeDataType.StringData;
        BulkChangeEventArgs change = new BulkChangeEventArgs(name, type, value, text, statusBits, timestamp);
        foreach (ConnectionContext session in Sessions.Where(s => s._project == _project && s._advised.Contains(name)).ToList())
            session.BulkChangeEvent?.Invoke(session, change);
    }

    public void GetAlarmList(string filterXml, out string result) => result = List("Alarm", filterXml);

    public void GetEventList(string filterXml, out string result) => result = List("Event", filterXml);

    public void Dispose()
    {
        Sessions.Remove(this);
        SessionClosed?.Invoke(this, new SessionCloseEventArgs());
    }

    public static void CloseFinally()
    {
        foreach (ConnectionContext session in Sessions.ToList())
            session.Dispose();
    }

    private static XElement Named(XElement parent, string kind, string name) =>
        parent.Elements(kind).FirstOrDefault(e => (string)e.Attribute("name") == name);

    private static XElement Record(string kind, string name, string text, DateTime timestamp) =>
        new XElement(kind, new XElement("VariableName", name), new XElement("Text", text), new XElement("Timestamp", timestamp));

    private string List(string kind, string filterXml)
    {
        XElement filter = XElement.Parse(filterXml);
        return new XElement("ArrayOf" + kind, _project.Elements(kind).Where(e => (DateTime)e.Element("Timestamp") >= (DateTime)filter.Element("From")
            && (DateTime)e.Element("Timestamp") <= (DateTime)filter.Element("To"))).ToString();
    }
}
