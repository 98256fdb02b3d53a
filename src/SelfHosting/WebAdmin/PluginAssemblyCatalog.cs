/*
 * Gives Nancy the loaded assemblies whose full name contains "nancy" or "fensarix". The list is
 * built once and cached in a static field that every instance shares.
 */
using System;
using System.Linq;
using Nancy;
using System.Reflection;
using System.Collections.Generic;

namespace FensaRix.SelfHosting.WebAdmin
{
    public class PluginAssemblyCatalog : IAssemblyCatalog
    {
        private static IReadOnlyCollection<Assembly>? _assemblies;

        /// <summary>
        /// The list holds only the assemblies loaded at the first call. Assemblies loaded later are
        /// not added.
        /// </summary>
        public IReadOnlyCollection<Assembly> GetAssemblies()
            => _assemblies ?? (_assemblies = GetNancyOrFensaRixAssemblies());

        private static IReadOnlyCollection<Assembly> GetNancyOrFensaRixAssemblies() =>
            AppDomain.CurrentDomain.GetAssemblies().Where(NancyOrFensaRixAssembly).ToList();

        private static bool NancyOrFensaRixAssembly(Assembly assembly)
        {
            // Lowercasing makes the substring match ignore case, so "Nancy.Hosting" also matches.
            string assemblyName = assembly.FullName!.ToLower();
            return assemblyName.Contains("nancy") || assemblyName.Contains("fensarix");
        }
    }
}
