namespace Valvavel.Core.Atoms
{
	using System;
	using System.Collections.Generic;
	using System.Collections.Specialized;
	using System.Text;
 
	/// <summary>
	/// Implements an object-oriented wrapper around ini-files.
	/// </summary>
	public class IniFile
	{
		#region Fields

		private const int _maxBufferLength = 256;
	    private const int _maxByteBufferSize = 32768;
	    private readonly string _fileName;

		#endregion

		/// <summary>
		/// Initializes a new instance of the <see cref="T:Valvavel.Core.Atoms.IniFile"/> class.
		/// </summary>
		/// <param name="fileName">Name of the file.</param>
		public IniFile(string fileName)
        {
			_fileName = fileName;
		}

	    /// <summary>
	    /// Gets the name of the file.
	    /// </summary>
	    public string FileName
	    {
	        get { return _fileName; }
	    }

	    /// <summary>
		/// Gets the available section names in the configured ini file.
		/// </summary>
		public StringCollection SectionNames
		{
			get
			{
				StringCollection result = new StringCollection();
				Byte[] buffer = new Byte[_maxByteBufferSize];
				// GetUpperBound(0) is the last index, so the API is told one byte less than the
				// array holds (32767 of 32768), keeping a spare zero at the end.
				int bufLen = NativeMethods.GetPrivateProfileSectionNames(buffer, buffer.GetUpperBound(0), _fileName);
				BufferToCollection(buffer, bufLen, result);
				return result;
			}
		}

		/// <summary>
		/// Splits a block of zero-terminated ANSI strings into items; empty entries and the final
		/// double zero add nothing. Bytes are cast straight to char, so only single-byte characters
		/// come through intact.
		/// </summary>
		private static void BufferToCollection(Byte[] buffer, int bufLen, StringCollection items)
		{
			if(bufLen > 0)
			{
				StringBuilder temp = new StringBuilder();
				for(int i = 0;i < bufLen;i++)
				{
					// A name is only added when a zero follows it, so text cut off by a full
					// buffer without a terminator is dropped.
					if(buffer[i] != 0)
					{
						temp.Append((char)buffer[i]);
					}
					else if(temp.Length > 0)
					{
						items.Add(temp.ToString());
						temp = new StringBuilder();
					}
				}
			}
		}

		/// <summary>
		/// Gets an integer-value from the specified ini-file.
		/// </summary>
		/// <param name="section">The enclosing section.</param>
		/// <param name="key">Name of the value to retrieve.</param>
		/// <returns>Returns the specified int-value or -1 in case the value or the section couldn't be found.</returns>
		public int GetInt(string section, string key)
		{
			// A missing key or section gives -1, so a stored value of -1 cannot be told apart from
			// an absent one.
			return NativeMethods.GetPrivateProfileInt(section, key, -1, _fileName);
		}

		/// <summary>
		/// Gets the available parameters within the specified section.
		/// </summary>
		/// <param name="section">The section which contains the parameters.</param>
		/// <returns>A list of key-value pairs.</returns>
		public IDictionary<string, string> GetSectionParameters(string section)
		{
			IDictionary<string, string> parameters = new Dictionary<string, string>();
			Byte[] buffer = new Byte[_maxByteBufferSize];

			int bytesCopied = NativeMethods.GetPrivateProfileSection(section, buffer, buffer.GetUpperBound(0), _fileName);
			if(bytesCopied > 0)
			{
				// bytesCopied - 1 drops the last terminator, so Split does not end with an empty
				// string. When the buffer overflows and the count is nSize minus two, the last
				// pair may still be cut short.
				String[] strings = Encoding.Default.GetString(buffer, 0, bytesCopied - 1).Split('\0');
				foreach(String s in strings)
				{
					// Splitting at the first '=' only keeps any '=' inside the value, e.g. "a=b=c"
					// gives key "a" and value "b=c".
					string[] content = s.Split(new[] { '=' }, 2);
					if(content.Length < 2)
					{
						// Line without a value, skip.
					    continue;
					}

					string parameterKey = content[0].Trim();
					string parameterValue = content[1].Trim();

					// If a key appears twice, the later line wins.
					if(parameters.ContainsKey(parameterKey))
					{
					    parameters[parameterKey] = parameterValue;
					}
					else
					{
					    parameters.Add(parameterKey, parameterValue);
					}
				}
			}
			return parameters;
		}

		/// <summary>
		/// Gets a string-value from the specified ini-file.
		/// </summary>
		/// <param name="section">The enclosing section.</param>
		/// <param name="key">Name of the value to retrieve.</param>
		/// <returns>Returns the value or null in case the value or the section couldn't be found</returns>
		public string GetValue(string section, string key)
		{
			StringBuilder buffer = new StringBuilder(_maxBufferLength);
			// A zero count is taken as missing, so a key holding an empty string also returns
			// null. Values longer than 255 characters are cut to fit the 256-character buffer.
			return NativeMethods.GetPrivateProfileString(section, key, "", buffer, buffer.Capacity, _fileName) != 0 ? buffer.ToString() : null;
		}

		/// <summary>
		/// Writes values into the specified section.
		/// </summary>
		/// <param name="section">The section within the ini file.</param>
		/// <param name="items">The key-value collection to write.</param>
		/// <returns>Returns <c>true</c> on success, <c>false</c> otherwise.</returns>
		public bool WriteSection(string section, StringCollection items)
		{
			if (items == null)
				throw new ArgumentNullException("items");

			// The block is built as item, zero, item, zero, then one more zero to end the list,
			// e.g. {"a=1","b=2"} becomes "a=1\0b=2\0\0". Items should be plain ASCII in
			// "key=value" form.
			var buffer = new byte[_maxByteBufferSize];
			int buffOffset = 0;

			foreach (string item in items)
			{
				Encoding.ASCII.GetBytes(item, 0, item.Length, buffer, buffOffset);
				// The offset moves by the character count, which matches the byte count because
				// ASCII uses one byte per character.
				buffOffset = buffOffset + item.Length;
				buffer[buffOffset] = 0; //terminating null character;
				++buffOffset;
			}

			buffer[buffOffset] = 0; //terminating null character;

			return NativeMethods.WritePrivateProfileSection(section, buffer, _fileName);
		}

		/// <summary>
		/// Writes values into the specified key.
		/// </summary>
		/// <param name="section">The section which will contain the key/value.</param>
		/// <param name="key">The key to write into.</param>
		/// <param name="value">The value to write.</param>
		/// <returns>Returns <c>true</c> on success, <c>false</c> otherwise.</returns>
		public bool WriteValue(string section, string key, string value)
		{
			return NativeMethods.WritePrivateProfileString(section, key, value, _fileName);
		}
    }
}
