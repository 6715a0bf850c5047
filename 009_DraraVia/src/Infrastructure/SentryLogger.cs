/*
 * Writes exceptions and log messages to standard error, prefixing each line with an [ERROR] or
 * [LOG] tag.
 */
namespace DraraVia.Services;

using System;

public class SentryLogger : ISentryLogger
{
    public void LogException(Exception e)
    {
        Console.Error.WriteLine($"[ERROR] {e}");
    }

    public void Log(string s)
    {
        Console.Error.WriteLine($"[LOG] {s}");
    }
}
