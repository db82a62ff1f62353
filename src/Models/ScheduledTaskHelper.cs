/*
 * Builds Task Scheduler task definitions, attaches a program to run, and registers, lists or
 * deletes tasks through one Task Scheduler COM service object held in a static field. The expected
 * order is to build a definition with one of the Create methods, chain CreateFileExecutionAction
 * onto it, then pass it to CreateOrUpdateScheduledTask, which connects the service and registers
 * the task in the root folder for a group. The triggers a definition gets depend on the bundle's
 * display mode, its LCU flag and the Windows product name read from the registry. Listing and
 * deletion connect the same shared service before they use it.
 */
namespace Intel.SELVILIN.Bootstrapper.UX.Models
{
    using Intel.SELVILIN.Bootstrapper.UX;
    using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
    using Microsoft.Win32;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;
    using System.Security.Principal;
    using System.Text.RegularExpressions;
    using TaskScheduler;

    internal static class ScheduledTaskHelper
    {
        /// <summary>
        /// Pattern with a four-digit year and a 24-hour clock, with the date and time separated by
        /// a space.
        /// </summary>
        private const string SCHEDULED_TASKS_DATE_FORMAT = "yyyy-MM-dd HH:mm:ss";

        /// <summary>
        /// Shared service instance, created on first use and reused by every method here; the
        /// Create methods use it without connecting, while registration, listing and deletion call
        /// Connect on it first.
        /// </summary>
        private static ITaskService taskService;

        /// <summary>
        /// Creates the shared service lazily so that all callers work with the same object.
        /// </summary>
        private static ITaskService GetSchedulerService()
        {
            if (ScheduledTaskHelper.taskService == null)
            {
                ScheduledTaskHelper.taskService = new TaskSchedulerClass();
            }

            return ScheduledTaskHelper.taskService;
        }

        /// <summary>
        /// Construct a ScheduledTask-based Logon-task 
        /// </summary>
        internal static ITaskDefinition CreateTaskOnLogon(string description, string author)
        {
            ITaskService taskService = GetSchedulerService();
            // The flags argument to NewTask is passed as zero; the result is an empty definition
            // that exists only in memory until CreateOrUpdateScheduledTask registers it.
            ITaskDefinition targetTaskDefinition = taskService.NewTask(0);

            targetTaskDefinition.RegistrationInfo.Description = description;
            targetTaskDefinition.RegistrationInfo.Author = author;

            targetTaskDefinition.Settings.Enabled = true;
            targetTaskDefinition.Settings.Hidden = false;
            targetTaskDefinition.Settings.Compatibility = _TASK_COMPATIBILITY.TASK_COMPATIBILITY_V2_1;

            ITriggerCollection targetTaskTriggers = targetTaskDefinition.Triggers;
            // The definition gets a single logon trigger with no UserId and no delay. No action is
            // added here, so callers must chain CreateFileExecutionAction before registering.
            ITrigger actionOnLoginTrigger = targetTaskTriggers.Create(_TASK_TRIGGER_TYPE2.TASK_TRIGGER_LOGON);
            actionOnLoginTrigger.Enabled = true;

            return targetTaskDefinition;
        }

