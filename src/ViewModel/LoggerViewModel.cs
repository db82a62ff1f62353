/*
 * Writes a verbose entry to the Burn engine log for each bootstrapper event subscribed below,
 * without changing the outcome of any of them. The constructor stores the bundle model and at once
 * attaches one handler per event, so logging starts as soon as an instance exists and covers only
 * events raised after that point. Every handler follows the same pattern: it reads fields from the
 * event arguments, joins them into a message tagged with the handler name in brackets, and passes
 * that message to m_Model.Engine.Log at Verbose level. The model reference is the only shared
 * state; all handlers read it and none replace it.
 */
using System;
using System.Linq;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Intel.SELVILIN.Bootstrapper.UX.Models;

namespace Intel.SELVILIN.Bootstrapper.UX.ViewModel
{
    /// <summary>
    /// Nothing calls into an instance after construction; its whole effect comes from the event
    /// subscriptions. Those delegates keep the instance reachable for as long as the bootstrapper
    /// object that holds them stays alive.
    /// </summary>
    public class LoggerViewModel
    {
        /// <summary>
        /// Set once in the constructor and read by every handler. It serves as both the event
        /// source, through Bootstrapper, and the log sink, through Engine.
        /// </summary>
        SELVILINInstallBundle m_Model;
        /// <summary>
        /// bundleData must be non-null and expose a usable Engine and Bootstrapper, because the
        /// first log call and every subscription dereference them. A null argument fails with
        /// NullReferenceException before any handler is attached.
        /// </summary>
        public LoggerViewModel(SELVILINInstallBundle bundleData)
        {
            // Must come before the log call below and before InitializeHandlers, because both
            // reach the engine and the event source only through m_Model.
            m_Model = bundleData;
            m_Model.Engine.Log(LogLevel.Verbose, "[LoggerViewModel::LoggerViewModel.Constructor] Started. ");

            // Subscribing from the constructor means logging cannot be switched on later for an
            // existing instance. Building a second instance over the same bundle attaches a second
            // full set of handlers, so every event would then be logged twice.
            InitializeHandlers();
            m_Model.Engine.Log(LogLevel.Verbose, "[LoggerViewModel::LoggerViewModel.Constructor] Handlers Initialized. ");
        }

