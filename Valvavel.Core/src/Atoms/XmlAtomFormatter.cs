/*
 * Converts an atom tree to XML and back. Each keyed atom becomes an element named by its key, with
 * a valuetype attribute, a nested value element holding the value when set, and then its child
 * atoms. An atom without a key writes only its children, so the output is a fragment. Reading
 * walks the XML under a root atom from the kernel, keeping a current atom that moves down on each
 * atom element and back up on each end element, while value elements assign typed content to the
 * current atom.
 */
namespace Valvavel.Core.Atoms
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Xml;

    /// <summary>
    /// Contains a xml implementation of a <see cref="IAtomFormatter"/>.
    /// </summary>
    internal class XmlAtomFormatter : IAtomFormatter
    {
        #region Constants and Fields
        private const string _attributeValueNameType = "valuetype";
        /// <summary>
        /// ReadAtoms treats every element with this name as a value, so atom keys must differ from
        /// it.
        /// </summary>
        private const string _tagNameValue = "value";
        #endregion

        #region Methods
        /// <summary>
        /// Deserializes a xml formatted input stream into an Atom object.
        /// </summary>
        /// <param name="inputStream">The input stream to read from.</param>
        /// <returns>Returns the deserialized Atom.</returns>
        public virtual IAtom Deserialize(Stream inputStream)
        {
            if (inputStream == null)
            {
                throw new ArgumentNullException("inputStream");
            }

            XmlReaderSettings settings = new XmlReaderSettings();
            // An unnamed root is written as several top-level elements, so a fragment is read.
            settings.ConformanceLevel = ConformanceLevel.Fragment;

            using (XmlReader reader = XmlReader.Create(inputStream, settings))
            {
                return ReadAtoms(reader);
            }
        }

        /// <summary>
        /// Serializes a Atom object in xml format into an output stream.
        /// </summary>
        /// <param name="outputStream">The output stream to write to.</param>
        /// <param name="atom">The Atom to serialize.</param>
        public virtual void Serialize(Stream outputStream, IAtom atom)
        {
            if (outputStream == null)
            {
                throw new ArgumentNullException("outputStream");
            }

            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            // An unnamed root writes each child as a top-level element.
            settings.ConformanceLevel = ConformanceLevel.Fragment;

            using (XmlWriter writer = XmlWriter.Create(outputStream, settings))
            {
                if (writer == null)
                {
                    throw new InvalidOperationException("unable to create XmlWriter from stream");
                }
                WriteAtoms(writer, atom);
            }
        }

        private static void WriteAtoms(XmlWriter writer, IAtom atom)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            if (atom != null)
            {
                if (!string.IsNullOrEmpty(atom.Key))
                {
                    writer.WriteStartElement(atom.Key);
                    writer.WriteStartAttribute(_attributeValueNameType);
                    // ValueType.ToString() gives the namespace-qualified name, such as
                    // System.Int32, which ReadAtoms later passes to Type.GetType.
                    writer.WriteValue(atom.ValueType.ToString());
                    writer.WriteEndAttribute();
                    writer.WriteStartElement(_tagNameValue);
                    if (atom.HasValue == ValueState.Set)
                    {
                        writer.WriteValue(atom.Value.Value);
                    }
                    // Only the value element closes here; the atom element stays open so children
                    // nest inside it until the matching call below.
                    writer.WriteEndElement();
                }
                
                foreach (IAtom child in atom.Atoms.Values)
                {
                    WriteAtoms(writer, child);
                }

                if (!string.IsNullOrEmpty(atom.Key))
                {
                    writer.WriteEndElement();
                }
            }
        }

        private static IAtom ReadAtoms(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            IAtom root = AtomKernel.Instance.GetService<IAtom>(); // will be like an atom root;
            IAtom current = root;
            bool advanced = false;
            // The ReadElementContentAs methods leave the reader on the node after the value's end
            // tag, so advanced skips the next Read to avoid losing that node; an empty value
            // element consumes nothing and Read runs as usual. In <port
            // valuetype="System.Int32"><value>5</value></port>, reading 5 leaves the reader on
            // </port>, which the next pass handles without a Read, moving current back to the
            // parent.
            while (advanced || reader.Read())
            {
                advanced = false;
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name == _tagNameValue)
                    {
                        advanced = !reader.IsEmptyElement;
                        AssignValueToAtom(current, reader);
                    }
                    else
                    {
                        string attribValueType = reader.GetAttribute(_attributeValueNameType);
                        // Without a valuetype attribute the atom's type is object, and
                        // AssignValueToAtom then throws for any non-empty value, since object has
                        // no branch.
                        IAtom atom = AtomTypeHelper.CreateGenericAtom(
                            string.IsNullOrEmpty(attribValueType)
                                ? typeof (object)
                                : Type.GetType(attribValueType), 
                            reader.Name, 
                            current);

                        current.Atoms.Add(reader.Name, atom);
                        current = atom;
                    }
                }
                else if (reader.NodeType == XmlNodeType.EndElement)
                {
                    // Only atom elements arrive here; a non-empty value element's end tag is
                    // consumed by the content read, and empty elements produce no end node.
                    current = current.Parent;
                }
            }
            return root;
        }

        private static void AssignValueToAtom(IAtom current, XmlReader reader)
        {
            if (reader.IsEmptyElement)
            {
                // no value assigned
                return;
            }

            // Types with a dedicated XmlReader method use it; the rest read through
            // ReadElementContentAs with a cast.
            if (current.ValueType == typeof(string))
            {
                current.Value = reader.ReadElementContentAsString();
            }
            else if (current.ValueType == typeof (char))
            {
                current.Value = (char)reader.ReadElementContentAs(typeof(char), null);
            }
            else if (current.ValueType == typeof (Boolean))
            {
                current.Value = reader.ReadElementContentAsBoolean();
            }
            else if (current.ValueType == typeof (Byte))
            {
                current.Value = (byte)reader.ReadElementContentAs(typeof (byte), null);
            }
            else if (current.ValueType == typeof (SByte))
            {
                current.Value = (sbyte)reader.ReadElementContentAs(typeof(sbyte), null);
            }
            else if (current.ValueType == typeof (Int32))
            {
                current.Value = reader.ReadElementContentAsInt();
            }
            else if (current.ValueType == typeof (UInt32))
            {
                current.Value = (uint)reader.ReadElementContentAs(typeof(uint), null);
            }
            else if (current.ValueType == typeof (double))
            {
                current.Value = reader.ReadElementContentAsDouble();
            }
            else if (current.ValueType == typeof (float))
            {
                current.Value = reader.ReadElementContentAsFloat();
            }
            else if (current.ValueType == typeof (DateTime))
            {
                current.Value = reader.ReadElementContentAsDateTime();
            }
            else if (current.ValueType == typeof (Int16))
            {
                current.Value = (short)reader.ReadElementContentAs(typeof(short), null);
            }
            else if (current.ValueType == typeof(UInt16))
            {
                current.Value = (ushort)reader.ReadElementContentAs(typeof(ushort), null);
            }
            else if (current.ValueType == typeof (Int64))
            {
                current.Value = reader.ReadElementContentAsLong();
            }
            else if (current.ValueType == typeof (UInt64))
            {
                current.Value = (ulong)reader.ReadElementContentAs(typeof(ulong), null);
            }
            else
            {
                // Any other type, decimal for example, ends deserialization with this exception.
                throw new NotImplementedException(string.Format(CultureInfo.InvariantCulture, "Missing type conversion for {0}.", current.ValueType));
            }
        }
        #endregion
    }
}
