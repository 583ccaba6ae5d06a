/*
 * Random salt as decimal text, from 1 to long.MaxValue minus one, never zero.
 */
using System;

namespace Scada.WebEngine.Data.ScadaAPI;

public static class SaltGenerator
{
    public static string GetNewSaltAsString() => Random.Shared.NextInt64(1, long.MaxValue).ToString();
}
