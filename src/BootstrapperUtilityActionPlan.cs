using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;

namespace Intel.SELVILIN.Bootstrapper.UX
{
    /// <summary>
    /// Maps action names to a utility action class for saving and loading from file.
    /// </summary>
    public class BootstrapperUtilityActionPlan
    {
        /// <summary>
        /// Keys are the TypeId strings, which double as the XML element names read in LoadXml.
        /// </summary>
        private Dictionary<string, Type> _actionTypeMap; // Maps actions XML names to bootstrapper action types for saving and loading.
        /// <summary>
        /// Each list keeps insertion order, and that order is the order in which Install, Uninstall
        /// and Repair run the actions.
        /// </summary>
        private Dictionary<string, List<BootstrapperUtilityAction>> _sequenceTable;  // Maps sequence names to lists of actions that should be installed, repaired, uninstalled.

        /// <summary>
        /// Initialize the object with a list of bootstrapper utility actions using a map.
        /// </summary>
        public BootstrapperUtilityActionPlan()
        {
            // Map the XML save node names to the class.
            BSUtilityCacheSettingsFile tmpSettings = new BSUtilityCacheSettingsFile();
            BSUtilityPublishDellSettings tmpDell = new BSUtilityPublishDellSettings();
            BSUtilityRemoveRelatedOrphan tmpRelatedOrphan = new BSUtilityRemoveRelatedOrphan();
            BSUtilityWindowsUpdateCleanup tmpWinUpdateCleanup = new BSUtilityWindowsUpdateCleanup();

            _actionTypeMap = new Dictionary<string, Type>();
            // Dictionary.Add throws on a duplicate TypeId, so every action class must return a
            // distinct TypeId.
            _actionTypeMap.Add(tmpSettings.TypeId, tmpSettings.GetType());
            _actionTypeMap.Add(tmpDell.TypeId, tmpDell.GetType());
            _actionTypeMap.Add(tmpRelatedOrphan.TypeId, tmpRelatedOrphan.GetType());
            _actionTypeMap.Add(tmpWinUpdateCleanup.TypeId, tmpWinUpdateCleanup.GetType());
            // Note: Add classes and typeId values when creating new bootstrapper actions.

            _sequenceTable = new Dictionary<string, List<BootstrapperUtilityAction>>();
        }

        /// <summary>
        /// Gets the actions to run in a named sequence.
        /// </summary>
        public Dictionary<string, List<BootstrapperUtilityAction>> SequenceTable
        {
            get { return _sequenceTable; }
        }

        /// <summary>
        /// Loads XML data from an assumed local path.
        /// 
        /// Clears the current object of all actions.
        /// </summary>
        /// <param name="Path">Local path to the XML file that contains actions with parameters.</param>
        public void LoadXmlFile(string Path)
        {
            // Read in the file
            StreamReader theFileReader = new StreamReader(Path);
            string xmlStr = theFileReader.ReadToEnd();
            theFileReader.Close();

            // Hand off parsing.
            LoadXml(xmlStr);
        }

        /// <summary>
        /// Loads Action data from an XML string.
        /// 
        /// Clears the object of all current Actions.
        /// </summary>
        /// <param name="xmlStr"></param>
        public void LoadXml(string xmlStr)
        {
            // The table is cleared before parsing, so if the XML fails to parse the previous plan
            // is already gone.
            _sequenceTable.Clear();

            XmlDocument newDoc = new XmlDocument();
            newDoc.XmlResolver = null;
            newDoc.LoadXml(xmlStr);

            XmlNode masterNode = newDoc.SelectSingleNode("/BootstrapperUtilitySettings");
            if (masterNode != null)
            {
                foreach (System.Xml.XmlNode node in masterNode.ChildNodes)
                {
                    if ("Sequence" == node.Name)
                    {
                        // A Sequence element with no Name attribute throws here, and a repeated
                        // sequence name throws when it is added below.
                        String seqName = node.Attributes["Name"].Value;
                        List<BootstrapperUtilityAction> actionList = new List<BootstrapperUtilityAction>();

                        // Iterate over each BSUtilityAction child node
                        foreach (System.Xml.XmlNode actionNode in node.ChildNodes)
                        {
                            // Check for valid type
                            if (_actionTypeMap.ContainsKey(actionNode.Name))
                            {
                                // Create type instance
                                BootstrapperUtilityAction newAction = (BootstrapperUtilityAction)Activator.CreateInstance(_actionTypeMap[actionNode.Name]);
                                newAction.LoadXml(actionNode);
                                actionList.Add(newAction);
                            }
                        }

                        // Add the sequence
                        _sequenceTable.Add(seqName, actionList);
                    }
                }
            }
        }

