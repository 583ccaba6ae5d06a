/*
 * Wraps a connector-server session behind IRuntimeApplication. The constructor validates the
 * credentials, opens a ConnectionContext and subscribes to its session-closed and bulk-change
 * events. Those events are raised again as Closing and VariableBulkChange, with this object as the
 * sender and each bulk change turned into a Variable. Advising, writing, level checks and alarm or
 * event queries are all forwarded to the one context field, which Disconnect disposes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Scada.WebEngine.Data.ScadaAPI;
using Scada.WebEngine.ConnectorClient;
using Scada.WebEngine.Localization;
using NLog;

namespace Scada.WebEngine.APIRuntimeConnector
{
    public class RuntimeApplication : IRuntimeApplication
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Assigned once in Construct; every instance method below relies on it, so an instance
        /// only exists if the context was created.
        /// </summary>
        private ConnectionContext _connectionContext;

        public RuntimeApplication(string username, string encryptedPassword, 
            ulong clientSalt, ulong serverSalt, string projectName, string connectorServer)
        {
            Construct(connectorServer, username, encryptedPassword, serverSalt, clientSalt, projectName);
        }

        private void Construct(string connectorServer, string username, string encryptedPassword, ulong serverSalt, ulong clientSalt, string projectName)
        {
            // Fails fast before any network attempt: an empty username or password, or a zero for
            // either salt, raises a login exception instead of a connection one.
            if (String.IsNullOrEmpty(username) || String.IsNullOrEmpty(encryptedPassword) || serverSalt == 0 || clientSalt == 0)
                throw new ScadaLogInException(Resources.APIRuntimeConnector_Exception_UserNameMissing);

            // Translates connector failures into two public exception types, keeping the original
            // as the inner exception. Server, system and project problems become
            // ScadaConnectionException, and a rejected login becomes ScadaLogInException. Any
            // other exception passes through unchanged.
            try
            {
                _connectionContext = new ConnectionContext
                (connectorServer, username, encryptedPassword, serverSalt, clientSalt, projectName, "zenonV6");
                // Handlers are attached only after the context has been built, so a failed
                // construction leaves no subscriptions behind.
                _connectionContext.SessionClosed += _connectionContext_SessionClosed;
                _connectionContext.BulkChangeEvent += _connectionContext_BulkChangeEvent;
            }
            catch (Scada.WebEngine.ConnectorClient.ConnectionException exception)
            {
                throw new ScadaConnectionException(String.Format(Resources.APIRuntimeConnector_Exception_NoConnectionCanBeEstablished, connectorServer), exception);
            }
            catch (ScadaSystemConnectionFailedException exception)
            {
                throw new ScadaConnectionException(Resources.APIRuntimeConnector_Exception_SystemNotAvailable, exception);
            }
            catch (ProjectNotFoundException exception)
            {
                throw new ScadaConnectionException(String.Format(Resources.APIRuntimeConnector_Exception_ProjectNotFound, projectName), exception);
            }
            catch (LogInFailedException exception)
            {
                throw new ScadaLogInException(Resources.APIRuntimeConnector_Exception_LogInFailed, exception);
            }
        }

        void _connectionContext_BulkChangeEvent(object sender, BulkChangeEventArgs e)
        {
            // Copying the delegate into a local first means a subscriber removed between the null
            // check and the call cannot cause a null invocation.
            EventHandler<IVariable> ev = VariableBulkChange;
            if (ev != null)
            {
                object val;

                // Only DoubleData yields a boxed double, for example 42.5. Every other data type
                // passes StringData through as the value.
                switch (e.Datatype)
                {
                    case BulkChangeDataType.DoubleData:
                        val = e.DoubleData;
                        break;
                    default:
                        val = e.StringData;
                        break;
                }

                Variable variable = new Variable(e.VariableName, val, e.StatusBits, e.Timestamp);

                ev(this, variable);
            }

        }

        void _connectionContext_SessionClosed(object sender, SessionCloseEventArgs e)
        {
            EventHandler ev = Closing;
            if (ev != null)
            {
                ev(this, e);
            }
        }

        public event EventHandler<IVariable> VariableBulkChange;

        public void BulkAdviseVariables(IEnumerable<string> variables)
        {
            _connectionContext.BulkAdviseVariables(variables.ToArray<string>());
        }

        public void UnadviseVariables()
        {
            _connectionContext.BulkUnadvise();
        }

        public void SetValue(string variableName, object value)
        {
            double d;
            // The result of TryParse is ignored, so an unparsable value leaves d at 0. For
            // example, "12.5" sends 12.5 and "12.5", while "On" sends 0 and "On". Both the number
            // and the text are passed on, with status 0 and the current UTC time.
            Double.TryParse(value.ToString(), out d);

            _connectionContext.SetValue(variableName, d, value.ToString(), 0, DateTime.UtcNow);
        }

        /// <summary>
        /// Is sent when the session is closed
        /// </summary>
        public event EventHandler Closing;

        public string GenerateNewSalt()
        {
            return SaltGenerator.GetNewSaltAsString();
        }

        public bool CheckUserLevel(ushort level)
        {
            return _connectionContext.CheckLevel(level);
        }

        public IEnumerable<IAlarm> GetAlarmList(QueryFilter filter)
        {
            // The filter travels as XML, and the reply is an XML string deserialized into a List
            // of Alarm.
            String filterData = filter.ToXml();

            List<Alarm> list = null;
            try
            {
                String out_res;
                _connectionContext.GetAlarmList(filterData, out out_res);
                XmlTextReader reader = new XmlTextReader(new StringReader(out_res));
                // With no resolver, the reader fetches no external DTDs or entities referenced by
                // the reply.
                reader.XmlResolver = null;

                XmlSerializer serializer = new XmlSerializer(typeof(List<Alarm>));
                list = (List<Alarm>)serializer.Deserialize(reader);
            }
            catch (Exception e)
            {
                // Failures in the query or in deserialization are only logged. Callers get an
                // empty list and cannot tell a failure apart from no alarms.
                Logger.Error(e, e.Message);
            }

            // Guarantees a non-null result, including when deserialization yields null.
            if (list == null)
                list = new List<Alarm>();

            return list;
        }

        public IEnumerable<IEvent> GetEventList(QueryFilter filter)
        {
            // Works like GetAlarmList, but deserializes the reply as a List of Event, with the
            // same logging and empty-list fallback.
            String filterData = filter.ToXml();

            List<Event> list = null;
            try
            {
                String out_res;
                _connectionContext.GetEventList(filterData, out out_res);
                XmlTextReader reader = new XmlTextReader(new StringReader(out_res));
                reader.XmlResolver = null;

                XmlSerializer serializer = new XmlSerializer(typeof(List<Event>));
                list = (List<Event>)serializer.Deserialize(reader);
            }
            catch (Exception e)
            {
                Logger.Error(e, e.Message);
            }

            if (list == null)
                list = new List<Event>();

            return list;
        }

        /// <summary>
        /// Disconnects from the Process
        /// </summary>
        public void Disconnect()
        {
            // Disposes the shared context, so the other instance methods should not be called
            // afterwards.
            _connectionContext.Dispose();
        }

        public static void CloseFinally()
        {
            // Static and independent of any instance; it only forwards to
            // ConnectionContext.CloseFinally.
            ConnectionContext.CloseFinally();
        }
    }
}
