using System;
using System.Globalization;
using System.IO;
using System.Xml;
using Valvavel.Core.Persistence.Runtime;

namespace Valvavel.Core.Persistence.Configuration
{
    /// <summary>
    /// Reads context files:
    /// &lt;EntityContexts&gt;
    ///   &lt;EntityContext Name="..." Default="true" DateTimeRepresentation="Local"&gt;
    ///     &lt;Provider Name="..." Type="PostgreSql" Default="true" ConnectionString="..."/&gt;
    ///   &lt;/EntityContext&gt;
    /// &lt;/EntityContexts&gt;
    /// The entity, query entity and action files of a context are read from the folder above the
    /// context file's folder; for a stream or document, from the configured xml path.
    /// </summary>
    internal static class XmlEntityContextReader
    {
        /// <summary>
        /// Reads every *.xml of the EntityContext folder under the configured xml path.
        /// </summary>
        public static XmlEntityContextList ReadContextFiles()
        {
            // Looks in the EntityContext subfolder of the configured xml path. A missing folder
            // gives an empty list rather than an error.
            string folder = Path.Combine(AppConfigEnvironment.XmlPath, AppConfigEnvironment.XmlEntityContextSubdirectory);
            if (!Directory.Exists(folder))
            {
                return new XmlEntityContextList();
            }

            string[] files = Directory.GetFiles(folder, "*.xml");
            // Sorted ordinally so that contexts come in the same order on every file system,
            // whatever order GetFiles returns.
            Array.Sort(files, StringComparer.Ordinal);
            return ReadContextFiles(files);
        }

        /// <summary>
        /// Returns the contexts of all files, in argument order. A file that fails to load or parse
        /// throws, and then nothing is returned.
        /// </summary>
        public static XmlEntityContextList ReadContextFiles(params string[] contextFiles)
        {
            var result = new XmlEntityContextList();
            foreach (string file in contextFiles)
            {
                AddContexts(result, ReadContextFile(file));
            }
            return result;
        }

        public static XmlEntityContextList ReadContextFiles(params Stream[] contextFiles)
        {
            var result = new XmlEntityContextList();
            foreach (Stream file in contextFiles)
            {
                AddContexts(result, ReadContextFile(file));
            }
            return result;
        }

        public static XmlEntityContextList ReadContextFiles(params XmlDocument[] contextFiles)
        {
            var result = new XmlEntityContextList();
            foreach (XmlDocument file in contextFiles)
            {
                AddContexts(result, ReadContextFile(file));
            }
            return result;
        }

        public static XmlEntityContextList ReadContextFile(string contextFileName)
        {
            var document = new XmlDocument();
            document.Load(contextFileName);
            // The configuration path is the parent of the file's folder. For
            // Xml/EntityContext/a.xml it is Xml, and the entity, query entity and action files are
            // read from there.
            string contextFolder = Path.GetDirectoryName(Path.GetFullPath(contextFileName));
            return Read(document, Path.GetDirectoryName(contextFolder));
        }

        public static XmlEntityContextList ReadContextFile(Stream contextFile)
        {
            var document = new XmlDocument();
            document.Load(contextFile);
            return ReadContextFile(document);
        }

        public static XmlEntityContextList ReadContextFile(XmlDocument contextFile)
        {
            // With a null path, EntityContext falls back to the configured xml path.
            return Read(contextFile, null);
        }

        private static void AddContexts(XmlEntityContextList target, XmlEntityContextList source)
        {
            foreach (XmlEntityContext context in source.ContextList)
            {
                target.ContextList.Add(context);
            }
        }

        private static XmlEntityContextList Read(XmlDocument document, string configurationPath)
        {
            var result = new XmlEntityContextList();
            // "//" finds EntityContext elements at any depth, while the "Provider" path below
            // takes only direct children.
            foreach (XmlElement contextElement in document.SelectNodes("//EntityContext"))
            {
                // A missing attribute reads as an empty string. DateTimeRepresentation is parsed
                // ignoring case, so "utc" works. A value that is no DateTimeKind throws, and a
                // missing one means Local.
                var context = new XmlEntityContext
                {
                    Name = contextElement.GetAttribute("Name"),
                    IsDefault = GetBool(contextElement, "Default"),
                    DateTimeRepresentation = contextElement.HasAttribute("DateTimeRepresentation")
                        ? (DateTimeKind)Enum.Parse(typeof(DateTimeKind), contextElement.GetAttribute("DateTimeRepresentation"), true)
                        : DateTimeKind.Local,
                    ConfigurationPath = configurationPath
                };

                foreach (XmlElement providerElement in contextElement.SelectNodes("Provider"))
                {
                    context.Providers.Add(new XmlDatabaseProvider
                    {
                        Name = providerElement.GetAttribute("Name"),
                        Type = providerElement.GetAttribute("Type"),
                        ConnectionString = providerElement.GetAttribute("ConnectionString"),
                        IsDefault = GetBool(providerElement, "Default")
                    });
                }

                // This is checked after the providers are read. A nameless context throws, and the
                // whole document then yields nothing.
                if (string.IsNullOrEmpty(context.Name))
                {
                    throw new InvalidEntityContextException("An EntityContext element has no Name.");
                }

                result.ContextList.Add(context);
            }
            return result;
        }

        internal static bool GetBool(XmlElement element, string attribute)
        {
            // A missing attribute is false. bool.Parse accepts "true" and "false" in any case and
            // throws on anything else, such as "1".
            return element.HasAttribute(attribute) && bool.Parse(element.GetAttribute(attribute));
        }
    }
}