        /// <summary>
        /// Initializes all event handlers.
        /// </summary>
        private void InitializeHandlers()
        {
            m_Model.Engine.Log(LogLevel.Verbose, "[LoggerViewModel::InitializeHandlers] Initializing Handlers. ");
            // Each += adds this handler to the event's multicast delegate, and the handlers run in
            // the order they were subscribed. So whether these handlers see Result values before
            // or after other subscribers change them depends on when this instance is created
            // relative to those subscribers.
            m_Model.Bootstrapper.ApplyBegin += new EventHandler<ApplyBeginEventArgs>(LoggerBootstrapper_ApplyBegin);
            m_Model.Bootstrapper.ApplyComplete += new EventHandler<ApplyCompleteEventArgs>(LoggerBootstrapper_ApplyComplete);
            m_Model.Bootstrapper.CacheAcquireBegin += new EventHandler<CacheAcquireBeginEventArgs>(LoggerBootstrapper_CacheAcquireBegin);
            m_Model.Bootstrapper.CacheAcquireComplete += new EventHandler<CacheAcquireCompleteEventArgs>(LoggerBootstrapper_CacheAcquireComplete);
            m_Model.Bootstrapper.CacheAcquireProgress += new EventHandler<CacheAcquireProgressEventArgs>(LoggerBootstrapper_CacheAcquireProgress);
            m_Model.Bootstrapper.CacheBegin += new EventHandler<CacheBeginEventArgs>(LoggerBootstrapper_CacheBegin);
            m_Model.Bootstrapper.CacheComplete += new EventHandler<CacheCompleteEventArgs>(LoggerBootstrapper_CacheComplete);
            m_Model.Bootstrapper.CachePackageBegin += new EventHandler<CachePackageBeginEventArgs>(LoggerBootstrapper_CachePackageBegin);
            m_Model.Bootstrapper.CachePackageComplete += new EventHandler<CachePackageCompleteEventArgs>(LoggerBootstrapper_CachePackageComplete);
            m_Model.Bootstrapper.CacheVerifyBegin += new EventHandler<CacheVerifyBeginEventArgs>(LoggerBootstrapper_CacheVerifyBegin);
            m_Model.Bootstrapper.CacheVerifyComplete += new EventHandler<CacheVerifyCompleteEventArgs>(LoggerBootstrapper_CacheVerifyComplete);
            m_Model.Bootstrapper.DetectBegin += new EventHandler<DetectBeginEventArgs>(LoggerBootstrapper_DetectBegin);
            m_Model.Bootstrapper.DetectComplete += new EventHandler<DetectCompleteEventArgs>(LoggerBootstrapper_DetectComplete);
            m_Model.Bootstrapper.DetectForwardCompatibleBundle += new EventHandler<DetectForwardCompatibleBundleEventArgs>(LoggerBootstrapper_DetectForwardCompatibleBundle);
            m_Model.Bootstrapper.DetectMsiFeature += new EventHandler<DetectMsiFeatureEventArgs>(LoggerBootstrapper_DetectMsiFeature);
            m_Model.Bootstrapper.DetectPackageBegin += new EventHandler<DetectPackageBeginEventArgs>(LoggerBootstrapper_DetectPackageBegin);
            m_Model.Bootstrapper.DetectPackageComplete += new EventHandler<DetectPackageCompleteEventArgs>(LoggerBootstrapper_DetectPackageComplete);
            m_Model.Bootstrapper.DetectPriorBundle += new EventHandler<DetectPriorBundleEventArgs>(LoggerBootstrapper_DetectPriorBundle);
            m_Model.Bootstrapper.DetectRelatedBundle += new EventHandler<DetectRelatedBundleEventArgs>(LoggerBootstrapper_DetectRelatedBundle);
            m_Model.Bootstrapper.DetectRelatedMsiPackage += new EventHandler<DetectRelatedMsiPackageEventArgs>(LoggerBootstrapper_DetectRelatedMsiPackage);
            m_Model.Bootstrapper.DetectTargetMsiPackage += new EventHandler<DetectTargetMsiPackageEventArgs>(LoggerBootstrapper_DetectTargetMsiPackage);
            m_Model.Bootstrapper.DetectUpdateBegin += new EventHandler<DetectUpdateBeginEventArgs>(LoggerBootstrapper_DetectUpdateBegin);
            m_Model.Bootstrapper.DetectUpdateComplete += new EventHandler<DetectUpdateCompleteEventArgs>(LoggerBootstrapper_DetectUpdateComplete);
            m_Model.Bootstrapper.Elevate += new EventHandler<ElevateEventArgs>(LoggerBootstrapper_Elevate);
            m_Model.Bootstrapper.Error += new EventHandler<ErrorEventArgs>(LoggerBootstrapper_Error);
            m_Model.Bootstrapper.ExecuteBegin += new EventHandler<ExecuteBeginEventArgs>(LoggerBootstrapper_ExecuteBegin);
            m_Model.Bootstrapper.ExecuteComplete += new EventHandler<ExecuteCompleteEventArgs>(LoggerBootstrapper_ExecuteComplete);
            m_Model.Bootstrapper.ExecuteFilesInUse += new EventHandler<ExecuteFilesInUseEventArgs>(LoggerBootstrapper_ExecuteFilesInUse);
            m_Model.Bootstrapper.ExecuteMsiMessage += new EventHandler<ExecuteMsiMessageEventArgs>(LoggerBootstrapper_ExecuteMsiMessage);
            m_Model.Bootstrapper.ExecutePackageBegin += new EventHandler<ExecutePackageBeginEventArgs>(LoggerBootstrapper_ExecutePackageBegin);
            m_Model.Bootstrapper.ExecutePackageComplete += new EventHandler<ExecutePackageCompleteEventArgs>(LoggerBootstrapper_ExecutePackageComplete);
            m_Model.Bootstrapper.ExecutePatchTarget += new EventHandler<ExecutePatchTargetEventArgs>(LoggerBootstrapper_ExecutePatchTarget);
            m_Model.Bootstrapper.ExecuteProgress += new EventHandler<ExecuteProgressEventArgs>(LoggerBootstrapper_ExecuteProgress);
            m_Model.Bootstrapper.PlanBegin += new EventHandler<PlanBeginEventArgs>(LoggerBootstrapper_PlanBegin);
            m_Model.Bootstrapper.PlanComplete += new EventHandler<PlanCompleteEventArgs>(LoggerBootstrapper_PlanComplete);
            m_Model.Bootstrapper.PlanMsiFeature += new EventHandler<PlanMsiFeatureEventArgs>(LoggerBootstrapper_PlanMsiFeature);
            m_Model.Bootstrapper.PlanPackageBegin += new EventHandler<PlanPackageBeginEventArgs>(LoggerBootstrapper_PlanPackageBegin);
            m_Model.Bootstrapper.PlanPackageComplete += new EventHandler<PlanPackageCompleteEventArgs>(LoggerBootstrapper_PlanPackageComplete);
            m_Model.Bootstrapper.PlanRelatedBundle += new EventHandler<PlanRelatedBundleEventArgs>(LoggerBootstrapper_PlanRelatedBundle);
            m_Model.Bootstrapper.PlanTargetMsiPackage += new EventHandler<PlanTargetMsiPackageEventArgs>(LoggerBootstrapper_PlanTargetMsiPackage);
            m_Model.Bootstrapper.Progress += new EventHandler<ProgressEventArgs>(LoggerBootstrapper_Progress);
            m_Model.Bootstrapper.RegisterBegin += new EventHandler<RegisterBeginEventArgs>(LoggerBootstrapper_RegisterBegin);
            m_Model.Bootstrapper.RegisterComplete += new EventHandler<RegisterCompleteEventArgs>(LoggerBootstrapper_RegisterComplete);
            m_Model.Bootstrapper.ResolveSource += new EventHandler<ResolveSourceEventArgs>(LoggerBootstrapper_ResolveSource);
            m_Model.Bootstrapper.RestartRequired += new EventHandler<RestartRequiredEventArgs>(LoggerBootstrapper_RestartRequired);
            m_Model.Bootstrapper.Shutdown += new EventHandler<ShutdownEventArgs>(LoggerBootstrapper_Shutdown);
            m_Model.Bootstrapper.Startup += new EventHandler<StartupEventArgs>(LoggerBootstrapper_Startup);
            m_Model.Bootstrapper.SystemShutdown += new EventHandler<SystemShutdownEventArgs>(LoggerBootstrapper_SystemShutdown);
            m_Model.Bootstrapper.UnregisterBegin += new EventHandler<UnregisterBeginEventArgs>(LoggerBootstrapper_UnregisterBegin);
            m_Model.Bootstrapper.UnregisterComplete += new EventHandler<UnregisterCompleteEventArgs>(LoggerBootstrapper_UnregisterComplete);
        }

