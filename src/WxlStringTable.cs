/*
 * Holds one language's strings from WiX localization XML, keyed by uppercased id, together with a
 * per-id flag that decides whether a later write may replace an existing value. LoadXmlFile reads
 * a file and hands its text to LoadXml. LoadXml adds each String element through AddString and
 * then records that element's Overridable flag. Repeated loads into one table therefore merge, and
 * a later file replaces only strings still marked overridable.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;

namespace Intel.SELVILIN.Bootstrapper.UX
{
	public class WxlStringTable
	{
		#region Fields
		private Dictionary<string, string> _LocalStrings;
		private Dictionary<string, bool> _Overridable;
		#endregion

		#region Properties
		public string Culture
		{
			get;
			private set;
		}

		public string Codepage
		{
			get;
			private set;
		}
		#endregion

		#region Constructor(s)
		public WxlStringTable(string sCulture = "", string sCodepage = "")
		{
			Culture = sCulture;
			Codepage = sCodepage;

			_LocalStrings = new Dictionary<string, string>();
			_Overridable = new Dictionary<string, bool>();
		}
		#endregion

		#region Methods
		/// <summary>
		/// Gets a string ouf of the local string table
		/// </summary>
		/// <param name="sId">String Identifier</param>
		/// <returns>null if sId not found, otherwise the string value itself.</returns>
		public string GetString(string sId)
		{
			// Ids are uppercased on every access, so "Title" and "TITLE" name the same entry.
			string key = sId.ToUpper();
			if(_LocalStrings.ContainsKey(key))
			{
				return _LocalStrings[key];
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Adds a missing id. An existing id is replaced only while IsOverridable reports true;
		/// otherwise the write is silently dropped. AddString behaves the same way.
		/// </summary>
		public void SetString(string sId, string sValue)
		{
			string key = sId.ToUpper();
			if(_LocalStrings.ContainsKey(key) && this.IsOverridable(key))
			{
				_LocalStrings[key] = sValue;
			}
			else if(!_LocalStrings.ContainsKey(key))
			{
				_LocalStrings.Add(key, sValue);
			}
		}

		public void AddString(string sId, string sValue)
		{
			string key = sId.ToUpper();
			if(_LocalStrings.ContainsKey(key) && this.IsOverridable(key))
			{
				_LocalStrings[key] = sValue;
			}
			else if(!_LocalStrings.ContainsKey(key))
			{
				_LocalStrings.Add(key, sValue);
			}
		}

		public void SetOverrideState(string sId, bool overridable)
		{
			string sKey = sId.ToUpper();
			if(_Overridable.ContainsKey(sKey))
			{
				_Overridable[sKey] = overridable;
			}
			else
			{
				_Overridable.Add(sKey, overridable);
			}
		}

		/// <summary>
		/// An id with no recorded flag counts as overridable. sId is used as given, not uppercased,
		/// so only the uppercased form finds a flag; SetString and AddString pass it in that form.
		/// </summary>
		public bool IsOverridable(string sId)
		{
			bool bOverridable = true;
			if(_Overridable.ContainsKey(sId))
			{
				bOverridable = _Overridable[sId];
			}
			
			return bOverridable;
		}

		/// <summary>
		/// Loads a WiX Localization XML file.
		/// </summary>
		/// <param name="xmlStr">Raw text string containing an XML string contents.</param>
		/// <exception cref="System.Exception">Thrown on invalid Xml Localization string document</exception>
		public void LoadXml(string xmlStr)
		{
			XmlDocument doc = new XmlDocument();

			doc.LoadXml(xmlStr);

			foreach(XmlNode node in doc.ChildNodes)
			{
				if(String.Compare(node.Name, "WixLocalization", true) == 0)
				{
					XmlNode overridableNode;

					// <WixLocalization>  attributes:
					foreach(XmlAttribute xmlAttribute in node.Attributes)
					{
						// Culture is matched only with exact case, while CodePage is matched in
						// any case.
						if(String.Compare(xmlAttribute.Name, "Culture") == 0)
						{
							this.Culture = xmlAttribute.Value;
						}
						else if(String.Compare(xmlAttribute.Name, "CodePage", true) == 0)
						{
							this.Codepage = xmlAttribute.Value;
						}
					}

					// <WixLocalization>  child nodes:
					foreach(XmlNode localString in node.ChildNodes)
					{
						if(String.Compare(localString.Name, "String", true) == 0)
						{
							string sId = localString.Attributes["Id"].Value;
							string sValue = localString.InnerText;
							// Every '&' in the text is stored as '_'.
							sValue = sValue.Replace('&', '_');
							this.AddString(sId, sValue);

							// The flag is set after the string is added, so it governs only later
							// writes: if a first load adds Title with Overridable="no", that value
							// is kept against any later load. An unrecognized Overridable value
							// leaves the flag true.
							overridableNode = localString.Attributes["Overridable"];
							if(overridableNode != null)
							{
								bool isOverridable = true;
								string sOverridable = overridableNode.Value;
								if(String.Compare(sOverridable, "true", true) == 0 || String.Compare(sOverridable, "yes", true) == 0 || String.Compare(sOverridable, "1", true) == 0)
								{
									isOverridable = true;
								}
								else if(String.Compare(sOverridable, "false", true) == 0 || String.Compare(sOverridable, "no", true) == 0 || String.Compare(sOverridable, "0", true) == 0)
								{
									isOverridable = false;
								}

								this.SetOverrideState(sId, isOverridable);
							}
						}
					}
				}
			}
		}

		public void LoadXmlFile(string Path)
		{
			// Reads the whole file as text. The table is not cleared first, so each call adds to
			// what earlier loads left.
			StreamReader sr = new StreamReader(Path);
			string xmlStr = sr.ReadToEnd();
			sr.Close();

			this.LoadXml(xmlStr);
		}

		#endregion
	}
}
