/*
 * Parses a command line into named on/off switches and named string values. Callers first register
 * spellings with AddSwitch and AddValue, where each '|'-separated spelling, with any leading '/'
 * or '-' dropped, maps to an id. Parse then splits the string into tokens and fills two result
 * dictionaries keyed by id, which GetSwitch and GetValue read. Switches and values share one
 * spelling namespace, so registering a spelling twice throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Intel.SELVILIN.Bootstrapper.UX
{
    public class CommandLineOptions
    {
        /// <summary>
        /// Maps a spelling, without its prefix, to a switch id. _valueMap does the same for value
        /// options.
        /// </summary>
        private  Dictionary<string,string> _switchMap;
        /// <summary>
        /// Holds the ids of switches found by Parse. Only true is ever stored.
        /// </summary>
        private  Dictionary<string,bool> _switch;

        private  Dictionary<string,string> _valueMap;
        private  Dictionary<string,string> _value;

        public CommandLineOptions()
        {
            _switch = new Dictionary<string,bool>();
            _switchMap = new Dictionary<string,string>();

            _value = new Dictionary<string,string>();
            _valueMap = new Dictionary<string,string>();
        }

        public void AddSwitch(string id, string param)
        {
            // For example, "/q|-quiet|silent" registers "q", "quiet" and "silent" for one id.
            // Parse only looks up tokens that start with '/' or '-', so "silent" still has to be
            // typed with a prefix.
            foreach(string val in param.Split('|'))
            {
                if (val.StartsWith("/") || val.StartsWith("-"))
                {
                    // Checking both maps keeps one spelling from meaning both a switch and a
                    // value.
                    if (_switchMap.ContainsKey(val.Substring(1)) || _valueMap.ContainsKey(val.Substring(1)))
                        throw new ArgumentException("Error: Invalid duplicate option specification: " + val.Substring(1));
                    _switchMap.Add(val.Substring(1), id);
                }
                else
                {
                    if (_switchMap.ContainsKey(val) || _valueMap.ContainsKey(val))
                        throw new ArgumentException("Error: Invalid duplicate option specification: " +val);
                    _switchMap.Add(val, id);
                }
            }
        }

        public void AddValue(string id, string param)
        {
            foreach (string val in param.Split('|'))
            {
                if (val.StartsWith("/") || val.StartsWith("-"))
                {
                    if (_switchMap.ContainsKey(val.Substring(1)) || _valueMap.ContainsKey(val.Substring(1)))
                        throw new ArgumentException("Error: Invalid duplicate option specification: " +val.Substring(1));
                    _valueMap.Add(val.Substring(1), id);
                }
                else
                {
                    if (_switchMap.ContainsKey(val) || _valueMap.ContainsKey(val))
                        throw new ArgumentException("Error: Invalid duplicate option specification: " +val);
                    _valueMap.Add(val, id);
                }
            }
        }

        /// <summary>
        /// Returns null when the value option did not appear.
        /// </summary>
        public string GetValue(string id)
        {
            if (_value.ContainsKey(id))
                return _value[id];
            return null;
        }

        public bool GetSwitch(string id)
        {
            // A switch that was never seen reads as false.
            return _switch.ContainsKey(id) && _switch[id];
        }

        public void Parse(string cmdLine)
        {
            RegexOptions options = RegexOptions.None;
            // A token is either a double-quoted run ending at a quote not preceded by a backslash,
            // captured without its quotes, or a run of non-whitespace. For example, /log "C:\my
            // dir\a.txt" -q gives /log, C:\my dir\a.txt and -q; backslashes are kept as written.
            Regex regex = new Regex("((\"((?<param>.*?)(?<!\\\\)\")|(?<param>[^\\s]+))(\\s)*)", options);
            List<string> args = new List<string>();

            MatchCollection matches = regex.Matches(cmdLine);

            foreach (Match mMatch in matches)
            {
                if (mMatch.Groups["param"].Success)
                {
                    args.Add(mMatch.Groups["param"].Value);
                }
            }

            int i=0;
            while (i<args.Count)
            {
                // Tokens without a prefix that were not consumed as values, and prefixed tokens
                // with no registered spelling, are skipped.
                if (args[i].StartsWith("/") || args[i].StartsWith("-"))
                {
                    string lessArg = args[i].Substring(1);
                    if (_switchMap.ContainsKey(lessArg))
                    {
                        // A repeated switch is accepted and changes nothing.
                        if(!_switch.ContainsKey(_switchMap[lessArg]))
                            _switch.Add(_switchMap[lessArg], true);
                        i++;
                        continue;
                    }
                    else if (_valueMap.ContainsKey(lessArg))
                    {
                        if (!_value.ContainsKey(_valueMap[lessArg]))
                        {
                            // The value must be the next token and must not start with '/' or '-',
                            // so such values cannot be passed.
                            if(args.Count<=i+1 || args[i+1].StartsWith("/") || args[i+1].StartsWith("-"))
                                throw new ArgumentException("No value specified for arguement " + lessArg);
                            _value.Add(_valueMap[lessArg], args[i+1]);
                        }

                        else
                        {
                            if (args.Count <= i + 1 || args[i + 1].StartsWith("/") || args[i + 1].StartsWith("-"))
                                throw new ArgumentException("No value specified for arguement " + lessArg);
                            // When a value option repeats, the last value wins.
                            _value[_valueMap[lessArg]] = args[i+1];
                        }
                            

                        // Steps past both the option and its value.
                        i+=2;
                        continue;
                    }
                }
                i++;
            }
        }

    }
}