        /// <summary>
        /// Construct a ScheduledTask-based Logon-task 
        /// </summary>
        internal static ITaskDefinition CreateTaskWithDelay(MWGInstallBundle model,
                                                            string description,
                                                            string author,
                                                            TimeSpan? delay)
        {
            ITaskService taskService = GetSchedulerService();
            ITaskDefinition targetTaskDefinition = taskService.NewTask(0);

            targetTaskDefinition.RegistrationInfo.Description = description;
            targetTaskDefinition.RegistrationInfo.Author = author;
            // Source is a fixed label, the same one that CreateTaskOnceWithDelay sets.
            targetTaskDefinition.RegistrationInfo.Source = "WiGig Installer (Setup.exe)";

            targetTaskDefinition.Settings.Enabled = true;
            targetTaskDefinition.Settings.Hidden = false;
            targetTaskDefinition.Settings.Compatibility = _TASK_COMPATIBILITY.TASK_COMPATIBILITY_V2_1;
            // The task may start and keep running on battery power, and StartWhenAvailable lets a
            // missed start run as soon as possible afterwards.
            targetTaskDefinition.Settings.DisallowStartIfOnBatteries = false;
            targetTaskDefinition.Settings.StopIfGoingOnBatteries = false;
            targetTaskDefinition.Settings.StartWhenAvailable = true;

            // set no-expiration on the task: PT0S
            targetTaskDefinition.Settings.ExecutionTimeLimit = "PT0S";

            ITriggerCollection targetTaskTriggers = targetTaskDefinition.Triggers;

            // basicUI is true only for Passive and Full display; any other value, for example
            // Display.None, makes it false and by itself forces the registration trigger below.
            bool basicUI = ((model.Display == Display.Passive) || (model.Display == Display.Full));
            string OS = string.Empty;
            try
            {
                // Reads the Windows ProductName. If the key cannot be opened or read, the catch
                // logs to Trace and leaves OS empty, which fails the "Windows 10" check below.
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion"))
                {
                    OS = (string)key.GetValue("ProductName");
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error occurred while trying to read/write to registry! Additional information: " + ex.ToString());
                OS = string.Empty;
            }

            // A registration trigger, which fires when the task is registered, is added unless all
            // three hold: the run shows UI, LCU is set, and the product name does not begin with
            // "Windows 10". Example: Full display, LCU true and "Windows 7 Enterprise" give no
            // registration trigger; the same run with "Windows 10 Pro" gives one.
            if (!basicUI || !model.LCU || OS.StartsWith("Windows 10"))
            {
                ITrigger actionOnLoginTrigger = targetTaskTriggers.Create(_TASK_TRIGGER_TYPE2.TASK_TRIGGER_REGISTRATION);
                actionOnLoginTrigger.Enabled = true;
            }
            // With a null delay no logon trigger is added, so if the condition above was also
            // false the task has no trigger at all.
            if (delay.HasValue && delay.HasValue)
            {
                ILogonTrigger logonTrigger = targetTaskTriggers.Create(_TASK_TRIGGER_TYPE2.TASK_TRIGGER_LOGON) as ILogonTrigger;
                // The delay becomes an ISO 8601 duration in seconds; for example, a TimeSpan of 2
                // minutes has TotalSeconds 120 and gives "PT120S".
                logonTrigger.Delay = "PT" + delay.Value.TotalSeconds + "S";
                logonTrigger.Enabled = true;
            }
            return targetTaskDefinition;
        }


        /// <summary>
        /// Construct a ScheduledTask-based task that runs once, shortly after it is registered.
        /// </summary>
        internal static ITaskDefinition CreateTaskOnceWithDelay(MWGInstallBundle model,
                                                                  string description,
                                                                  string author,
                                                                  TimeSpan? delay)
        {
            ITaskService taskService = GetSchedulerService();
            ITaskDefinition targetTaskDefinition = taskService.NewTask(0);

            targetTaskDefinition.RegistrationInfo.Description = description;
            targetTaskDefinition.RegistrationInfo.Author = author;
            targetTaskDefinition.RegistrationInfo.Source = "WiGig Installer (Setup.exe)";

            targetTaskDefinition.Settings.Enabled = true;
            targetTaskDefinition.Settings.Hidden = false;
            targetTaskDefinition.Settings.Compatibility = _TASK_COMPATIBILITY.TASK_COMPATIBILITY_V2_1;
            targetTaskDefinition.Settings.DisallowStartIfOnBatteries = false;
            targetTaskDefinition.Settings.StopIfGoingOnBatteries = false;
            targetTaskDefinition.Settings.StartWhenAvailable = true;

            // set no-expiration on the task: PT0S
            targetTaskDefinition.Settings.ExecutionTimeLimit = "PT0S";

            ITriggerCollection targetTaskTriggers = targetTaskDefinition.Triggers;

            bool basicUI = ((model.Display == Display.Passive) || (model.Display == Display.Full));
            string OS = string.Empty;
            RegistryKey key;
            try
            {
                // If OpenSubKey returns null, the GetValue call throws and the catch leaves OS
                // empty.
                key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion");
                using (key)
                {
                    OS = (string)key.GetValue("ProductName");
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error occurred while trying to read/write to registry! Additional information: " + ex.ToString());
                OS = string.Empty;
            }
            // Same rule as in CreateTaskWithDelay: a registration trigger unless UI is shown, LCU
            // is set and the OS name does not start with "Windows 10".
            if (!basicUI || !model.LCU || OS.StartsWith("Windows 10"))
            {
                ITrigger actionOnLoginTrigger = targetTaskTriggers.Create(_TASK_TRIGGER_TYPE2.TASK_TRIGGER_REGISTRATION);
                actionOnLoginTrigger.Enabled = true;
            }
            // The one-shot time trigger is always added, whatever the condition above decided.
            ITimeTrigger timeTrigger = targetTaskTriggers.Create(_TASK_TRIGGER_TYPE2.TASK_TRIGGER_TIME) as ITimeTrigger;
            // StartBoundary is local time five seconds from now, written with a literal T
            // separator and no zone offset. The boundary is fixed when the definition is built,
            // not when it is registered.
            timeTrigger.StartBoundary = DateTime.Now.AddSeconds(5).ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss");
            timeTrigger.Enabled = true;
            return targetTaskDefinition;
        }

        /// <summary>
        /// assigns an action that starts a local executable on this computer. 
        /// </summary>
        internal static ITaskDefinition CreateFileExecutionAction(this ITaskDefinition targetTaskDefinition, string targetApp, string appArguments)
        {
            // Each call appends another exec action to the definition's action collection.
            IActionCollection actions = targetTaskDefinition.Actions;
            _TASK_ACTION_TYPE executionActionType = _TASK_ACTION_TYPE.TASK_ACTION_EXEC;
            IAction pinBatAction = actions.Create(executionActionType);
            IExecAction execAction = pinBatAction as IExecAction;

            // GetSafeFilePath quotes the path so a path containing spaces stays one token; the
            // arguments are stored exactly as given, without quoting.
            execAction.Path = ScheduledTaskHelper.GetSafeFilePath(targetApp);
            execAction.Arguments = appArguments;

            // Returns the same definition so the call can be chained between a Create method and
            // CreateOrUpdateScheduledTask.
            return targetTaskDefinition;
        }

        /// <summary>
        /// Puts quotes around a file-path.
        /// </summary>
        private static string GetSafeFilePath(string path)
        {
            // Null or empty input is returned unchanged rather than becoming a pair of empty
            // quotes.
            if (string.IsNullOrEmpty(path))
            {
                return path;
            }
            // A path already wrapped in quotes is left alone. Example: C:\Program
            // Files\App\run.exe becomes "C:\Program Files\App\run.exe", and passing that result in
            // again returns it unchanged.
            if (path.StartsWith("\"") && path.EndsWith("\""))
            {
                return path;
            }
            return string.Format("\"{0}\"", path);
        }


        /// <summary>
        /// Register the Task with Task Scheduler.
        /// The task will be registered under the root('\') folder.
        /// </summary>
        internal static Exception CreateOrUpdateScheduledTask(this ITaskDefinition taskDefinition, string name, string groupName = "")
        {
            // This method never throws. Success returns null, and any failure in connecting, group
            // lookup or registration is returned as the exception for the caller to inspect.
            try
            {
                ITaskService taskService = GetSchedulerService();
                // Passing Missing.Value for server, user, domain and password connects to the
                // local machine as the current user.
                taskService.Connect(Missing.Value, Missing.Value, Missing.Value, Missing.Value);

                if (string.IsNullOrEmpty(groupName))
                {
                    // An empty group name falls back to the localized name of the Everyone group.
                    groupName = GetGroupName_Everyone();
                }
                ITaskFolder taskFolder = taskService.GetFolder(@"\");
                // TASK_CREATE_OR_UPDATE replaces a task of the same name in the root folder.
                // TASK_LOGON_GROUP ties the task to groupName as a group rather than to one
                // account, and no password is passed.
                taskFolder.RegisterTaskDefinition(name, taskDefinition, (int)(_TASK_CREATION.TASK_CREATE_OR_UPDATE), groupName, null, _TASK_LOGON_TYPE.TASK_LOGON_GROUP, null);
                return null;
            }
            catch (Exception e)
            {
                return e;
            }
        }

        /// <summary>
        /// Returns the Scheduled Tasks that have been registered with TaskScheduler so far.
        /// </summary>
        internal static IEnumerable<IRegisteredTask> GetScheduledTasks(string rootFolder = @"\", bool recursively = false)
        {
            // Creates the shared service directly rather than through GetSchedulerService, then
            // connects it before any folder is read.
            if (ScheduledTaskHelper.taskService == null)
            {
                ScheduledTaskHelper.taskService = new TaskSchedulerClass();
            }
            ScheduledTaskHelper.taskService.Connect(Missing.Value, Missing.Value, Missing.Value, Missing.Value);

            var notinListActions = new List<IRegisteredTask>();

            ITaskFolder taskFolder = ScheduledTaskHelper.taskService.GetFolder(rootFolder);
            // A non-recursive call copies the folder's direct tasks into a list at once. A
            // recursive call returns a lazy sequence that queries the scheduler only as the caller
            // enumerates it.
            if (!recursively)
            {
                foreach (IRegisteredTask task in taskFolder.GetTasks(1))//enum all tasks even hidden ones
                {
                    notinListActions.Add(task);
                }
                return notinListActions;
            }
            return GetScheduledTasks(taskFolder);
        }

        /// <summary>
        /// Walks depth-first: the folder's own tasks come first, then each subfolder is walked in
        /// full before the next one. Results are yielded lazily, so folders are read only as far as
        /// the caller enumerates.
        /// </summary>
        internal static IEnumerable<IRegisteredTask> GetScheduledTasks(ITaskFolder rootFolder)
        {
            foreach (IRegisteredTask item in rootFolder.GetTasks(1))
            {
                yield return item;
            }

            foreach (ITaskFolder item in rootFolder.GetFolders(1))
            {
                IEnumerable<IRegisteredTask> subFoldersTasks = GetScheduledTasks(item);
                foreach (IRegisteredTask tsk in subFoldersTasks)
                {
                    yield return tsk;
                }
            }
        }

        internal static void DeleteScheduledTask(string scheduledTaskName, string folder = "")
        {
            // A null or empty name returns without contacting the scheduler.
            if (string.IsNullOrEmpty(scheduledTaskName))
            {
                return;
            }
            if (ScheduledTaskHelper.taskService == null)
            {
                ScheduledTaskHelper.taskService = new TaskSchedulerClass();
            }
            ScheduledTaskHelper.taskService.Connect(Missing.Value, Missing.Value, Missing.Value, Missing.Value);

            try
            {
                // The catch passes FileNotFoundException on unchanged, and no other exception type
                // is caught, so every failure from GetFolder or DeleteTask reaches the caller.
                ITaskFolder taskFolder = ScheduledTaskHelper.taskService.GetFolder(folder);
                taskFolder.DeleteTask(scheduledTaskName, 0);
            }
            catch (FileNotFoundException)
            {
                throw;
            }
        }

        /// <summary>
        /// Determines the Group-name for the Task-Scheduler job by detecting the name of 'Everyone'
        /// on localized installations as well.
        /// </summary>
        internal static string GetGroupName_Everyone()
        {
            // WorldSid is the well-known SID S-1-1-0. Translating it to an NTAccount gives the
            // group's name in the system language, for example "Everyone" on English Windows.
            var WellknownSid = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
            string groupName = WellknownSid.Translate(typeof(NTAccount)).ToString();

            return groupName;
        }


    }
}
