/*
 * Exercises LoggerFactory.CreateLogger on Unix by building loggers from lists of log type and path
 * pairs, then checking what reaches files, the console and file modes. xUnit makes a new instance
 * per test, so each test gets its own temp folder and a unique logger name, and loggers from
 * separate tests never share appenders. Console output is caught by swapping Console.Out around
 * the logging calls. Expected text is built with Environment.NewLine.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.Versioning;
using log4net;
using Logging;
using Utility;
using Xunit;

// The log4net repository and the console are process-wide, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Logging.Tests
{
    /// <summary>
    /// The permission assertions read Unix file modes.
    /// </summary>
    [UnsupportedOSPlatform("windows")]
    public class LoggerTests
    {
        /// <summary>
        /// Octal 0666, the six bits that GrantEveryoneAccess ORs in.
        /// </summary>
        private const UnixFileMode EveryoneReadWrite = UnixFileMode.UserRead | UnixFileMode.UserWrite |
                                                       UnixFileMode.GroupRead | UnixFileMode.GroupWrite |
                                                       UnixFileMode.OtherRead | UnixFileMode.OtherWrite;

        private static readonly string NL = Environment.NewLine;

        private readonly string _folder = Directory.CreateTempSubdirectory("LoggingTests").FullName;
        private readonly string _name = "test-" + Guid.NewGuid().ToString("N");

        private string PathOf(string file) => Path.Combine(_folder, file);

        /// <summary>
        /// Converts the entries to the list the factory expects and always uses this test's logger
        /// name.
        /// </summary>
        private ILogging Create(bool includeSessionTags, params Tuple<LogType, string>[] entries) =>
            LoggerFactory.CreateLogger(_name, entries.ToList(), includeSessionTags);

        /// <summary>
        /// Only writes that go through Console.Out while the action runs are caught. The finally
        /// block restores the real console even if the action throws.
        /// </summary>
        private static string CaptureConsole(Action action)
        {
            var original = Console.Out;
            var writer = new StringWriter();
            Console.SetOut(writer);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(original);
            }

            return writer.ToString();
        }

        // Console lines without their "[date] " prefix.
        private static IEnumerable<string> ConsoleLines(string output) =>
            output.Split(NL, StringSplitOptions.RemoveEmptyEntries)
                  .Select(line => line.StartsWith("[") ? line.Substring(line.IndexOf("] ") + 2) : line);

        /// <summary>
        /// The dll gets a unique name so the runtime cannot already have it loaded. Assembly.Load
        /// then finds it only through a resolve handler that looks in the App folder beside the
        /// Logging assembly.
        /// </summary>
        [Fact]
        public void CreateLogger_EnablesLoadingDllsFromTheAppFolder()
        {
            var dllName = "AppDll" + Guid.NewGuid().ToString("N");
            var appFolder = Path.Combine(Path.GetDirectoryName(typeof(LoggerFactory).Assembly.Location)!, "App");
            Directory.CreateDirectory(appFolder);
            // PersistedAssemblyBuilder writes a real assembly file containing one public type,
            // Marker.
            var builder = new PersistedAssemblyBuilder(new AssemblyName(dllName), typeof(object).Assembly);
            builder.DefineDynamicModule(dllName).DefineType("Marker", TypeAttributes.Public).CreateType();
            builder.Save(Path.Combine(appFolder, dllName + ".dll"));

            var logger = LoggerFactory.CreateLogger(_name, new List<Tuple<LogType, string>>(), false, true);

            Assert.NotNull(logger);
            Assert.NotNull(Assembly.Load(new AssemblyName(dllName)).GetType("Marker"));
        }

        [Fact]
        public void CrashLog_WritesTheFileAndReportsItsPath()
        {
            var crash = PathOf("crash.log");
            var logger = Create(false, Tuple.Create(LogType.CrashLog, crash));

            logger.Info("message");

            // The crash file holds only the resolved string 10184; the Info message does not
            // appear in it.
            Assert.Equal(ResourceStrings.ResolveString(10184), File.ReadAllText(crash));
            Assert.Equal(crash, logger.GetLogLocation());
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void RollingLog_WritesSessionTagsOnlyWhenAsked(bool includeSessionTags)
        {
            var rolling = PathOf("rolling.log");
            var logger = Create(includeSessionTags, Tuple.Create(LogType.RollingLog, rolling));

            logger.Info("hello");
            ((log4net.Repository.Hierarchy.Logger)LogManager.GetLogger(typeof(LoggerFactory).Assembly, _name).Logger).RemoveAllAppenders();

            // The file is read only after the appenders were removed above, which closes them.
            // With tags on, the file holds 9857, the message and 9873, each on its own line; with
            // tags off, it holds just the message.
            var expected = includeSessionTags
                               ? $"{ResourceStrings.ResolveString(9857)}{NL}hello{NL}{ResourceStrings.ResolveString(9873)}{NL}"
                               : $"hello{NL}";
            Assert.Equal(expected, File.ReadAllText(rolling));
            Assert.Equal(rolling, logger.GetLogLocation());
        }

        [Fact]
        public void ConsoleLog_WritesOneEntryALineAndReportsNoPath()
        {
            // The console entry is given a folder as its path, yet it adds nothing to the reported
            // location.
            var logger = Create(false, Tuple.Create(LogType.ConsoleLog, _folder));

            var output = CaptureConsole(() =>
            {
                logger.Info("first");
                logger.Info("second");
            });

            // Once the date prefix is stripped, each line starts with the level padded to five
            // characters, as in "[INFO ] first".
            Assert.Equal(new[] {"[INFO ] first", "[INFO ] second"}, ConsoleLines(output));
            Assert.Equal("", logger.GetLogLocation());
        }

        [Fact]
        public void UnknownType_AddsNoOutputButItsPathGetsThePermissionCall()
        {
            var unknown = PathOf("unknown.log");
            File.WriteAllText(unknown, "");
            // The file starts as 0600 and has no execute bits, so the OR in GrantEveryoneAccess
            // leaves exactly 0666. That allows an exact comparison below without a mask.
            File.SetUnixFileMode(unknown, UnixFileMode.UserRead | UnixFileMode.UserWrite);
            var logger = Create(false, Tuple.Create(LogType.Unknown, unknown));

            // An Unknown entry attaches no output, so nothing is written to its file.
            logger.Info("message");

            Assert.Equal("", File.ReadAllText(unknown));
            Assert.Equal("", logger.GetLogLocation());
            Assert.Equal(EveryoneReadWrite, File.GetUnixFileMode(unknown));
        }

        [Fact]
        public void MessageCalls_ReachEveryOutputOnce()
        {
            var rolling = PathOf("rolling.log");
            var logger = Create(false, Tuple.Create(LogType.RollingLog, rolling), Tuple.Create(LogType.ConsoleLog, _folder));

            var output = CaptureConsole(() =>
            {
                logger.Info("info");
                logger.Warning("warning");
                logger.Error("error", new InvalidOperationException("bad"));
                logger.Fatal("fatal", new Exception("cause"), new[] {"extra 1", "extra 2"});
                // A logger outside this test's name hierarchy writes to neither output; "other" is
                // absent from both expectations.
                LogManager.GetLogger(typeof(LoggerTests).Assembly, "other-" + _name).Info("other");
            });

            // Exceptions that were never thrown have no stack trace, so each renders as one "Type:
            // message" line. Fatal writes its extra lines before the exception.
            var bodies = new[] {"System.InvalidOperationException: bad", "fatal", "extra 1", "extra 2", "System.Exception: cause"};
            Assert.Equal(new[] {"info", "warning", "error"}.Concat(bodies), File.ReadAllLines(rolling));
            // On the console, only the first line of an entry carries a level. Exception and
            // extra-info lines follow bare and do not start with "[", so ConsoleLines leaves them
            // unchanged.
            Assert.Equal(new[] {"[INFO ] info", "[WARN ] warning", "[ERROR] error", bodies[0], "[FATAL] fatal"}.Concat(bodies.Skip(2)),
                         ConsoleLines(output));
        }

        [Fact]
        public void Fatal_WithoutExtraInfo_LogsTheMessageUnchanged()
        {
            var rolling = PathOf("rolling.log");
            var logger = Create(false, Tuple.Create(LogType.RollingLog, rolling));

            logger.Fatal("fatal", new Exception("cause"));

            // Without extra info, the fatal entry is just the message followed by the exception
            // line.
            Assert.Equal($"fatal{NL}System.Exception: cause{NL}", File.ReadAllText(rolling));
        }

        [Theory]
        [InlineData(Verbosity.Normal, 0)]
        [InlineData(Verbosity.Quiet, 1)]
        [InlineData(Verbosity.Silent, 2)]
        [InlineData(Verbosity.Critical, 3)]
        public void SetVerbosity_SetsTheConsolesLowestLevel(Verbosity verbosity, int lowest)
        {
            var logger = Create(false, Tuple.Create(LogType.ConsoleLog, _folder));

            var output = CaptureConsole(() =>
            {
                logger.SetVerbosity(verbosity);
                logger.Info("m");
                logger.Warning("m");
                logger.Error("m");
                logger.Fatal("m", null);
            });

            // The second argument counts how many of the lowest levels are hidden. For example,
            // Silent with 2 skips INFO and WARN, leaving ERROR and FATAL.
            Assert.Equal(new[] {"[INFO ] m", "[WARN ] m", "[ERROR] m", "[FATAL] m"}.Skip(lowest), ConsoleLines(output));
        }

        [Fact]
        public void SetVerbosity_WithoutConsoleLog_Throws()
        {
            var logger = Create(false, Tuple.Create(LogType.CrashLog, PathOf("crash.log")));

            // Verbosity applies to the console, so a logger with no console entry rejects the
            // call.
            var exception = Assert.Throws<ApplicationException>(() => logger.SetVerbosity(Verbosity.Quiet));

            Assert.Equal(Strings.InvalidLoggerMessage, exception.Message);
        }

        [Fact]
        public void GetLogLocation_JoinsTheFilePaths()
        {
            var crash = PathOf("crash.log");
            var rolling = PathOf("rolling.log");
            var logger = Create(false,
                                Tuple.Create(LogType.CrashLog, crash),
                                Tuple.Create(LogType.ConsoleLog, _folder),
                                Tuple.Create(LogType.RollingLog, rolling),
                                Tuple.Create(LogType.Unknown, PathOf("unknown.log")));

            // Only the crash and rolling files are reported, joined by ";" in list order. The
            // console and Unknown entries add nothing.
            Assert.Equal($"{crash};{rolling}", logger.GetLogLocation());
        }

        [Fact]
        public void LogAll_LetsDebugEventsIn()
        {
            var all = PathOf("all.log");
            var infoAndAbove = PathOf("info.log");
            // Only this logger gets true as the fourth argument, and only its file receives the
            // Debug event.
            LoggerFactory.CreateLogger(_name, new List<Tuple<LogType, string>> {Tuple.Create(LogType.RollingLog, all)}, false, true);
            LoggerFactory.CreateLogger(_name + "-info", new List<Tuple<LogType, string>> {Tuple.Create(LogType.RollingLog, infoAndAbove)});

            // Loggers named with a dot suffix are children in the log4net hierarchy and use their
            // parent's appenders. "_name-info" is not a child of "_name", so each event reaches
            // one file only.
            LogManager.GetLogger(typeof(LoggerTests).Assembly, _name + ".child").Debug("debug");
            LogManager.GetLogger(typeof(LoggerTests).Assembly, _name + "-info.child").Debug("debug");

            Assert.Equal($"debug{NL}", File.ReadAllText(all));
            // The file exists and is empty, so it was created when the logger was built, and the
            // Debug event was filtered out.
            Assert.Equal("", File.ReadAllText(infoAndAbove));
        }

        [Fact]
        public void LogFiles_AreReadableAndWritableByEveryone()
        {
            var crash = PathOf("crash.log");
            var rolling = PathOf("rolling.log");
            Create(true, Tuple.Create(LogType.CrashLog, crash), Tuple.Create(LogType.RollingLog, rolling));

            // The mask ignores any other bits, such as execute bits, that the file may carry. Both
            // files exist right after creation, so they were created and granted access during
            // setup.
            Assert.Equal(EveryoneReadWrite, File.GetUnixFileMode(crash) & EveryoneReadWrite);
            Assert.Equal(EveryoneReadWrite, File.GetUnixFileMode(rolling) & EveryoneReadWrite);
        }
    }
}
