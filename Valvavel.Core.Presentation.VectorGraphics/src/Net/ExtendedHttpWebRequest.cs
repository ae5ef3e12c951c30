using System;
using System.IO;
using System.IO.Compression;
using System.Net;

namespace Valvavel.Core.Presentation.VectorGraphics.Net
{
    /// <summary>Makes the requests through which documents, style sheets and scripts are fetched.</summary>
    public class ExtendedHttpWebRequestCreator : IWebRequestCreate
    {
        public WebRequest Create(Uri uri)
        {
            return new ExtendedHttpWebRequest(uri);
        }
    }

    /// <summary>
    /// A request for a file or web resource whose response is read the same either way;
    /// compressed (gzip, as in .svgz files) content comes back unpacked.
    /// </summary>
    public class ExtendedHttpWebRequest : WebRequest
    {
        private readonly WebRequest _request;

        public ExtendedHttpWebRequest(Uri uri)
        {
            _request = WebRequest.Create(uri);
            HttpWebRequest http = _request as HttpWebRequest;
            if (http != null)
            {
                http.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            }
        }

        public override Uri RequestUri
        {
            get { return _request.RequestUri; }
        }

        public override WebResponse GetResponse()
        {
            return new ExtendedHttpWebResponse(_request.GetResponse());
        }
    }

    public class ExtendedHttpWebResponse : WebResponse
    {
        private readonly WebResponse _response;

        public ExtendedHttpWebResponse(WebResponse response)
        {
            _response = response;
        }

        public override string ContentType
        {
            get { return _response.ContentType; }
        }

        public override Uri ResponseUri
        {
            get { return _response.ResponseUri; }
        }

        /// <summary>The content, unpacked when it starts with the gzip signature.</summary>
        public override Stream GetResponseStream()
        {
            MemoryStream content = new MemoryStream();
            using (Stream stream = _response.GetResponseStream())
            {
                stream.CopyTo(content);
            }
            content.Position = 0;
            if (content.Length > 2 && content.GetBuffer()[0] == 0x1f && content.GetBuffer()[1] == 0x8b)
            {
                return new GZipStream(content, CompressionMode.Decompress);
            }
            return content;
        }

        public override void Close()
        {
            _response.Close();
        }
    }
}