        void LoggerBootstrapper_UnregisterComplete(object sender, UnregisterCompleteEventArgs e)
        {
            
           // Status is an integer and is written in decimal through string concatenation, so a
           // success reads "Status = 0" and a failure code appears as a plain signed number.
           m_Model.Engine.Log(LogLevel.Verbose, "[LoggerBootstrapper_UnregisterComplete] Status = " + e.Status);
        }

        void LoggerBootstrapper_UnregisterBegin(object sender, UnregisterBeginEventArgs e)
        {
            // Only the tag is written; no argument values are read. The entry still marks where
            // unregistration started relative to the neighbouring entries.
            m_Model.Engine.Log(LogLevel.Verbose, "[LoggerBootstrapper_UnregisterBegin] ");
        }

        void LoggerBootstrapper_SystemShutdown(object sender, SystemShutdownEventArgs e)
        {
            // Reasons is an enum value, so concatenation writes its ToString form rather than a
            // number.
            m_Model.Engine.Log(LogLevel.Verbose, "[LoggerBootstrapper_SystemShutdown] Reasons = " + e.Reasons);
        }

        void LoggerBootstrapper_Startup(object sender, StartupEventArgs e)
        {
            // Writes only the tag and reads no argument values; its position in the log shows when
            // the engine reported startup.
            m_Model.Engine.Log(LogLevel.Verbose, "[LoggerBootstrapper_Startup] ");
        }

