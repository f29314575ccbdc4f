/*
 * Wraps a log4net logger that writes to the file and console destinations the caller picks. The
 * constructor turns each (LogType, path) pair into a layout, a level filter and an appender
 * attached directly to the named logger, and records file paths for GetLogLocation. Info, Warning,
 * Error and Fatal forward to that logger. SetVerbosity later finds the console appender among the
 * logger's appenders and swaps its filters, so it needs a ConsoleLog entry to have been passed to
 * the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Filter;
using log4net.Layout;
using log4net.Repository.Hierarchy;
using Utility;

namespace Logging
{
    public class Logger : ILogging
    {
        private readonly ILog _logger;
        /// <summary>
        /// Paths of crash and rolling log files in the order they were given; console entries add
        /// nothing here.
        /// </summary>
        private readonly List<string> _logLocations;

        public Logger(string name, IEnumerable<Tuple<LogType, string>> logTypesAndLocations, bool includeSessionTags, bool logAll)
        {
            _logLocations = new List<string>();

            _logger = LogManager.GetLogger(name);
            // Direct cast, so a logger not from a log4net hierarchy repository throws
            // InvalidCastException here.
            var logger = (log4net.Repository.Hierarchy.Logger)_logger.Logger;

            // One filter instance is shared by every appender created in this loop.
            var levelFilter = GetLevelFilterForLogAll(logAll);
            foreach (var logTypeAndLocation in logTypesAndLocations)
            {
                var logType = logTypeAndLocation.Item1;

                PatternLayout layout;

                switch (logType)
                {
                    case LogType.CrashLog:
                        layout = new PatternLayout {ConversionPattern = ResourceStrings.ResolveString(10184)};
                        // Called only after layout is assigned, because the local function reads
                        // it.
                        CreateAppenderAndAddToLogger();
                        break;
                    case LogType.RollingLog:
                        // Rolling entries hold only the message text, with no date or level
                        // prefix.
                        layout = new PatternLayout {ConversionPattern = "%message%newline"};

                        if (includeSessionTags)
                        {
                            // log4net writes the header when the appender opens the file and the
                            // footer when it closes it.
                            layout.Header = $"{ResourceStrings.ResolveString(9857)}{Environment.NewLine}";
                            layout.Footer = $"{ResourceStrings.ResolveString(9873)}{Environment.NewLine}";
                        }

                        layout.ActivateOptions();

                        // With size rolling, once the file passes 4096KB it becomes a numbered
                        // backup and a new file starts; at most 9 backups are kept, so up to ten
                        // files of about 4 MB. StaticLogFileName keeps the active file at the
                        // given path, and MinimalLock opens the file only for each write.
                        RollingFileAppender appender = new RollingFileAppender
                                                       {
                                                           Name = ResourceStrings.ResolveString(9891),
                                                           AppendToFile = true,
                                                           File = logTypeAndLocation.Item2,
                                                           Layout = layout,
                                                           MaxSizeRollBackups = 9,
                                                           MaximumFileSize = "4096KB",
                                                           RollingStyle = RollingFileAppender.RollingMode.Size,
                                                           StaticLogFileName = true,
                                                           ImmediateFlush = true,
                                                           LockingModel = new FileAppender.MinimalLock()
                                                       };

                        appender.AddFilter(levelFilter);
                        appender.ActivateOptions();

                        logger.AddAppender(appender);

                        _logLocations.Add(logTypeAndLocation.Item2);
                        break;
                    case LogType.ConsoleLog:
                        var consoleLayout = new PatternLayout() {ConversionPattern = "[%date] [%-5level] %message%newline"};
                        consoleLayout.ActivateOptions();

                        var consoleAppender = new ConsoleAppender()
                                              {
                                                  Name = ResourceStrings.ResolveString(9936),
                                                  Layout = consoleLayout
                                              };

                        consoleAppender.AddFilter(levelFilter);
                        // Filters run in order. The range filter accepts events in its range and
                        // denies the others, so DenyAll after it only drops what nothing decided.
                        consoleAppender.AddFilter(new DenyAllFilter());
                        consoleAppender.ActivateOptions();

                        logger.AddAppender(consoleAppender);

                        break;
                    default: //We don't do anything for Unknown log type
                        break;
                }

                // Captures layout, logger and the current loop entry; it builds a plain
                // FileAppender, so the crash log is never rolled.
                void CreateAppenderAndAddToLogger()
                {
                    layout.ActivateOptions();

                    var appender = new FileAppender
                                   {
                                       Name = ResourceStrings.ResolveString(10035),
                                       AppendToFile = true,
                                       File = logTypeAndLocation.Item2,
                                       Layout = layout,
                                       ImmediateFlush = true,
                                       LockingModel = new FileAppender.MinimalLock()
                                   };

                    appender.AddFilter(levelFilter);
                    appender.ActivateOptions();

                    logger.AddAppender(appender);
                    _logLocations.Add(logTypeAndLocation.Item2);
                }

                // Runs for every entry after the switch, including console and unknown types, with
                // that entry's path.
                FilePermissions.GrantEveryoneAccess(logTypeAndLocation.Item2);
            }

            // Turns on logging for the repository. The appenders stay off the root, so only this
            // logger and loggers named under it reach them.
            logger.Hierarchy.Configured = true;
        }

        public void Info(string message)
        {
            _logger?.Info(message);
        }

        public void Warning(string message)
        {
            _logger?.Warn(message);
        }

        public void Error(string message, Exception exception = null)
        {
            _logger?.Error(message, exception);
        }

        public virtual void Fatal(string message, Exception exception, IEnumerable<string> extraInfo = null)
        {
            if (_logger == null)
            {
                return;
            }

            var messageToLog = message;

            if (extraInfo != null)
            {
                // Adds each extra line after a newline: message "A" with extraInfo ["x","y"] gives
                // "A", "x" and "y" on three lines; an empty sequence leaves the message unchanged.
                messageToLog = extraInfo.Aggregate(messageToLog, (current, info) => $"{current}{Environment.NewLine}{info}");
            }

            _logger.Fatal(messageToLog, exception);
        }

        public void SetVerbosity(Verbosity verbosity)
        {
            // Starts as Info..Fatal and only LevelMin changes below, so Debug is dropped at every
            // verbosity.
            var levelFilter = GetLevelFilterForLogAll(false);

            // Throws ApplicationException when there is no console appender; file appenders are
            // not touched and keep their constructor filter.
            var appender = GetConsoleAppender();

            // The existing filters, including DenyAll, are cleared and only the range filter is
            // added back. It denies events outside its range by itself.
            appender.ClearFilters();

            // Each level raises the minimum: Quiet passes Warn and above, Silent Error and above,
            // Critical only Fatal; Normal and any other value pass Info and above.
            switch (verbosity)
            {
                case Verbosity.Quiet:
                    levelFilter.LevelMin = Level.Warn;
                    break;
                case Verbosity.Silent:
                    levelFilter.LevelMin = Level.Error;
                    break;
                case Verbosity.Critical:
                    levelFilter.LevelMin = Level.Fatal;
                    break;
                case Verbosity.Normal:
                default:
                    levelFilter.LevelMin = Level.Info;
                    break;
            }

            // After the new filter is in place, the configuration-changed event is raised on the
            // default repository.
            appender.AddFilter(levelFilter);

            ((Hierarchy)LogManager.GetRepository()).RaiseConfigurationChanged(EventArgs.Empty);
        }

        public string GetLogLocation()
        {
            // Paths are joined with ";": two files give "a.log;b.log", and none gives an empty
            // string.
            return string.Join(";", _logLocations);
        }

        private LevelRangeFilter GetLevelFilterForLogAll(bool logAll)
        {
            // With AcceptOnMatch, in-range events are accepted at once and skip later filters;
            // out-of-range events are denied.
            var levelFilter = new LevelRangeFilter {AcceptOnMatch = true};

            if (logAll)
            {
                levelFilter.LevelMin = Level.Debug;
                levelFilter.LevelMax = Level.Fatal;
            }
            else
            {
                levelFilter.LevelMin = Level.Info;
                levelFilter.LevelMax = Level.Fatal;
            }

            return levelFilter;
        }

        private ConsoleAppender GetConsoleAppender()
        {
            // Uses as, so a non-hierarchy logger becomes an ApplicationException instead of a cast
            // error.
            var logger = _logger.Logger as log4net.Repository.Hierarchy.Logger;

            if (logger == null)
            {
                throw new ApplicationException(Strings.InvalidLoggerMessage);
            }

            // Returns the first console appender found in the logger's list.
            foreach (var appender in logger.Appenders)
            {
                if (appender is ConsoleAppender consoleAppender)
                {
                    return consoleAppender;
                }
            }

            throw new ApplicationException(Strings.InvalidLoggerMessage);
        }
    }
}
