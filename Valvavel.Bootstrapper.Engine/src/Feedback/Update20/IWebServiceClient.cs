/*
 * A contract for a client that reads text from a URI and sends text to one.
 */
using System;
using System.IO.Compression;
using System.Xml.Serialization;

namespace Valvavel.Bootstrapper.Engine.Feedback.Update20
{
    public interface IWebServiceClient
    {
        string Get(Uri uri);
        void Put(Uri uri, string data);
    }
}