        void LoggerBootstrapper_Shutdown(object sender, ShutdownEventArgs e)
        {
            // Result is read and never assigned, so the logged value is whatever it holds when
            // this handler runs, and the handler leaves it as it found it.
            m_Model.Engine.Log(LogLevel.Verbose, "[LoggerBootstrapper_Shutdown] Result = " + e.Result);
        }

        void LoggerBootstrapper_RestartRequired(object sender, RestartRequiredEventArgs e)
        {
            // Restart is an enum, so the entry shows its name, and the handler does not act on a
            // pending restart.
            m_Model.Engine.Log(LogLevel.Verbose, "[LoggerBootstrapper_RestartRequired] Restart = " + e.Restart);
        }

        void LoggerBootstrapper_ResolveSource(object sender, ResolveSourceEventArgs e)
        {
            // In C#, concatenating a null string produces empty text. So when no download URL is
            // set, the entry reads "DownloadSource = , LocalSource = ..." instead of throwing.
            m_Model.Engine.Log(LogLevel.Verbose, "[LoggerBootstrapper_ResolveSource] DownloadSource = " + e.DownloadSource + ", LocalSource = " + e.LocalSource + ", PackageOrContainerId = " + e.PackageOrContainerId + ", PayloadId = " + e.PayloadId);
        }

        void LoggerBootstrapper_RegisterComplete(object sender, RegisterCompleteEventArgs e)
        {
           
           // Pairs with the RegisterBegin entry; the Status printed here is the integer result of
           // registration.
           m_Model.Engine.Log(LogLevel.Verbose, "[LoggerBootstrapper_RegisterComplete] Status = " + e.Status);
        }

        void LoggerBootstrapper_RegisterBegin(object sender, RegisterBeginEventArgs e)
        {
            // Like the other Result reads, this one only observes the value and does not decide
            // anything for the engine.
            m_Model.Engine.Log(LogLevel.Verbose, "[LoggerBootstrapper_RegisterBegin] Result = " + e.Result);
        }

        void LoggerBootstrapper_Progress(object sender, ProgressEventArgs e)
        {
            // Both percentages are integers, so a call at 40 overall and 80 for the current step
            // writes "OverallPercentage = 40, ProgressPercentage = 80". Each call writes its own
            // entry, so frequent progress updates add many lines.
            m_Model.Engine.Log(LogLevel.Verbose, "[LoggerBootstrapper_Progress] OverallPercentage = " + e.OverallPercentage + ", ProgressPercentage = " + e.ProgressPercentage);
        }

        void LoggerBootstrapper_PlanTargetMsiPackage(object sender, PlanTargetMsiPackageEventArgs e)
        {
          
           // State is the requested plan state enum for the targeted product, and it is printed by
           // name.
           m_Model.Engine.Log(LogLevel.Verbose, "[LoggerBootstrapper_PlanTargetMsiPackage] PackageId = " + e.PackageId + ", ProductCode = " + e.ProductCode + ", State = " + e.State); 
        }

        void LoggerBootstrapper_PlanRelatedBundle(object sender, PlanRelatedBundleEventArgs e)
        {
           
           // State is an enum and appears by name, so the entry shows what the plan will do with
           // that related bundle.
           m_Model.Engine.Log(LogLevel.Verbose, "[LoggerBootstrapper_PlanRelatedBundle] BundleId = " + e.BundleId + ", State = " + e.State);
        }

