/*
 * Reads XML markup from a document, a string or a file and passes it to LuxDeserializerWrapper,
 * with null as the first argument, to build an object. The ShowDialog methods expect that object
 * to be a Form and show it modally; any other result throws InvalidCastException.
 */
using System.Xml;
using System.Windows;
using System.Windows.Forms;
using Valvavel.Core.Presentation.Lux;

namespace Valvavel.Core.Presentation.MosaicoWrapper
{
	public sealed class XamlParser
	{
		
		public XamlParser()
		{
		}

		public object GetObjectFromXmlDocument(XmlDocument doc)
		{
			return LuxDeserializerWrapper.LoadFromXmlDocument(null, doc);
		}

		public object GetObjectFromXmlString(string xaml)
		{
			XmlDocument doc = new XmlDocument();
			// Malformed markup throws XmlException here, before deserialization starts.
			doc.LoadXml(xaml);
			return LuxDeserializerWrapper.LoadFromXmlDocument(null, doc);
		}

		public object GetObjectFromXmlFile(string fileName)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(fileName);
			return GetObjectFromXmlDocument(doc);
		}

		public DialogResult ShowDialogFromXmlDocument(XmlDocument doc)
		{
			return ((Form)GetObjectFromXmlDocument(doc)).ShowDialog();
		}

		public DialogResult ShowDialogFromXmlString(string xaml)
		{
			return ((Form)GetObjectFromXmlString(xaml)).ShowDialog();
		}

		public DialogResult ShowDialogFromXmlFile(string fileName)
		{
			return ((Form)GetObjectFromXmlFile(fileName)).ShowDialog();
		}

	}

}
