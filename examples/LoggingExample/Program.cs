/*
 * Builds a logger that writes to the console, a rolling file and a crash file in one folder. It
 * logs each command-line message at Info, then one warning, one error and one fatal entry. Finally
 * it lowers console verbosity and prints the log location the logger reports.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Logging;
using Utility;

// The folder and at least one message are both required.
if (args.Length < 2)
{
    Console.WriteLine("usage: LoggingExample <log folder> <message> [message ...]");
    return;
}

var folder = args[0];
var logger = LoggerFactory.CreateLogger("LoggingExample",
                                        new List<Tuple<LogType, string>>
                                        {
                                            Tuple.Create(LogType.ConsoleLog, folder),
                                            Tuple.Create(LogType.RollingLog, Path.Combine(folder, "rolling.log")),
                                            Tuple.Create(LogType.CrashLog, Path.Combine(folder, "crash.log"))
                                        },
                                        includeSessionTags: true);

foreach (var message in args.Skip(1))
{
    logger.Info(message);
}

logger.Warning("A warning.");
logger.Error("An error.", new InvalidOperationException("Something failed."));
logger.Fatal("A fatal error.", new Exception("Fatal cause."), new[] {"extra info 1", "extra info 2"});

// Quiet hides Info entries on the console, while warnings and higher levels still show there.
logger.SetVerbosity(Verbosity.Quiet);
logger.Info("This Info is below Quiet and does not reach the console.");

Console.WriteLine(logger.GetLogLocation());
