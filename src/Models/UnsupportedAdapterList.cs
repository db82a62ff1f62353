/*
 * Collects hardware ID strings from an XML configuration node by walking SetupConfigurations, then
 * UnsupportedAdapterList, then each Adapter child, and keeping every non-empty text value. The
 * constructor that takes a node creates the list before parsing, and the property hands out that
 * same list rather than a copy.
 */
using System.Collections.Generic;
using System.Xml;

namespace Intel.SELVILIN.Bootstrapper.UX.Models
{
    class UnsupportedAdapterList : XmlConfiguredObject
    {
        
        private List<string> _unblacklisthwid;
     
        public List<string> UnBlacklisthwid
        {
            get { return _unblacklisthwid; }
        }

       
        private void _InitMembers()
        {
            _unblacklisthwid = new List<string> ();  
        }
       
        public UnsupportedAdapterList()
        {
            _InitMembers();
         
        }

        public UnsupportedAdapterList(XmlNode FlagsNode) 
        {
            // The list must exist before parsing, because ParseXmlNode only appends to it and
            // never creates it.
            _InitMembers();
            ParseXmlNode(FlagsNode);
        }

        protected override void ParseXmlNode(XmlNode FlagsNode)
        {
            XmlNode SetupConfigurationsNode =
                XmlValidator.GetChildNode(FlagsNode, "SetupConfigurations", true);

            // A null result at any level stops the walk and leaves the list empty, so a missing
            // section is not an error here.
            if (SetupConfigurationsNode != null)
            {
                XmlValidator.SetValidChildNodes(SetupConfigurationsNode,
                    new string[] { "UnsupportedAdapterList" });

                XmlNode UnSupportedAdapterListNode = XmlValidator.GetChildNode(
                    SetupConfigurationsNode,
                    "UnsupportedAdapterList",
                    true);

                if (UnSupportedAdapterListNode != null)
                {
                    List<XmlNode> AdapterNodes = XmlValidator.GetChildNodes(UnSupportedAdapterListNode,
                    "Adapter",
                    true);

                    if (AdapterNodes != null)
                    {
                        foreach(XmlNode AdapterNode in AdapterNodes)
                        {
                            string HwId = XmlValidator.GetValue(AdapterNode, null, false, null);
                            // Null or empty values are skipped, but duplicates are kept. For
                            // example, Adapter texts "A", "", "A" give the list ["A", "A"].
                            if (!string.IsNullOrEmpty(HwId))
                            {
                                  _unblacklisthwid.Add(HwId);
                            }
                        }
                    }

                }

            }

           
        
        }

        public override void GenerateXmlDocToSave(XmlDocument saveDoc, XmlNode selectableFeaturesNode)
        {
        }


     
    }
}
