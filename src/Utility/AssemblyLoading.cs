using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Utility
{
    public static class AssemblyLoading
    {
        private static readonly HashSet<string> EnabledKeys = new HashSet<string>();

        /// <summary>
        /// Loads an assembly the runtime cannot find from "&lt;simple name&gt;.dll" in any of the folders,
        /// taken relative to the directory of <paramref name="assembly"/>. A second call with the same
        /// name, used only as a key, does not hook the handler again.
        /// </summary>
        public static void EnableDynamicLoadingForDlls(Assembly assembly, List<string> folders, string name)
        {
            lock (EnabledKeys)
            {
                if (!EnabledKeys.Add(name))
                {
                    return;
                }
            }

            var baseDirectory = Path.GetDirectoryName(assembly.Location) ?? string.Empty;

            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
            {
                var fileName = new AssemblyName(args.Name).Name + ".dll";

                foreach (var folder in folders)
                {
                    var path = Path.Combine(baseDirectory, folder, fileName);

                    if (File.Exists(path))
                    {
                        return Assembly.LoadFrom(path);
                    }
                }

                return null;
            };
        }
    }
}
