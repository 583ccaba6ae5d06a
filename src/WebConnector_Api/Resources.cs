/*
 * Fixed English message texts for connection and log-in failures.
 */
namespace Scada.WebEngine.Localization;

public static class Resources
{
    public const string APIRuntimeConnector_Exception_UserNameMissing = "User name, password or salt missing.";
    /// <summary>
    /// {0} is a composite format placeholder that string.Format fills, here with a server name;
    /// shown without formatting, the braces stay in the text.
    /// </summary>
    public const string APIRuntimeConnector_Exception_NoConnectionCanBeEstablished = "No connection to {0}.";
    public const string APIRuntimeConnector_Exception_SystemNotAvailable = "Runtime not available.";
    public const string APIRuntimeConnector_Exception_ProjectNotFound = "Project {0} not found.";
    public const string APIRuntimeConnector_Exception_LogInFailed = "Log-in failed.";
}
