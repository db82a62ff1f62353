/*
 * Keeps a process-wide set of localized string tables, keyed by language id, and picks the current
 * one from the UI culture. LoadConfiguration must run first: it builds the default locale and each
 * configured locale from a configuration node, then UpdateLocale selects the current one through
 * the Locale setter. GetString and GetErrorString read from the current locale, consulting the
 * Variables redirections first. All state is static and shared by every caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml;
using System.IO;
using System.Reflection;

namespace Intel.SELVILIN.Bootstrapper.UX
{
	public static class WxlLocalization
	{
		#region Fields
		private static Dictionary<string, WxlLocale> _Locales;
		private static WxlLocale _CurrentLocale;
		private static string _CurrentLcid;
		private static WxlLocale _DefaultLocale;
		private static string _DefaultLcid;
		/// <summary>
		/// Keys are lowercase language ids under the default case-sensitive comparer, which is why
		/// LookupLegacyTLcid lowercases its input first.
		/// </summary>
		private static Dictionary<string, string> _TLAMap;
		private static Dictionary<string, string> _Variables;
		#endregion

		#region Constructor(s)
		static WxlLocalization()
		{
			_Variables = new Dictionary<string, string>();
			// Keys are case-insensitive, so a locale registered as "zh-HK" is found by "zh-hk".
			_Locales = new Dictionary<string, WxlLocale>(StringComparer.OrdinalIgnoreCase);
			_CurrentLocale = null;
			_CurrentLcid = null;
			_DefaultLocale = null;
			_DefaultLcid = null;

			_InitializeTLAMap();
		}

		private static void _InitializeTLAMap()
		{
			_TLAMap = new Dictionary<string, string>();

			_TLAMap.Add("ar", "ARA");
			_TLAMap.Add("zh-hans", "CHS");
			_TLAMap.Add("zh-cn", "CHS");
			_TLAMap.Add("zh-hk", "CHT");
			_TLAMap.Add("zh-tw", "CHT");
			_TLAMap.Add("zh-hant", "CHT");
			_TLAMap.Add("cs", "CSY");
			_TLAMap.Add("da", "DAN");
			_TLAMap.Add("de", "DEU");
			_TLAMap.Add("el", "ELL");
			_TLAMap.Add("en", "ENU");
			_TLAMap.Add("es", "ESN");
			_TLAMap.Add("fi", "FIN");
			_TLAMap.Add("fr", "FRA");
			_TLAMap.Add("he", "HEB");
			_TLAMap.Add("hu", "HUN");
			_TLAMap.Add("it", "ITA");
			_TLAMap.Add("ja", "JPN");
			_TLAMap.Add("ko", "KOR");
			_TLAMap.Add("nl", "NLD");
			_TLAMap.Add("nb", "NOR");
			_TLAMap.Add("pl", "PLK");
			_TLAMap.Add("pt-br", "PTB");
			_TLAMap.Add("pt", "PTG");
			_TLAMap.Add("pt-pt", "PTG");
			_TLAMap.Add("ru", "RUS");
			_TLAMap.Add("sv", "SVE");
			_TLAMap.Add("th", "THA");
			_TLAMap.Add("tr", "TRK");
		}
		#endregion

		#region Properties
		/// <summary>
		/// Gets or sets the current locale; an unknown locale falls back to its two-letter language,
		/// then to the default locale.
		/// </summary>
		/// <value>The current locale.</value>
		public static string Locale
		{
			get
			{
				return _CurrentLcid;
			}
			set
			{
				// The locale is picked again when none is selected yet or when the id differs,
				// compared with case. An unknown id such as "fr-CA" is retried as "fr", but the
				// caller's "fr-CA" is still stored as the lcid. With no match at all, both the
				// lcid and the locale revert to the default, so this relies on LoadConfiguration
				// having set one.
				if(_CurrentLocale == null || String.Compare(_CurrentLcid, value) != 0)
				{
					string sKey = value.ToLower();
					if(!_Locales.ContainsKey(sKey) && sKey.Length > 2)
					{
						sKey = sKey.Substring(0, 2);
					}
					if(_Locales.ContainsKey(sKey))
					{
						_CurrentLcid = value;
						_CurrentLocale = _Locales[sKey];
					}
					else
					{
						_CurrentLcid = _DefaultLcid;
						_CurrentLocale = _DefaultLocale;
					}

					// Make sure the string table for the locale is loaded.
					if(!_CurrentLocale.IsLoaded)
					{
						_CurrentLocale.LoadTable();
					}
				}
			}
		}

		public static string LocaleId
		{
			get
			{
				if(_CurrentLocale != null)
				{
					return _CurrentLocale.LocaleId;
				}
				else
				{
					return _DefaultLocale.LocaleId;
				}
			}
		}

		/// <summary>
		/// Gets the <see cref="System.Windows.FlowDirection"/> for the current locale.
		/// </summary>
		/// <value>The <see cref="System.Windows.FlowDirection"/> for the current locale or default locale.</value>
		public static FlowDirection FlowDirection
		{
			get
			{
				// Uses the first two characters of the stored lcid and compares them with case, so
				// only lowercase "ar" and "he" give right-to-left.
				string sCode = _CurrentLcid.Substring(0, 2);

				if(String.Compare(sCode, "ar") == 0 || String.Compare(sCode, "he") == 0)
				{
					return FlowDirection.RightToLeft;
				}
				else
				{
					return FlowDirection.LeftToRight;
				}
			}
		}

		public static MessageBoxOptions MessageBoxFlow
		{
			get
			{
				string sCode = _CurrentLcid.Substring(0, 2);

				if(String.Compare(sCode, "ar") == 0 || String.Compare(sCode, "he") == 0)
				{
					return MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading;
				}
				else
				{
					return MessageBoxOptions.None;
				}
			}
		}

		public static Dictionary<string, string> Variables
		{
			get
			{
				return _Variables;
			}
		}
		#endregion

		#region Methods
		/// <summary>
		/// Every file path is combined with the directory of the executing assembly, and a missing
		/// main or extended file throws ApplicationException. The default locale's table is loaded
		/// here. The other locales are only constructed here and load their tables when first
		/// selected through Locale.
		/// </summary>
		public static void LoadConfiguration(XmlNode wxlLocalizationNode)
		{
			string sStartupPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			XmlNode node;

			_DefaultLcid = wxlLocalizationNode.Attributes["defaultLangId"].Value;
			string sDefaultWxlFile = wxlLocalizationNode.Attributes["defaultWxlFile"].Value;

			node = wxlLocalizationNode.Attributes["defaultExtendedWxlFile"];
			string sDefaultExtendedWxlFile = null;
			if(node != null)
			{
				sDefaultExtendedWxlFile = node.Value;
				sDefaultExtendedWxlFile = Path.Combine(sStartupPath, sDefaultExtendedWxlFile);
			}
			sDefaultWxlFile = Path.Combine(sStartupPath, sDefaultWxlFile);
			if(File.Exists(sDefaultWxlFile))
			{
				_DefaultLocale = new WxlLocale(_DefaultLcid, sDefaultWxlFile);
				if(!String.IsNullOrEmpty(sDefaultExtendedWxlFile))
				{
					if(File.Exists(sDefaultExtendedWxlFile))
					{
						_DefaultLocale.Extend(sDefaultExtendedWxlFile);
					}
					else
					{
						throw new ApplicationException("Invalid Default Extended Localization Specification");
					}
				}
				_DefaultLocale.LoadTable();
				_Locales.Add(_DefaultLcid, _DefaultLocale);
			}
			else
			{
				throw new ApplicationException("Invalid Default Localization Specification");
			}
			_CurrentLcid = _DefaultLcid;
			_CurrentLocale = _DefaultLocale;

			string sLcid;
			string sWxlPath;
			string sExWxlPath;
			WxlLocale wxlLocale;
			string sLegacyLcid;
			foreach(XmlNode loc in wxlLocalizationNode.ChildNodes)
			{
				if(String.Compare(loc.Name, "Locale", true) == 0)
				{
					sLcid = loc.Attributes["Id"].Value;
					sWxlPath = loc.Attributes["WxlFile"].Value;
					sExWxlPath = null;
					node = loc.Attributes["ExtendedWxlFile"];
					sWxlPath = Path.Combine(sStartupPath, sWxlPath);
					if(node != null)
					{
						sExWxlPath = node.Value;
						sExWxlPath = Path.Combine(sStartupPath, sExWxlPath);
					}
					if(File.Exists(sWxlPath))
					{
						wxlLocale = new WxlLocale(sLcid, sWxlPath);
						if(!String.IsNullOrEmpty(sExWxlPath))
						{
							if(File.Exists(sExWxlPath))
							{
								wxlLocale.Extend(sExWxlPath);
							}
							else
							{
								throw new ApplicationException("Invalid Extended Localization Specification");
							}
						}
						// Dictionary.Add throws ArgumentException on a duplicate key, so each
						// Locale Id must differ from the others and from defaultLangId.
						_Locales.Add(sLcid, wxlLocale);

						// Also register the locale under its two-letter language code,
						// so for zh-hk it is found under zh as well.
						sLegacyLcid = sLcid.Substring(0, 2);
						// The first locale with a given two-letter prefix keeps that alias. For
						// example, if "pt-br" is listed before "pt-pt", then "pt" resolves to the
						// "pt-br" table.
						if(!_Locales.ContainsKey(sLegacyLcid))
						{
							_Locales.Add(sLegacyLcid, wxlLocale);
						}
					}
					else
					{
						throw new ApplicationException("Invalid Localization Specification");
					}
				}
			}

			UpdateLocale();
		}

		public static void UpdateLocale()
		{
			string sCultureName = System.Globalization.CultureInfo.CurrentUICulture.Name;

			// These two culture names are rewritten to "zh-hans" before lookup. If that id is not
			// configured, the Locale setter's fallback still tries "zh".
			if((sCultureName == "zh-CN") || (sCultureName == "zh-CHS"))
			{
				sCultureName = "zh-hans";
			}

			Locale = sCultureName;
		}

		public static string GetErrorString(int errCode)
		{
			// Only the low 16 bits are kept: for example, 0x80070643 becomes 0x643, so the id
			// looked up is "Error_1603".
			int code = errCode & 0xFFFF;

			string sId = "Error_" + code;
			return GetString(sId);
		}

		public static string GetString(string sId)
		{
			// An id listed in Variables is replaced by its mapped value, which is looked up again.
			// So if A maps to B, asking for A returns B's string, or follows B's own mapping if B
			// has one.
			if (!String.IsNullOrEmpty(sId) && _Variables.Keys.Contains(sId))
			{
				// we have a variable for this id
				return GetString(_Variables[sId]);
			}

			try
			{
				return _CurrentLocale.GetString(sId);
			}
			catch (NullReferenceException)
			{
				// If the lookup throws NullReferenceException, the locale is picked again from the
				// UI culture and the lookup is repeated once, outside the try.
				UpdateLocale();
			}
			return _CurrentLocale.GetString(sId);
		}

		public static string LookupLegacyTLcid(string LCid = null)
		{
			// With no argument, the current lcid is used. "pt-BR" matches "pt-br" directly and
			// gives "PTB". "de-AT" misses, is cut to "de" and gives "DEU". "zh-SG" is cut to "zh",
			// which is not a key, so null is returned.
			string sLcid = LCid;
			if (sLcid == null)
			{
				sLcid = _CurrentLcid;
			}
			if (sLcid != null)
			{
				sLcid = sLcid.ToLower();
			}
			
			// First go with the full lcid:
			if (_TLAMap.ContainsKey(sLcid))
			{
				return _TLAMap[sLcid];
			}

			// Then try the language without the culture:
			sLcid = sLcid.Substring(0, 2);
			if (_TLAMap.ContainsKey(sLcid))
			{
				return _TLAMap[sLcid];
			}

			return null;
		}
		#endregion
	}
}
