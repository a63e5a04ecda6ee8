using System;
using System.Xml;

namespace CTI32Engine
{
	/// <summary>
	/// Reads values from the engine's XML configuration. A section is an element name and a key
	/// is a child element of it; index picks the n-th section of that name. A missing value
	/// throws when throwException is set; otherwise it reads as null, -1 or the given default.
	/// An empty element reads as "".
	/// </summary>
	public class XmlConfigFile
	{
		public bool throwException;
		public XmlDocument xd;
		public Log log;

		public void Load(string fileName)
		{
			xd = new XmlDocument();
			xd.Load(fileName);
		}

		public string GetValue(string section, string key)
		{
			return GetValue(section, 0, key);
		}

		public string GetValue(string section, int index, string key)
		{
			XmlNode node = xd.GetElementsByTagName(section)[index];
			return Value(node == null ? null : node[key], section + "/" + key);
		}

		public int GetValueInt(string section, string key)
		{
			return ToInt(GetValue(section, key));
		}

		public int GetValueInt(string section, int index, string key)
		{
			return ToInt(GetValue(section, index, key));
		}

		public bool GetValueBool(string section, string key)
		{
			return GetValueBool(section, key, false);
		}

		public bool GetValueBool(string section, string key, bool defaultValue)
		{
			string value = GetValue(section, key);
			if (value == null)
				return defaultValue;
			switch (value.Trim().ToLower())
			{
				case "true":
				case "1":
				case "yes":
					return true;
				case "false":
				case "0":
				case "no":
				case "":
					return false;
			}
			throw new FormatException(string.Format("Configuration value {0}/{1} is not true or false: {2}", section, key, value));
		}

		/// <summary>
		/// The value of key in the index-th element named element under the node that xpath
		/// selects.
		/// </summary>
		public string SelectValue(string xpath, string element, int index, string key)
		{
			XmlNode parent = xd.SelectSingleNode(xpath);
			XmlNode node = parent == null ? null : parent.SelectNodes(element)[index];
			return Value(node == null ? null : node[key], xpath + "/" + element + "[" + index + "]/" + key);
		}

		public int SelectValueInt(string xpath, string element, int index, string key)
		{
			return ToInt(SelectValue(xpath, element, index, key));
		}

		private string Value(XmlElement element, string name)
		{
			if (element != null)
				return element.InnerText;
			if (throwException)
				throw new Exception("Configuration value not found: " + name);
			return null;
		}

		private static int ToInt(string value)
		{
			return value == null ? -1 : int.Parse(value.Trim());
		}
	}
}
