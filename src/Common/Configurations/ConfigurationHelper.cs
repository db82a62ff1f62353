/*
 * Loads a key=value settings file into a dictionary and returns values by key, or null for keys
 * not present.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;

namespace Common.Configurations
{
    public class ConfigurationHelper
    {
        public static readonly string TELEMETRY_FILE_PATH = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)
            + "\\Intel\\WiGig\\Telemetry\\OptIn.dat";

        private Dictionary<string, string> m_Conf = new Dictionary<string, string>();

        public ConfigurationHelper(String Path)
        {
            string[] allKeyValuePairs = File.ReadAllLines(Path);
            foreach (string line in allKeyValuePairs)
            {
                string trimmedLine = line.Trim();        //remove any white spaces before and after the line
                if (!string.IsNullOrEmpty(trimmedLine))  //skip empty lines
                {
                    // Splitting on every '=' keeps only the first two parts, so a=b=c yields value
                    // b; a non-empty line without '=' throws IndexOutOfRangeException, and a
                    // repeated key makes Add throw ArgumentException.
                    string[] keyValue = trimmedLine.Split('=');
                    m_Conf.Add(keyValue[0], keyValue[1]);
                }
            }
        }

        public String ReadSettings(String key)
        {
            if(m_Conf.ContainsKey(key))
                return m_Conf[key];
            else
                return null;
        }
    }
}
