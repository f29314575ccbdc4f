/*
 * Builds ILogging instances: both overloads end in the four-argument one, which first calls
 * AssemblyLoading.EnableDynamicLoadingForDlls with the executing assembly, a list holding the
 * "App" directory and a resolved resource string, and only then constructs a Logger.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Utility;

namespace Logging
{
    public static class LoggerFactory
    {
        public static ILogging CreateLogger(string name,
            List<Tuple<LogType, string>> logTypesAndLocations,
            bool includeSessionTags,
            bool logAll)
        {
            const string appDir = "App";

            var assemblyInfo = Assembly.GetExecutingAssembly();

            AssemblyLoading.EnableDynamicLoadingForDlls(assemblyInfo,
                                                        new List<string> {appDir},
                                                        ResourceStrings.ResolveString(9975));

            return new Logger(name, logTypesAndLocations, includeSessionTags, logAll);
        }

        public static ILogging CreateLogger(string name,
            List<Tuple<LogType, string>> logTypesAndLocations,
            bool includeSessionTags = false)
        {
            // This overload never logs Debug events, because it always passes false as logAll.
            const bool logAllDefault = false;

            return CreateLogger(name, logTypesAndLocations, includeSessionTags, logAllDefault);
        }
    }
}
