/*
 * Logging contract: four severity levels, a console verbosity setter, and a query for where logs
 * are written.
 */
using System;
using System.Collections.Generic;

namespace Utility
{
    public interface ILogging
    {
        void Info(string message);

        void Warning(string message);

        void Error(string message, Exception exception = null);

        void Fatal(string message, Exception exception, IEnumerable<string> extraInfo = null);

        void SetVerbosity(Verbosity verbosity);

        string GetLogLocation();
    }
}
