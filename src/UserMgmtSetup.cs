/*
 * Holds installer setup flags that can be layered from several configuration sources.
 * InheritableBoolean pairs a boolean with a flag telling whether it was explicitly assigned, and
 * Inherit lets only an assigned source value override. SetupFlags uses null or -1 to mark a value
 * as unset. Its Inherit copies only set values, LoadXmlNode reads them from a SetupFlags element,
 * and SaveXml writes them back. Raw mode text is mapped to the bootstrapper's Display and Restart
 * enums when read.
 */
using System;
using System.Xml;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

 
namespace Intel.SELVILIN.Bootstrapper.UX
{
	public class InheritableBoolean
	{
		/// <summary>
		/// Stays true until Value is assigned. The constructors never clear it, so new
		/// InheritableBoolean(true) still counts as a default.
		/// </summary>
		bool			_bDefault;
		bool			_bValue;

		public InheritableBoolean()
		{
			_bDefault = true;
			_bValue = false;
		}
		public InheritableBoolean(bool value)
		{
			_bDefault = true;
			_bValue = value;
		}
		public InheritableBoolean(InheritableBoolean src)
		{
			_bDefault = src._bDefault;
			_bValue = src._bValue;
		}

		public bool		Value
		{
			get { return _bValue; }
			set
			{
				_bDefault = false;
				_bValue = value;
			}
		}
		public bool		IsDefault
		{
			get { return _bDefault; }
		}

		/// <summary>
		/// Copies the source value only when that value was assigned, which also marks this
		/// instance as assigned. A default source leaves both the value and the default flag
		/// unchanged.
		/// </summary>
		public void		Inherit(InheritableBoolean src)
		{
			if (!src.IsDefault)
				Value = src.Value;
		}

		/// <summary>
		/// Lower-cases and trims the text, then maps yes/true/1 to true and no/false/0 to false, so
		/// " YES " gives true. The result counts as assigned because it goes through the Value
		/// setter. Null throws ArgumentException and any other text throws FormatException.
		/// </summary>
		public static InheritableBoolean	Parse(string value)
		{
			if (value == null)
				throw (new ArgumentException("Unable to Parse <null> value"));

			InheritableBoolean result;
			string str = value.ToLower().Trim();

			if (0 == string.Compare("yes", str)
				|| 0 == string.Compare("true", str)
				|| 0 == string.Compare("1", str))
			{
				result = new InheritableBoolean();
				result.Value = true;
				return result;
			}
			else if (0 == string.Compare("no", str)
				|| 0 == string.Compare("false", str)
				|| 0 == string.Compare("0", str))
			{
				result = new InheritableBoolean();
				result.Value = false;
				return result;
			}
			throw (new FormatException("Unable to convert \"" + value + "\" to <bool>."));
		}

		/// <summary>
		/// On failure the result is a default-marked instance holding bDefault, so a bad value
		/// never counts as assigned and cannot override in Inherit.
		/// </summary>
		public static bool	TryParse(string value, out InheritableBoolean result, bool bDefault = false)
		{
			try
			{
				result = Parse(value);
				return (true);
			}
			catch (ArgumentException e) { result = new InheritableBoolean(bDefault); }
			catch (FormatException e) { result = new InheritableBoolean(bDefault); }
			return (false);
		}

		public string		ToYesNoString()
		{
			if (_bValue)
				return ("Yes");
			return ("No");
		}
		public string		ToIntString()
		{
			if (_bValue)
				return ("1");
			return ("0");
		}
		/// <summary>
		/// Yields "True" or "False", which Parse reads back after lower-casing.
		/// </summary>
		public override string ToString()
		{
			if (_bValue)
				return ("True");
			return ("False");
		}
	}

    public class SetupFlags
    {
		string						_UIMode;
		string						_RebootMode;
		InheritableBoolean			_bAcceptUserCommands;
		string						_PreInstallHook;
		int							_MinBatteryLevel;
		
		// *********************************************************** INIT MEMBER VARIABLES *** 
		private void	_InitMembers()
		{
			_UIMode = null;		//  null is the unset state, blank is legit
			_RebootMode = null;	//  null is the unset state, blank is legit
			// Starts as an unassigned true, so user commands are accepted unless some source
			// assigns false.
			_bAcceptUserCommands = new InheritableBoolean(true);
			_PreInstallHook = null;		//  null is the unset state, blank is legit
			_MinBatteryLevel = -1;		//  -1 is the unset state, 0 is legit
		}

		public SetupFlags()
		{
			_InitMembers();
		}
		public SetupFlags(SetupFlags srcFlags)
		{
			_InitMembers();
			Copy(srcFlags);
		}
        public SetupFlags(XmlNode FlagsNode)
        {
			_InitMembers();
            LoadXmlNode(FlagsNode);
        }

