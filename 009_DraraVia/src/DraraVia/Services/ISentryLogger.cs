/*
 * Declares logging either an exception or a plain message.
 */
using System;

namespace DraraVia.Services;

public interface ISentryLogger
{
    void LogException(Exception e);

    void Log(string s);
}