        void LoggerBootstrapper_PlanPackageComplete(object sender, PlanPackageCompleteEventArgs e)
        {
           
           // The message spans several source lines but is a single concatenation, so it is
           // written as one log entry with Execute, Requested, Rollback, State and Status in that
           // order.
           m_Model.Engine.Log(LogLevel.Verbose, "[LoggerBootstrapper_PlanPackageComplete] Execute = " + e.Execute +
               ", PackageId = " + e.PackageId + ", Requested = " + e.Requested + ", Rollback = " + e.Rollback +
                ", State = " + e.State + ", Status = " + e.Status
               );
        }

        void LoggerBootstrapper_PlanPackageBegin(object sender, PlanPackageBeginEventArgs e)
        {
          
           // Written before the package's plan is finalised. State here is the value at the start
           // of planning, which may differ from what PlanPackageComplete later records.
           m_Model.Engine.Log(LogLevel.Verbose, "[LoggerBootstrapper_PlanPackageBegin] PackageId = " + e.PackageId + ", State = " + e.State);
        }

        void LoggerBootstrapper_PlanMsiFeature(object sender, PlanMsiFeatureEventArgs e)
        {
          
           // Each planned MSI feature gets its own entry, keyed by both FeatureId and PackageId.
           m_Model.Engine.Log(LogLevel.Verbose, "[LoggerBootstrapper_PlanMsiFeature] FeatureId = " + e.FeatureId + ", PackageId = " + e.PackageId + ", State = " + e.State);
        }

        void LoggerBootstrapper_PlanComplete(object sender, PlanCompleteEventArgs e)
        {
           
           // Closes the planning phase in the log; a nonzero Status marks a failed plan.
           m_Model.Engine.Log(LogLevel.Verbose, "[LoggerBootstrapper_PlanComplete] Status = " + e.Status);
        }

        void LoggerBootstrapper_PlanBegin(object sender, PlanBeginEventArgs e)
        {
           
           // PackageCount is the integer count the engine reports for this plan, and it is written
           // in decimal.
           m_Model.Engine.Log(LogLevel.Verbose, "[LoggerBootstrapper_PlanBegin] PackageCount = " + e.PackageCount);
        }

        void LoggerBootstrapper_ExecuteProgress(object sender, ExecuteProgressEventArgs e)
        {
          
           // Unlike the general Progress handler, this one also records PackageId, so each
           // percentage can be tied to the package being executed.
           m_Model.Engine.Log(LogLevel.Verbose, "[LoggerBootstrapper_ExecuteProgress] OverallPercentage = " + e.OverallPercentage + ", PackageId = " + e.PackageId + ", ProgressPercentage = " +
               e.ProgressPercentage);
        }

        void LoggerBootstrapper_ExecutePatchTarget(object sender, ExecutePatchTargetEventArgs e)
        {
          
           // TargetProductCode is written as text, which links a patch package to the product it
           // applies to.
           m_Model.Engine.Log(LogLevel.Verbose, "[LoggerBootstrapper_ExecutePatchTarget] PackageId = " + e.PackageId + ", TargetProductCode = " + e.TargetProductCode);
        }

        void LoggerBootstrapper_ExecutePackageComplete(object sender, ExecutePackageCompleteEventArgs e)
        {
          // Restart and Status are both read and logged unchanged, so this handler does not alter
          // how the engine continues after the package finishes.
          m_Model.Engine.Log(LogLevel.Verbose, "[LoggerBootstrapper_ExecutePackageComplete] PackageId = " + e.PackageId + ", Restart = " + e.Restart + ", Status = " + e.Status);  
        }

        void LoggerBootstrapper_ExecuteComplete(object sender, ExecuteCompleteEventArgs e)
        {
           
           // Ends the execute phase; Status is the integer result for the whole phase, not for a
           // single package.
           m_Model.Engine.Log(LogLevel.Verbose, "[LoggerBootstrapper_ExecuteComplete] Status = " + e.Status);
        }

        void LoggerBootstrapper_ExecutePackageBegin(object sender, ExecutePackageBeginEventArgs e)
        {
          
           // ShouldExecute is a bool, so concatenation writes "True" or "False".
           m_Model.Engine.Log(LogLevel.Verbose, "[LoggerBootstrapper_ExecutePackageBegin] PackageId = " + e.PackageId + ", ShouldExecute = " + e.ShouldExecute);
        }