		/// <summary>
		/// Unset or unrecognised text gives Display.Unknown. Matching ignores case and surrounding
		/// spaces, so " Quiet " maps to Display.None.
		/// </summary>
		public Display		UIMode
		{
			get
			{
				if (null == _UIMode)
					return (Display.Unknown);
				string mode = _UIMode.ToLower().Trim();
				switch (mode)
				{
					case null:
						return (Display.Unknown);
					case "silent":
					case "quiet":
					case "none":
						return (Display.None);
					case "passive":
					case "basic":
						return (Display.Passive);
					case "full":
						return (Display.Full);
				}
				return (Display.Unknown);
			}
		}
		/// <summary>
		/// Restart modes follow the same scheme: "ReallySuppress" maps to Restart.Never and unknown
		/// text to Restart.Unknown.
		/// </summary>
		public Restart		RebootMode
		{
			get
			{
				if (null == _RebootMode)
					return (Restart.Unknown);
				string mode = _RebootMode.ToLower().Trim();
				switch (mode)
				{
					case null:
						return (Restart.Unknown);
					case "always":
					case "forcerestart":
						return (Restart.Always);
					case "automatic":
						return (Restart.Automatic);
					case "never":
					case "norestart":
					case "suppress":
					case "reallysuppress":
						return (Restart.Never);
					case "prompt":
					case "promptrestart":
						return (Restart.Prompt);
				}
				return (Restart.Unknown);
			}
		}

		public bool			AcceptUserCommands	{ get {	return _bAcceptUserCommands.Value; } }
		public string		PreInstallHook		{ get { return _PreInstallHook; } }
		public int			MinBatteryLevel		{ get { return _MinBatteryLevel; } }
		
		/// <summary>
		/// Only the listed child names are read, and missing children keep their current values.
		/// Int32.Parse throws FormatException for non-numeric battery text. Unparseable
		/// AcceptUserCommands text leaves an unassigned true.
		/// </summary>
		public void LoadXmlNode(XmlNode FlagsNode)
		{
			// Load the various node elements
            foreach (XmlNode Elt in FlagsNode.ChildNodes)
            {
                if ("UIMode" == Elt.Name)
                {
                    _UIMode = Elt.InnerText;
                }
				else if ("RebootMode" == Elt.Name)
				{
					_RebootMode = Elt.InnerText;
				}
				else if ("PreInstallHookDLL" == Elt.Name)
				{
					_PreInstallHook = Elt.InnerText;
				}
                else if ("AcceptUserCommands" == Elt.Name)
                {
                    InheritableBoolean.TryParse(Elt.InnerText, out _bAcceptUserCommands, true);
                }
				else if ("MinBatteryLevel" == Elt.Name)
				{
					_MinBatteryLevel = Int32.Parse(Elt.InnerText);
				}
            }
        }

        public void SaveXml(XmlDocument saveFile, XmlNode ConfigurationNode)
        {
			// Save setup flags
            XmlElement setupFlagsElt = saveFile.CreateElement("SetupFlags");

			if (null != _UIMode && _UIMode.Length > 0)
			{
				XmlElement UIModeElt = saveFile.CreateElement("UIMode");
				UIModeElt.InnerText = _UIMode;
				setupFlagsElt.AppendChild(UIModeElt);
			}

			if (null != _RebootMode && _RebootMode.Length > 0)
			{
				XmlElement RebootModeElt = saveFile.CreateElement("RebootMode");
				RebootModeElt.InnerText = _RebootMode;
				setupFlagsElt.AppendChild(RebootModeElt);
			}

			if (null != _PreInstallHook && _PreInstallHook.Length > 0)
			{
				XmlElement prehookElt = saveFile.CreateElement("PreInstallHookDLL");
				prehookElt.InnerText = _PreInstallHook;
				setupFlagsElt.AppendChild(prehookElt);
			}

            // Written only when set explicitly, so a reloaded file still yields to a parent's value.
            if (null != _bAcceptUserCommands && !_bAcceptUserCommands.IsDefault)
            {
                XmlElement auElt = saveFile.CreateElement("AcceptUserCommands");
                auElt.InnerText = _bAcceptUserCommands.ToString();
                setupFlagsElt.AppendChild(auElt);
            }

			// Written even when it is -1, which LoadXmlNode reads back as the same unset value.
			XmlElement batteryElt = saveFile.CreateElement("MinBatteryLevel");
			batteryElt.InnerText = _MinBatteryLevel.ToString();
			setupFlagsElt.AppendChild(batteryElt);

			if (setupFlagsElt.HasChildNodes)
			{
				ConfigurationNode.AppendChild(setupFlagsElt);
			}
		}

		// ****************************************************************** INHERITANCE *** 

		public void				Copy(SetupFlags srcFlags)
		{
			// The boolean is cloned so that a later Inherit on this instance cannot alter the
			// source's object.
			_UIMode = srcFlags._UIMode;
			_RebootMode = srcFlags._RebootMode;
			_bAcceptUserCommands = new InheritableBoolean(srcFlags._bAcceptUserCommands);
			_PreInstallHook = srcFlags._PreInstallHook;
			_MinBatteryLevel = srcFlags._MinBatteryLevel;
		}

		/// <summary>
		/// Non-empty strings and non-negative battery levels from the source override. For example,
		/// a source level of 0 replaces 20, while -1 leaves 20.
		/// </summary>
		public void				Inherit(SetupFlags srcFlags)
		{
			if (null != srcFlags._UIMode && srcFlags._UIMode.Length > 0)
				_UIMode = srcFlags._UIMode;
			if (null != srcFlags._RebootMode && srcFlags._RebootMode.Length > 0)
				_RebootMode = srcFlags._RebootMode;
			_bAcceptUserCommands.Inherit(srcFlags._bAcceptUserCommands);
			if (null != srcFlags._PreInstallHook && srcFlags._PreInstallHook.Length > 0)
				_PreInstallHook = srcFlags._PreInstallHook;
			if (srcFlags._MinBatteryLevel >= 0)
				_MinBatteryLevel = srcFlags._MinBatteryLevel;
		}
    }
}
