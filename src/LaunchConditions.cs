/*
 * Holds the conditions a bundle checks before launching: an OS version range, a minimum battery
 * level and whether elevated rights are needed, each with an optional failure message. The XML
 * constructor fills them from child nodes and callers read them through the getters. Only the
 * battery rule is evaluated here; the OS bounds are exposed as unparsed strings.
 */
using System;
using System.Linq;
using System.Xml;

namespace Intel.SELVILIN.Bootstrapper.UX
{
    public class LaunchConditions
    {
        #region Private members
        /// <summary>
        /// Zero, the default, means no battery requirement.
        /// </summary>
        private int _minBatteryLevel;
        private string _failBatteryMsg;
        private string _minOSVer;
        private string _maxOSVer;
        private string _failOSMsg;
        private string _requirePrivilegedMsg;

        /// <summary>
        /// Resets every condition to not required. Both constructors call it first, so the XML
        /// constructor overrides only what the node supplies.
        /// </summary>
        private void _InitMembers()
        {
            _minBatteryLevel = 0;
            _failBatteryMsg = null;
            _minOSVer = null;
            _maxOSVer = null;
            _failOSMsg = null;
            this.RequirePrivileged = false;
            _requirePrivilegedMsg = null;
        }
        #endregion

        #region Constructor(s)
        public LaunchConditions()
        {
            _InitMembers();
        }

        public LaunchConditions(XmlNode LaunchConditionsNode)
        {
            _InitMembers();

            // The node must not be null. SupportOs and MinBatteryLevel match case-sensitively,
            // RequirePrivileged ignores case, and other nodes are skipped; a repeated node
            // overwrites earlier values where it supplies them.
            foreach (XmlNode node in LaunchConditionsNode.ChildNodes)
            {
                #region Parse SupportOs
                if (String.Compare("SupportOs", node.Name) == 0)
                {
                    foreach (XmlAttribute attr in node.Attributes)
                    {
                        if (String.Compare(attr.Name, "minVersion") == 0)
                        {
                            // Empty attribute values are ignored, so minVersion="" leaves the
                            // bound null rather than storing an empty string.
                            if (attr.Value.Length > 0)
                                _minOSVer = attr.Value;
                        }
                        else if (String.Compare(attr.Name, "maxVersion") == 0)
                        {
                            if (attr.Value.Length > 0)
                                _maxOSVer = attr.Value;
                        }
                        else if ((String.Compare(attr.Name, "Message") == 0) &&
                            (attr.Value.Length > 0))
                            _failOSMsg = attr.Value;
                    }
                }
                #endregion // End parsing SupportOs

                #region Parse MinBatteryLevel
                if (String.Compare("MinBatteryLevel", node.Name) == 0)
                {
                    // The text must be an integer: Int32.Parse throws FormatException for empty or
                    // non-numeric text such as "50%" and OverflowException outside the Int32
                    // range, ending the constructor.
                    _minBatteryLevel = Int32.Parse(node.InnerText);

                    foreach (XmlAttribute attr in node.Attributes)
                    {
                        if (String.Compare(attr.Name, "Message") == 0)
                        {
                            if (attr.Value.Length > 0)
                                this._failBatteryMsg = attr.Value;
                        }
                    } // End of foreach loop
                }
                #endregion

                #region Parse RequirePrivileged

                if (String.Compare("RequirePrivileged", node.Name, true) == 0)
                {
                    // The element's presence alone turns the requirement on; nothing in it can
                    // turn it off.
                    this.RequirePrivileged = true;

                    foreach (XmlAttribute attr in node.Attributes)
                    {
                        if (String.Compare(attr.Name, "Message", true) == 0)
                        {
                            if (attr.Value.Length > 0)
                                this._requirePrivilegedMsg = attr.Value;
                        }
                    }
                }
                #endregion
            } // End of foreach
        } // End of Constructor
        #endregion

        #region Property Getters and Setters
        #region MinBatteryLevel

        /// <summary>
        /// Gets or sets the numeric value that represents the minimum battery power needed.
        /// </summary>
        public Int32 MinBatteryLevel
        {
            get{return _minBatteryLevel;}
            set { _minBatteryLevel = value; }
        }

        /// <summary>
        /// Gets the string representation of the error message to dispaly when the MinBatteryLevel is insufficient
        /// </summary>
        public string MinBatteryLevelErrorMessage
        {
            get { return _failBatteryMsg; }
        }
        #endregion

        public string UnsupportedOSErrorMessage
        {
            get { return _failOSMsg; }
        }

        public string MinOSVersion
        {
            get { return _minOSVer; }
        }

        public string MaxOSVersion
        {
            get { return _maxOSVer; }
        }

        #region Privileged Access

        /// <summary>
        /// Gets a flag  indicating whether admin ("run as admin") permissions
        /// are required to launch this bundle.
        /// </summary>
        public bool RequirePrivileged { get; private set; }

        /// <summary> Gets the message from the "requiresPrivileged" node's attribute("Message").
        /// </summary>
        public string RequirePrivilegedErrorMessage
        {
            get { return _requirePrivilegedMsg; }
        }

        #endregion

        #endregion

        /// <summary>
        /// Checks whether the minimum battery level condition is satisfied
        /// </summary>
        /// <param name="batteryLevel">Level of power as retrieved from the battery</param>
        /// <returns>true or false</returns>
        public bool IsSufficientBattery(int batteryLevel)
        {
            // The comparison is inclusive: with a minimum of 20, a level of 20 fails and 21
            // passes. A minimum of 0 or less passes every level, including negative readings.
            if ((this._minBatteryLevel > 0) && (batteryLevel <= this._minBatteryLevel))
                return false;

            return true;
        }
    }
}
