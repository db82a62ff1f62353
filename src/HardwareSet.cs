/*
 * Holds one hardware set: an identifier plus two ordered lists of PCI and USB hardware id strings.
 * The set is filled from a HardwareSet XML element or by AddPciId/AddUsbId, written back in the
 * same element shape by SaveXml, and searched by ContainsHwId.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Intel.SELVILIN.Bootstrapper.UX
{
    class HardwareSet
    {
        string							_Id;
        List<string>					_PCIIDs;
        List<string>					_USBIDs;

        // *********************************************************** INIT MEMBER VARIABLES *** 
        private void	_InitMembers()
        {
            // Every constructor runs this first, so both lists exist before LoadXml or the Add
            // methods touch them, and the id starts empty rather than null.
            _Id = "";
            _PCIIDs = new List<string>();
            _USBIDs = new List<string>();
        }

        public HardwareSet()
        {
            _InitMembers();
        }
        public HardwareSet(XmlNode HardwareSetNode)
        {
            _InitMembers();
            LoadXml(HardwareSetNode);
        }
        public HardwareSet(string sId)
        {
            _InitMembers();
            _Id = sId;
        }

        /// <summary>
        /// Reads the Id attribute, then appends the inner text of each PCIID and USBID child in
        /// document order. Other child names are ignored and duplicates are kept.
        /// </summary>
        private void	LoadXml(XmlNode HardwareSetNode)
        {
            _Id = HardwareSetNode.Attributes["Id"].Value;

            foreach (XmlNode childnode in HardwareSetNode.ChildNodes)
            {
                if ("PCIID" == childnode.Name)
                {
                    AddPciId(childnode.InnerText);
                }
                else if ("USBID" == childnode.Name)
                {
                    AddUsbId(childnode.InnerText);
                }
            }
        }

        /// <summary>
        /// Writes the Id and then one PCIID and one USBID child per stored value, in the shape
        /// LoadXml reads, and appends the element under the given parent.
        /// </summary>
        public void		SaveXml(XmlDocument saveFile, XmlNode HardwareDetectionNode)
        {
            XmlElement HardwareSetElt = saveFile.CreateElement("HardwareSet");
            HardwareSetElt.SetAttribute("Id", this.Id);

            foreach (string sPciId in _PCIIDs)
            {
                XmlElement PCIIDelt = saveFile.CreateElement("PCIID");
                PCIIDelt.InnerText = sPciId;
                HardwareSetElt.AppendChild(PCIIDelt);
            }

            foreach (string sUsbId in _USBIDs)
            {
                XmlElement USBIDelt = saveFile.CreateElement("USBID");
                USBIDelt.InnerText = sUsbId;
                HardwareSetElt.AppendChild(USBIDelt);
            }

            HardwareDetectionNode.AppendChild(HardwareSetElt);
        }

        public string	Id
        {
            get { return _Id; }
            set { _Id = value; }
        }

        public void		AddPciId(string sPciId)
        {
            _PCIIDs.Add(sPciId);
        }

        public void		AddUsbId(string sUsbId)
        {
            _USBIDs.Add(sUsbId);
        }

        /// <summary>
        /// Uses an exact, case-sensitive match against either list, so an id that differs only in
        /// letter case is not found.
        /// </summary>
        public bool		ContainsHwId(string sId)
        {
            // Test PCIIDs
            if (_PCIIDs.Contains(sId))
                return true;

            // Test USBIDs
            if (_USBIDs.Contains(sId))
                return true;

            return false;
        }
    }

}
