/*
 * Connection failures need an inner exception; log-in failures may leave it null.
 */
using System;

namespace Scada.WebEngine.Data.ScadaAPI;

public class ScadaConnectionException(string message, Exception inner) : Exception(message, inner);

public class ScadaLogInException(string message, Exception inner = null) : Exception(message, inner);