        void LoggerBootstrapper_ExecuteMsiMessage(object sender, ExecuteMsiMessageEventArgs e)
        {
          // string.Join places a comma between the Data elements with no trailing separator. For
          // example, the elements "a", "b" and "c" yield "Data = a,b,c", and an empty array yields
          // "Data = ".
          m_Model.Engine.Log(LogLevel.Verbose, "[LoggerBootstrapper_ExecuteMsiMessage] Data = " + string.Join(",", e.Data) +
              ", DisplayParameters = " + e.DisplayParameters + ", Message = " + e.Message + ", MessageType = " + e.MessageType + ", PackageId = " + e.PackageId);
        }

        void LoggerBootstrapper_ExecuteFilesInUse(object sender, ExecuteFilesInUseEventArgs e)
        {
          
           // The file names are joined with a comma and a space. For example, "a.exe" and "b.dll"
           // give "Files = a.exe, b.dll".
           m_Model.Engine.Log(LogLevel.Verbose, "[LoggerBootstrapper_ExecuteFilesInUse] Files = " + string.Join(", ", e.Files) + ", PackageId = " + e.PackageId);
        }

        void LoggerBootstrapper_ExecuteBegin(object sender, ExecuteBeginEventArgs e)
        {
           
           m_Model.Engine.Log(LogLevel.Verbose, "[LoggerBootstrapper_ExecuteBegin] PackageCount = " + e.PackageCount);
        }

        void LoggerBootstrapper_Error(object sender, ErrorEventArgs e)
        {
          // Logged at Verbose like every other event here, not at a separate error level, so it
          // appears among the ordinary verbose entries.
          m_Model.Engine.Log(LogLevel.Verbose, "[LoggerBootstrapper_Error] Data = " + e.Data + ", ErrorCode = " + e.ErrorCode + ", ErrorMessage = " + e.ErrorMessage + ", ErrorType = " + e.ErrorType + ", PackageId = " + e.PackageId + ", UIHint = " + e.UIHint);  
        }

        void LoggerBootstrapper_Elevate(object sender, ElevateEventArgs e)
        {
           
           // Result is only read, so the elevation request goes ahead or not exactly as it would
           // without this handler.
           m_Model.Engine.Log(LogLevel.Verbose, "[LoggerBootstrapper_Elevate] Result = " + e.Result);
        }

        void LoggerBootstrapper_DetectUpdateComplete(object sender, DetectUpdateCompleteEventArgs e)
        {
          
           // A null UpdateLocation concatenates as empty text, so the entry stays well formed when
           // no update source is known.
           m_Model.Engine.Log(LogLevel.Verbose, "[LoggerBootstrapper_DetectUpdateComplete] Status = " + e.Status + ", UpdateLocation = " + e.UpdateLocation);
        }

        void LoggerBootstrapper_DetectUpdateBegin(object sender, DetectUpdateBeginEventArgs e)
        {
           
           // Paired with DetectUpdateComplete, this lets the log show which update location was
           // checked.
           m_Model.Engine.Log(LogLevel.Verbose, "[LoggerBootstrapper_DetectUpdateBegin] UpdateLocation = " + e.UpdateLocation);
        }

        void LoggerBootstrapper_DetectTargetMsiPackage(object sender, DetectTargetMsiPackageEventArgs e)
        {
           
           // ProductCode and State together record which product a target MSI applies to and
           // whether that product was found.
           m_Model.Engine.Log(LogLevel.Verbose, "[LoggerBootstrapper_DetectTargetMsiPackage] PackageId = " + e.PackageId + ", ProductCode = " + e.ProductCode + ", State = " + e.State);
        }

        void LoggerBootstrapper_DetectRelatedMsiPackage(object sender, DetectRelatedMsiPackageEventArgs e)
        {
          
           m_Model.Engine.Log(LogLevel.Verbose, "[LoggerBootstrapper_DetectRelatedMsiPackage] Operation = " + e.Operation + ", PackageId = " + e.PackageId + ", PerMachine = " + e.PerMachine + ", ProductCode = " + e.ProductCode + ", Version = " + e.Version);
        }