        /// <summary>
        /// Saves all current Actions to an XML file at the specified path.
        /// </summary>
        /// <param name="filename">Path to the XML file to save the actions to</param>
        public void SaveXmlFile(string filename)
        {
            XmlDocument xmlDoc = new XmlDocument();
            XmlElement rootNode = xmlDoc.CreateElement("BootstrapperUtilitySettings");
            XmlNode rootActionNode = xmlDoc.AppendChild(rootNode);

            // Iterate over each sequence & build the XML for it.
            foreach (string seqName in _sequenceTable.Keys)
            {
                XmlElement sequenceNode = xmlDoc.CreateElement("Sequence");
                sequenceNode.SetAttribute("Name", seqName);
                XmlNode sequenceXmlNode = rootActionNode.AppendChild(sequenceNode);

                foreach (BootstrapperUtilityAction action in _sequenceTable[seqName])
                {
                    // Each action writes its own element under the Sequence node, so a saved file
                    // can be read back by LoadXml.
                    action.SaveXml(xmlDoc, sequenceXmlNode);
                }
            }

            xmlDoc.Save(filename);
        }

        /// <summary>
        /// Adds the action to a named sequence.
        /// 
        /// If either 'executeBefore' or 'executeAfter' are defined,
        /// the object's properties will be changed to ExecuteBefore or ExecuteAfter.
        /// </summary>
        /// <param name="action">The action to add to the named sequence.</param>
        /// <param name="sequence">The sequence name.</param>
        public void PlanAction(BootstrapperUtilityAction action, string sequence, string executeBefore, string executeAfter)
        {
            // Check for nonexistent sequence and add an entry.
            if (!_sequenceTable.ContainsKey(sequence))
            {
                // A sequence is created on first use, so callers never have to register one in
                // advance.
                _sequenceTable.Add(sequence, new List<BootstrapperUtilityAction>());
            }

            // Update before/after actions we're planning on tying to.
            if (executeBefore != null)
            {
                // Null leaves any existing ordering hint on the action as it is; only non-null
                // values overwrite it.
                action.ExecuteBefore = executeBefore;
            }

            if (executeAfter != null)
            {
                action.ExecuteAfter = executeAfter;
            }

            List<BootstrapperUtilityAction> actions = _sequenceTable[sequence];
            actions.Add(action);
        }

        /// <summary>
        /// Triggers all the actions in the named sequence in the order they appear in the list.
        /// </summary>
        /// <param name="sequenceName">Named sequence.</param>
        public void Install(string sequenceName)
        {
            if (_sequenceTable.ContainsKey(sequenceName))
            {
                foreach (BootstrapperUtilityAction item in _sequenceTable[sequenceName])
                {
                    // Return values are ignored and an exception from one action stops the rest of
                    // the sequence; an unknown name does nothing.
                    item.Install();
                }
            }
        }

        /// <summary>
        /// Triggers all the actions in the named sequence in the order they appear in the list.
        /// </summary>
        /// <param name="sequenceName">Named sequence.</param>
        public void Uninstall(string sequenceName)
        {
            if (_sequenceTable.ContainsKey(sequenceName))
            {
                foreach (BootstrapperUtilityAction item in _sequenceTable[sequenceName])
                {
                    item.Uninstall();
                }
            }
        }

        /// <summary>
        /// Triggers all the actions in the named sequence in the order they appear in the list.
        /// </summary>
        /// <param name="sequenceName">Named sequence.</param>
        public void Repair(string sequenceName)
        {
            if (_sequenceTable.ContainsKey(sequenceName))
            {
                foreach (BootstrapperUtilityAction item in _sequenceTable[sequenceName])
                {
                    item.Repair();
                }
            }
        }
    } // End of class
} // End of namespace
