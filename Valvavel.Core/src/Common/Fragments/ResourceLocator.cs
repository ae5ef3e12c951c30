using System.Collections.Generic;
using System.Resources;
using Valvavel.Core.Components.Fragments;
using Valvavel.Core.Components.Fragments.Config;

namespace Valvavel.Core.Common.Fragments
{
    /// <summary>
    /// Represents a <see cref="ResourceManager"/> based implementation of a
    /// resource resolving algorithm.
    /// </summary>
    public static class ResourceLocator
    {
        /// <summary>
        /// Finds a resource by its id and a fragment scope.
        /// </summary>
        /// <param name="resourceId">Id of the resource of the form [{bundle}:]{key}</param>
        /// <param name="fragment">The fragment scope of the resource lookup.</param>
        /// <returns>A resource or null</returns>
        public static object FindResource(string resourceId, FragmentDescription fragment)
        {
            // Only the first colon separates the bundle, so "a:b:c" gives bundle "a" and key
            // "b:c", and "k" gives an empty bundle and key "k".
            string[] tokens = resourceId.Split(':');
            string bundle;
            string key;
            if (tokens.Length < 2)
            {
                // An empty bundle makes SmartJoin return the plain ResourceBaseName, so the lookup
                // uses the assembly's base resources.
                bundle = "";
                key = tokens[0];
            }
            else if (tokens.Length > 2)
            {
                bundle = tokens[0];
                key = string.Join(":", tokens, 1, tokens.Length-1);
            }
            else
            {
                bundle = tokens[0];
                key = tokens[1];
            }

            // We look for the bundle in the assemblies/resources of that fragment.
            List<Assembly> resourceScope = new List<Assembly>();
            // Assemblies are searched before resource files, and the first one containing the
            // bundle wins, even if the key is missing there.
            resourceScope.AddRange(fragment.Assemblies);
            resourceScope.AddRange(fragment.ResourceFiles);

            // Each entry is loaded through DynamicLoader before its manifest is searched.
            foreach (Assembly ass in resourceScope)
            {
                string baseName = SmartJoin('.', ass.ResourceBaseName, bundle);
                System.Reflection.Assembly assembly = DynamicLoader.DefaultLoader.LocateAndLoadAssembly(ass);
                // look for the bundle in the assembly
                foreach (string manifestResource in assembly.GetManifestResourceNames())
                {
                    // The compiled resource must be named exactly baseName plus ".resources"; with
                    // base "X.Res" and bundle "Strings" that is "X.Res.Strings.resources".
                    if (baseName + ".resources" == manifestResource)
                    {
                        ResourceManager manager = new ResourceManager(baseName, assembly);
                        // GetObject returns null for a missing key, which stops the search here
                        // rather than trying later assemblies.
                        return manager.GetObject(key);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Trims the separator from each part and drops those left empty, so ".a.", "", "b" joins
        /// to "a.b" with no double or trailing dots.
        /// </summary>
        private static string SmartJoin(char seperator, params string[] components)
        {
            List<string> nonEmptyComponents = new List<string>();
            for (int i = 0; i < components.Length; i++)
            {
                string component = components[i].Trim(seperator);
                if (component.Length>0)
                {
                    nonEmptyComponents.Add(component);
                }
            }
            return string.Join(new string(seperator,1), nonEmptyComponents.ToArray());
        }
    }
}