        void LoggerBootstrapper_DetectRelatedBundle(object sender, DetectRelatedBundleEventArgs e)
        {
          
           // Operation and RelationType are enums and print by name; BundleTag is printed as it
           // is.
           m_Model.Engine.Log(LogLevel.Verbose, "[LoggerBootstrapper_DetectRelatedBundle] BundleTag = " + e.BundleTag + ", Operation = " + e.Operation + ", PerMachine = " + e.PerMachine + ", ProductCode = " + e.ProductCode + ", RelationType = " + e.RelationType + ", Version = " + e.Version);
        }

        void LoggerBootstrapper_DetectPriorBundle(object sender, DetectPriorBundleEventArgs e)
        {
         
           // Records only BundleId, which is the id string the engine passes for the prior bundle.
           m_Model.Engine.Log(LogLevel.Verbose, "[LoggerBootstrapper_DetectPriorBundle] BundleId = " + e.BundleId);
        }

        void LoggerBootstrapper_DetectPackageComplete(object sender, DetectPackageCompleteEventArgs e)
        {
          
           // State and Status together show both what was found for the package and whether
           // detection itself succeeded.
           m_Model.Engine.Log(LogLevel.Verbose, "[LoggerBootstrapper_DetectPackageComplete] PackageId = " + e.PackageId + ", State = " + e.State + ", Status = " + e.Status);
        }

        void LoggerBootstrapper_DetectPackageBegin(object sender, DetectPackageBeginEventArgs e)
        {
          
           // Written before detection of the package; the matching DetectPackageComplete entry
           // carries the result.
           m_Model.Engine.Log(LogLevel.Verbose, "[LoggerBootstrapper_DetectPackageBegin] PackageId = " + e.PackageId);
        }

        void LoggerBootstrapper_DetectMsiFeature(object sender, DetectMsiFeatureEventArgs e)
        {
          
           // Each detected MSI feature gets its own entry, keyed by FeatureId and PackageId.
           m_Model.Engine.Log(LogLevel.Verbose, "[LoggerBootstrapper_DetectMsiFeature] FeatureId = " + e.FeatureId + ", PackageId = "+ e.PackageId + ", State = " + e.State);
        }

        void LoggerBootstrapper_DetectForwardCompatibleBundle(object sender, DetectForwardCompatibleBundleEventArgs e)
        {
           // Records the same identity fields as a related bundle, plus BundleId, so
           // forward-compatible bundles can be told apart in the log.
           m_Model.Engine.Log(LogLevel.Verbose, "[LoggerBootstrapper_DetectForwardCompatibleBundle] BundleId = "+ e.BundleId + ", BundleTag = " + e.BundleTag + ", PerMachine = " + e.PerMachine + ", RelationType = " + e.RelationType + ", Version = " + e.Version);
        }

        void LoggerBootstrapper_DetectComplete(object sender, DetectCompleteEventArgs e)
        {
            // Closes the detect phase; the integer Status shows whether detection as a whole
            // succeeded.
            m_Model.Engine.Log(LogLevel.Verbose, "[LoggerBootstrapper_DetectComplete] Status = " + e.Status);
        }

        void LoggerBootstrapper_DetectBegin(object sender, DetectBeginEventArgs e)
        {
           
         
          // Installed is a bool and prints as "True" or "False", next to the integer PackageCount.
          m_Model.Engine.Log(LogLevel.Verbose, "[LoggerBootstrapper_DetectBegin] Installed = " + e.Installed + ", PackageCount = " + e.PackageCount);
        }

        void LoggerBootstrapper_CacheVerifyComplete(object sender, CacheVerifyCompleteEventArgs e)
        {
           // One entry per verified payload, keyed by both PackageId and PayloadId, with the
           // integer verification Status.
           m_Model.Engine.Log(LogLevel.Verbose, "[LoggerBootstrapper_CacheVerifyComplete] PackageId = " + e.PackageId + ", PayloadId = " + e.PayloadId + ", Status = " + e.Status);
           
        }

