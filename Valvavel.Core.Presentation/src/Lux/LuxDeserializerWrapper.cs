using System;
using System.IO;
using System.Xml;

using System.Resources;
using Valvavel.Core.Common.XmlMapper;
using System.Net;

namespace Valvavel.Core.Presentation.Lux
{
    /// <summary>
    /// Convenience entry points for deserializing lux design files.
    /// </summary>
    public static class LuxDeserializerWrapper
    {
        /// <summary>
        /// All loaders except LoadFromVFS go through here. Each call builds a new deserializer with
        /// case-sensitive matching and throws away the parsing context.
        /// </summary>
        private static object Deserialize( object outerInstance, XmlDocument doc )
        {
            IParsingContext context;
            return new LuxDeserializer { IgnoreCase = false }.CreateObject( doc, outerInstance, out context );
        }

        /// <summary>
        /// Load an XML document
        /// </summary>
        /// <param name="doc">The ready loaded XmlDocument</param>
        public static object LoadFromXmlDocument( object outerInstance, XmlDocument doc )
        {
            return Deserialize( outerInstance, doc );
        }

        /// <summary>
        /// Load a lux design file.
        /// </summary>
        /// <param name="luxPath">The .lux file path, absolute or relative.</param>
        public static object LoadFromFile( object outerInstance, string luxPath )
        {
            XmlDocument doc = new XmlDocument();
            // A relative path is resolved against the process's current directory.
            doc.Load( luxPath );

            return Deserialize( outerInstance, doc );
        }

        public static object LoadFromUri( object outerInstance, System.Uri luxUri )
        {
            // WebRequest picks its handler from the URI scheme, so file URIs work here as well as
            // HTTP ones.
            WebRequest request = WebRequest.Create( luxUri );
            WebResponse response = request.GetResponse();
            Stream dataStream = response.GetResponseStream();
            StreamReader reader = new StreamReader( dataStream );
            // The whole body is read into memory first, so the reader, stream and response are all
            // closed before any parsing starts.
            string responseFromServer = reader.ReadToEnd();

            reader.Close();
            dataStream.Close();
            response.Close();

            XmlDocument doc = new XmlDocument();
            doc.LoadXml( responseFromServer );

            return Deserialize( outerInstance, doc );
        }


        /// <summary>
        /// Load a lux design file.
        /// </summary>
        /// <param name="vfsPath">The VFS path (not including the file:/// at the beginning)</param>
        public static object LoadFromVFS( object outerInstance, string vfsPath )
        {
            IParsingContext context;
            // The path goes straight to the deserializer; no XmlDocument is loaded here.
            return new LuxDeserializer { IgnoreCase = false }.CreateObject( vfsPath, outerInstance, out context );
        }
    }
}
