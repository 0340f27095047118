/*
 * Makes the resources-extensions assembly reachable at bind time. When the module loads, it
 * records that assembly and hooks AppDomain assembly resolution. A later failed lookup for the
 * same name and culture, at an equal or lower version, is then answered with the loaded copy.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Resources.Extensions;

namespace ElraLor.LiveSync.Revit
{
    public class ModuleInitializer
    {
        private static readonly List<Assembly> PreloadedAssemblies = new List<Assembly>();

        [ModuleInitializer]
        public static void Initialize()
        {
            PreloadedAssemblies.Add(typeof(DeserializingResourceReader).Assembly);
            AppDomain.CurrentDomain.AssemblyResolve += OnAssemblyResolve;
        }

        private static Assembly? OnAssemblyResolve(object sender, ResolveEventArgs args)
        {
            var requestedAssembly = new AssemblyName(args.Name);

            foreach (var loadedAssembly in PreloadedAssemblies)
            {
                var loadedAssemblyName = loadedAssembly.GetName();
                if (requestedAssembly.Name == loadedAssemblyName.Name && 
                    requestedAssembly.CultureName == loadedAssemblyName.CultureName &&
                    requestedAssembly.Version <= loadedAssemblyName.Version)
                {
                    return loadedAssembly;
                }
            }
            return null;
        }
    }
}