        void LoggerBootstrapper_CacheVerifyBegin(object sender, CacheVerifyBeginEventArgs e)
        {
          
           // Pairs with CacheVerifyComplete on the same PackageId and PayloadId, so the two
           // entries can be matched in the log.
           m_Model.Engine.Log(LogLevel.Verbose, "[LoggerBootstrapper_CacheVerifyBegin] PackageId = " + e.PackageId + ", PayloadId = " + e.PayloadId);
        }

        void LoggerBootstrapper_CachePackageComplete(object sender, CachePackageCompleteEventArgs e)
        {
           
            m_Model.Engine.Log(LogLevel.Verbose, "[LoggerBootstrapper_CachePackageComplete] PackageId" + e.PackageId + ", Status = " + e.Status);
        }

        void LoggerBootstrapper_CachePackageBegin(object sender, CachePackageBeginEventArgs e)
        {
          
          m_Model.Engine.Log(LogLevel.Verbose, "[LoggerBootstrapper_CachePackageBegin] " + e.CachePayloads + e.PackageCacheSize + e.PackageId);
        }

        void LoggerBootstrapper_CacheComplete(object sender, CacheCompleteEventArgs e)
        {
           m_Model.Engine.Log(LogLevel.Verbose, "[LoggerBootstrapper_CacheComplete] Status" + e.Status);
        }

        void LoggerBootstrapper_CacheBegin(object sender, CacheBeginEventArgs e)
        {
            // Result is only read here, so the caching phase starts or not as it otherwise would.
            m_Model.Engine.Log(LogLevel.Verbose, "[LoggerBootstrapper_CacheBegin] Result = " + e.Result);           
        }

        void LoggerBootstrapper_CacheAcquireProgress(object sender, CacheAcquireProgressEventArgs e)
        {
          
       // Progress is written as the raw number the engine reports, while OverallPercentage is a
       // percentage, so the two values are on different scales.
       m_Model.Engine.Log(LogLevel.Verbose, "[LoggerBootstrapper_CacheAcquireProgress] OverallPercentage = " + e.OverallPercentage + ", PackageOrContainerId = " + e.PackageOrContainerId + ", PayloadId = " + e.PayloadId + ", Progress = " + e.Progress);
        }

        void LoggerBootstrapper_CacheAcquireComplete(object sender, CacheAcquireCompleteEventArgs e)
        {
            // The integer Status here is the result of acquiring one payload, not of the whole
            // cache phase.
            m_Model.Engine.Log(LogLevel.Verbose, "[LoggerBootstrapper_CacheAcquireComplete] PackageOrContainerId = " + e.PackageOrContainerId + ", PayloadId = " + e.PayloadId + ", Status = " + e.Status);
        }

        void LoggerBootstrapper_CacheAcquireBegin(object sender, CacheAcquireBeginEventArgs e)
        {
        
            // Operation is an enum and prints by name; Source is the path or location string as
            // the engine reports it.
            m_Model.Engine.Log(LogLevel.Verbose, "[LoggerBootstrapper_CacheAcquireBegin] Operation = "+ e.Operation + ", PackageOrContainerId = " + e.PackageOrContainerId + ", PayloadId = " + e.PayloadId + ", Source = " + e.Source);
        }

        void LoggerBootstrapper_ApplyComplete(object sender, ApplyCompleteEventArgs e)
        {
       
            m_Model.Engine.Log(LogLevel.Verbose, "[LoggerBootstrapper_ApplyComplete] Restart = " + e.Restart + ", Status" + e.Status);
        }

        void LoggerBootstrapper_ApplyBegin(object sender, ApplyBeginEventArgs e)
        {
           
            // Result is only read, so the apply phase proceeds exactly as it would without this
            // logger.
            m_Model.Engine.Log(LogLevel.Verbose, "[LoggerBootstrapper_ApplyBegin] Result = " + e.Result);
        }
    }
}
