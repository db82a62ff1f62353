using System;
using System.Collections.Generic;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Intel.SELVILIN.Bootstrapper.UX.Models
{
    /// <summary>
    /// Basic message object.
    /// </summary>
    class LogMessage
    {
        /// <summary>
        /// Base log constructor.
        /// </summary>
        /// <param name="message">Message to log.</param>
        /// <param name="prefix">Inserted before the message as "prefix: message".</param>
        public LogMessage(string message = null, string prefix = null)
        {
            this.Type = LogMessageType.Message;
            // A null or empty message always becomes "", dropping the prefix; "x" with prefix
            // "Warning" becomes "Warning: x".
            if (!string.IsNullOrEmpty(message))
            {
                if (!string.IsNullOrEmpty(prefix))
                {
                    this.Message = prefix + ": " + message;
                }
                else
                {
                    this.Message = message;
                }
            }
            else
            {
                this.Message = "";
            }
        }

        /// <summary>
        /// Outputs message.
        /// </summary>
        /// <returns>Message</returns>
        public override string ToString()
        {
            return this.Message;
        }

        /// <summary>
        /// Gets the log message's type.
        /// </summary>
        public LogMessageType Type { get; protected set; }

        /// <summary>
        /// Gets message.
        /// </summary>
        public string Message { get; private set; }
    }

    /// <summary>
    /// Log message with type LogMessageType.Notice.
    /// </summary>
    class LogNotice : LogMessage
    {
        /// <summary>
        /// Log notice constructor.
        /// </summary>
        /// <param name="notice">Notice to set</param>
        public LogNotice(string notice = null)
            :
            base(notice, "Notice")
        {
            this.Type = LogMessageType.Notice;
        }
    }

    /// <summary>
    /// Log message with type LogMessageType.Warning.
    /// </summary>
    class LogWarning : LogMessage
    {
        /// <summary>
        /// Log warning constructor.
        /// </summary>
        /// <param name="warning">Message to set</param>
        public LogWarning(string warning = null)
            :
            base(warning, "Warning")
        {
            this.Type = LogMessageType.Warning;
        }
    }

    /// <summary>
    /// Log message with type LogMessageType.Error.
    /// </summary>
    class LogError : LogMessage
    {
        /// <summary>
        /// Log error constructor level.
        /// </summary>
        /// <param name="error">Message to set</param>
        public LogError(string error = null)
            :
            base(error, "Error")
        {
            this.Type = LogMessageType.Error;
        }
    }

    /// <summary>
    /// Class to enable logging to the burn engine's active log after initialization completes.
    /// </summary>
    static class Log
    {
        static Log()
        {
            Log.Messages = new List<LogMessage>();
            Log.BurnEngine = null;

            // Set logging level to LogMessageType.Message to enable all logging by default.
            Log.Level = LogMessageType.Message;
        }

        /// <summary>
        /// Routine for LogMessageType.Message log entries.
        /// </summary>
        /// <param name="message">Message to log</param>
        public static void Message(string message, params object[] args)
        {
            // The text goes through string.Format, so literal braces must be doubled even when no
            // args are given.
            AddEntry(new LogMessage(string.Format(message, args)));
        }

        /// <summary>
        /// Routine for LogMessageType.Notice log entries.
        /// </summary>
        /// <param name="notice">Notice to log</param>
        public static void Notice(string notice, params object[] args)
        {
            AddEntry(new LogNotice(string.Format(notice, args)));
        }

        /// <summary>
        /// Routine for LogMessageType.Warning log entries.
        /// </summary>
        /// <param name="warning">String to log</param>
        public static void Warning(string warning, params object[] args)
        {
            AddEntry(new LogWarning(string.Format(warning, args)));
        }

        /// <summary>
        /// Routine for LogMessageType.Error log entries.
        /// </summary>
        /// <param name="error">String to log</param>
        public static void Error(string error, params object[] args)
        {
            AddEntry(new LogError(string.Format(error, args)));
        }

        /// <summary>
        /// Flush all log entries from our queue.
        /// </summary>
        /// <param name="attemptFlushToBurnEngine">Try to log messages to the burn engine.</param>
        /// <returns>List of messages that were removed from the queue.</returns>
        public static List<LogMessage> Flush(bool attemptFlushToBurnEngine = true)
        {
            // The queue is swapped out before it is written, so an entry added while flushing
            // lands in the new list.
            List<LogMessage> messagesBak = Log.Messages;
            Log.Messages = new List<LogMessage>();

            // Log all entries to the now setup burn log.
            if (attemptFlushToBurnEngine && Log.BurnEngine != null)
            {
                foreach (LogMessage logEntry in messagesBak)
                {
                    LogMessageToEngine(logEntry);
                }
            }

            return messagesBak;
        }


        /// <summary>
        /// A function that takes a LogMessage and emits it to the BurnEngine
        /// </summary>
        /// <param name="logMessage">The LogMessage to emit</param>
        /// <returns>True if the LogMessage is emitted</returns>
        private static bool LogMessageToEngine(LogMessage logMessage)
        {
            bool messageLogged = false;
            // A message is written only when its type is at or below Level; every type goes to the
            // engine at Verbose level.
            if (logMessage != null && Log.BurnEngine != null && logMessage.Type <= Log.Level)
            {
                Log.BurnEngine.Log(LogLevel.Verbose, logMessage.Message);
                messageLogged = true;
            }

            return messageLogged;
        }

        /// <summary>
        /// The inner routine called by other log commands to build the type of LogMessage object.
        /// </summary>
        /// <param name="entry">LogMessage entry to append.</param>
        private static void AddEntry(LogMessage entry)
        {
            if (Log.BurnEngine != null)
            {
                // Resolve any old entries in our initial log before logging current message message.
                if (Log.Messages.Count > 0)
                    Log.Flush(true);

                LogMessageToEngine(entry);
            }
            else
            {
                // Store this message in our catch-all array.
                Log.Messages.Add(entry);
            }
        }

        /// <summary>
        /// Setting the BurnEngine object will allow Log to log entries to the burn engine's log.
        /// </summary>
        /// <param name="burnEngine">Handle to the active Burn Engine's Engine object</param>
        public static void SetBurnEngine(Engine burnEngine)
        {
            // Queued entries are not written here; they go out on the next log call or an explicit
            // Flush.
            Log.BurnEngine = burnEngine;
        }

        /// <summary>Gets or sets the messages to use for storing log messages before the Burn Engine is initialized.</summary>
        private static List<LogMessage> Messages { get; set; }

        /// <summary>The command at this level and "higher" severity will be logged where "Error" is considered high severity and Message is low severity.</summary>
        public static LogMessageType Level { get; set; }

        /// <summary>Gets the handle to the Burn Engine's internal log.</summary>
        private static Engine BurnEngine { get; set; }
    } // End of class
} // End of namespace
