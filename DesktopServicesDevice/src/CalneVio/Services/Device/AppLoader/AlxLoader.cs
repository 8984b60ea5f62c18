/*
 * Wraps a LoaderClient so callers can connect to a device, cancel, check for application updates
 * and apply them, while turning the client's callbacks into one overall progress figure for the
 * caller's event handler. Each update-related public operation resets the shared progress
 * counters, sets how many operations it will run, calls the loader client, and finishes with
 * EndProgress, which reports 1.0. The loader client is given this object as its event handler, so
 * its OnTaskUpdate and OnProgressUpdate callbacks arrive here. OnProgressUpdate combines
 * operation, task, device-step and host-step positions into one fraction. Errors are logged and
 * forwarded, and once disposal releases the loader client every operation returns false or null.
 */
using System;
using Torrora.Common.Utilities;
using CalneVio.Services.Device.SoftwareLoading;

namespace CalneVio.Services.Device.AppLoader
{
    internal partial class AlxLoader : IAlxLoader, ILoaderClientEventHandler, IDisposable
    {
        public AlxLoader(
                DeviceInternal device,
                IDeviceServiceValidator validator,
                IAlxLoaderEventHandler clientEventHandler)
        {
            m_ClientEventHandler = clientEventHandler;
            m_Device = device;
            m_TotalOperations = 0;
            m_CurrentOperation = 0;
            m_TotalTasks = 0;
            m_CurrentTask = 0;

            LogService.Logger.DebugFormat("[Torrora::Desktop::Services::Device::AppLoader::AlxLoader::AlxLoader:{0}] Creating AlxLoader.", device);
            // Created last, so the handler and device fields are already set if the client calls
            // back into this object while it is being constructed.
            m_LoaderClient = new LoaderClient(m_Device, validator, this, false);
        }

        ~AlxLoader()
        {
            // The finalizer reaches the same Uninitialize call as Dispose. It does not run after
            // an explicit Dispose, because Dispose suppresses finalization.
            Dispose(false);
        }

        /// <summary>
        /// cancel current operation
        /// </summary>
        /// <returns>true if successful</returns>
        public virtual bool CancelOperation()
        {
            LogService.Logger.DebugFormat("[Torrora::Desktop::Services::Device::AppLoader::AlxLoader::CancelOperation:{0}] Enter", m_Device);
            // Returns false once Uninitialize has released the loader client; otherwise it passes
            // the client's result through.
            return (m_LoaderClient != null) ? m_LoaderClient.CancelOperation() : false;
        }

        /// <summary>
        /// connect to device
        /// </summary>
        public virtual bool ConnectDevice()
        {
            LogService.Logger.DebugFormat("[Torrora::Desktop::Services::Device::AppLoader::AlxLoader::ConnectDevice:{0}] Enter", m_Device);
            bool success = false;

            if (m_LoaderClient != null)
            {
                // Progress is reset first so that task data left from an earlier operation cannot
                // skew this one's percentages. A single operation maps the whole 0 to 1 range onto
                // the connect step.
                ResetProgress();
                m_TotalOperations = 1;
                success = m_LoaderClient.ConnectDevice();
                // Reports completion (1.0) whether or not the connection succeeded.
                EndProgress();
            }

            return success;
        }

        /// <summary>
        /// disconnect from device
        /// </summary>
        public virtual bool DisconnectDevice()
        {
            LogService.Logger.DebugFormat("[Torrora::Desktop::Services::Device::AppLoader::AlxLoader::DisconnectDevice:{0}] Enter", m_Device);

            return (m_LoaderClient != null) ? m_LoaderClient.DisconnectDevice() : false;
        }

        /// <summary>
        /// check update
        /// </summary>
        public virtual IAppUpdateSummary CheckUpdate(string[] alxSourceFiles, string[] appIDs)
        {
            IAppUpdateSummary retVal = null;

            LogService.Logger.DebugFormat("[Torrora::Desktop::Services::Device::AppLoader::AlxLoader::CheckUpdate:{0}] Enter", m_Device);
            retVal = null;

            if (m_LoaderClient != null)
            {
                uint pendingProgressCount = 0;

                ResetProgress();
                // Two operations split the bar into halves. Callbacks during the summary query
                // land in 0 to 0.5, and after the increment below, callbacks during AddAppSources
                // land in 0.5 to 1.0.
                m_TotalOperations = 2;

                retVal = m_LoaderClient.GetAppUpdateSummary(true, false, false, false);
                m_CurrentOperation++;
                // The summary returned here replaces the one from the first call, so the caller
                // receives the result of the AddAppSources step.
                retVal = m_LoaderClient.AddAppSources(alxSourceFiles, false, out pendingProgressCount);
                EndProgress();
            }

            return retVal;
        }

        /// <summary>
        /// update
        /// </summary>
        public virtual bool ApplyUpdate()
        {
            bool retVal = false;
            IUpdateResult updateResult = null;
            IValidationResult validateResult = null;
            updateResult = null;

            LogService.Logger.DebugFormat("[Torrora::Desktop::Services::Device::AppLoader::AlxLoader::ApplyUpdate:{0}] Enter", m_Device);


            if (m_LoaderClient != null)
            {
                ResetProgress();
                m_TotalOperations = 1;
                // Validation runs first. The device is updated only if validation returns a result
                // with no error message.
                validateResult = m_LoaderClient.ValidateUpdate();

                // A null validation result skips the update and raises no error event, so the
                // method returns false.
                if (validateResult != null)
                {
                    if (String.IsNullOrEmpty(validateResult.ErrorMessage))
                    {
                        updateResult = m_LoaderClient.UpdateDevice(false);

                        // A null update result also returns false without raising an error event.
                        if (updateResult != null)
                        {
                            if (String.IsNullOrEmpty(updateResult.ErrorMessage))
                            {
                                LogService.Logger.DebugFormat("[Torrora::Desktop::Services::Device::AppLoader::AlxLoader::ApplyUpdate] Successfully updated device");
                                retVal = true;
                            }
                            else
                            {
                                LogService.Logger.DebugFormat("[Torrora::Desktop::Services::Device::AppLoader::AlxLoader::ApplyUpdate] Update device failed: {0}", updateResult.ErrorMessage);
                                // Routed through OnOperationError so that the message is both
                                // logged and forwarded to the client handler.
                                OnOperationError(updateResult.ErrorMessage);
                            }
                        }
                    }
                    else
                    {
                        LogService.Logger.DebugFormat("[Torrora::Desktop::Services::Device::AppLoader::AlxLoader::ApplyUpdate] Update validation failed: {0}", validateResult.ErrorMessage);
                        OnOperationError(validateResult.ErrorMessage);
                    }
                }
                // Runs on success and on every failure path inside this block, so the client sees
                // progress reach 1.0 at the end.
                EndProgress();
            }

            return retVal;
        }

        #region event handlers
        /// <summary>
        /// operation begin
        /// </summary>
        /// <param name="operationDescription"></param>
        public virtual void OnOperationBegin(string operationDescription)
        {
            LogService.Logger.DebugFormat("[Torrora::Desktop::Services::Device::AppLoader::AlxLoader::OnOperationBegin:{0}] OnOperationBegin: {1}", m_Device, operationDescription == null ? "null" : operationDescription);
        }

        /// <summary>
        /// operation end
        /// </summary>
        /// <param name="operationDescription"></param>
        public virtual void OnOperationEnd(string operationDescription)
        {
            LogService.Logger.DebugFormat("[Torrora::Desktop::Services::Device::AppLoader::AlxLoader::OnOperationEnd:{0}] OnOperationEnd: {1}", m_Device, operationDescription == null ? "null" : operationDescription);
        }

        /// <summary>
        /// operation error
        /// </summary>
        /// <param name="errorDescription"></param>
        public virtual void OnOperationError(string errorDescription)
        {
            LogService.Logger.DebugFormat("[Torrora::Desktop::Services::Device::AppLoader::AlxLoader::OnOperationError:{0}] OnOperationError: {1}", m_Device, errorDescription == null ? "null" : errorDescription);

            // forward to client
            if (m_ClientEventHandler != null)
            {
                // The description is forwarded as received, including null. Only the log line
                // substitutes the text null.
                m_ClientEventHandler.OnOperationError(errorDescription);
            }
        }

        /// <summary>
        /// cancel state change
        /// </summary>
        /// <param name="cancellable"></param>
        public virtual void OnCancelStateChange(bool cancellable)
        {
            // forward to client
            if (m_ClientEventHandler != null)
            {
                // Passes the flag through unchanged; this object does not record it.
                m_ClientEventHandler.OnCancelStateChange(cancellable);
            }
        }

        /// <summary>
        /// task update
        /// </summary>
        /// <param name="taskSummary"></param>
        public virtual void OnTaskUpdate(ITaskUpdateSummary taskSummary)
        {
            // Stores the task list that later maps task IDs to positions. taskSummary and its
            // Tasks array must not be null, because their length is read straight away.
            // m_CurrentTask is left untouched.
            m_TaskUpdateSummary = taskSummary;
            m_TotalTasks = (uint)m_TaskUpdateSummary.Tasks.Length;
        }

        /// <summary>
        /// operation progress
        /// </summary>
        /// <param name="progressDetails"></param>
        public virtual void OnProgressUpdate(IProgressUpdateSummary progressDetails)
        {
            // Progress is dropped while there is no client handler, or until OnTaskUpdate has
            // supplied a task list.
            if (m_ClientEventHandler != null && m_TaskUpdateSummary != null)
            {
                // The defaults are one step at position zero. A new-task update, or any other
                // non-generic update, therefore adds nothing beyond the operation and task terms
                // and lands at the start of the current task.
                uint hostSteps = 1;
                uint hostStep = 0;
                uint deviceSteps = 1;
                uint deviceStep = 0;
                int i;
                ITaskInfo task = null;

                if (progressDetails.Type == ProgressUpdateType.PUT_START_NEW_TASK)
                {
                    // new task started
                    for (i = 0; i < m_TaskUpdateSummary.Tasks.Length; i++)
                    {
                        // Looks for the array index of the task whose ID matches. If none matches,
                        // the current task index keeps its previous value.
                        task = m_TaskUpdateSummary.Tasks[i];
                        if (task.ID == progressDetails.TaskID)
                        {
                            m_CurrentTask = (uint)i;
                            m_CurrentTaskDescription = task.Description;
                            break;
                        }
                    }
                }
                else if (progressDetails.Type == ProgressUpdateType.PUT_GENERIC_PROGRESS)
                {
                    // regular progress update
                    deviceSteps = (uint)progressDetails.OverrallProgress.TotalSteps;
                    // Device steps come from the overall progress and host steps from the sub-task
                    // progress. A zero total becomes one so that the divisions below never divide
                    // by zero.
                    deviceStep = (uint)progressDetails.OverrallProgress.CurrentStep;
                    hostSteps = (uint)progressDetails.SubTaskProgress.TotalSteps;
                    hostStep = (uint)progressDetails.SubTaskProgress.CurrentStep;

                    if (deviceSteps < 1)
                        deviceSteps = 1;
                    if (deviceStep < 0)
                        deviceStep = 0;
                    if (hostSteps < 1)
                        hostSteps = 1;
                    if (hostStep < 0)
                        hostStep = 0;
                }

                // protect against negative, out-of-bound values
                if (m_TotalOperations < 1)
                    m_TotalOperations = 1;
                // A zero total becomes one, for example when the task list is empty. An index at
                // or past its total is pulled back to the last position. For example, with two
                // operations and m_CurrentOperation at 2, the index becomes 1, so each term stays
                // within its share.
                if (m_TotalTasks < 1)
                    m_TotalTasks = 1;

                if (m_CurrentOperation < 0)
                    m_CurrentOperation = 0;

                if (m_CurrentOperation >= m_TotalOperations)
                    m_CurrentOperation = m_TotalOperations - 1;

                if (m_CurrentTask < 0)
                    m_CurrentTask = 0;
                if (m_CurrentTask >= m_TotalTasks)
                    m_CurrentTask = m_TotalTasks - 1;

                // calculate progress
                double opsProgress = 1.0 / m_TotalOperations;
                // Each level subdivides the share of the level above. An operation gets 1/ops of
                // the bar, a task gets 1/tasks of that, a device step 1/deviceSteps of that, and a
                // host step 1/hostSteps of that.
                double taskProgress = 1.0 / m_TotalTasks;
                double deviceProgress = 1.0 / deviceSteps;
                double hostProgress = 1.0 / hostSteps;
                // Worked example with ops 2, op 1, tasks 4, task 2, deviceSteps 10, deviceStep 5,
                // hostSteps 4, hostStep 2: 0.5 + 2×0.25×0.5 + 5×0.1×0.25×0.5 + 2×0.25×0.1×0.25×0.5
                // = 0.5 + 0.25 + 0.0625 + 0.00625 = 0.81875. m_OverallProgress only ever rises, so
                // a smaller result leaves the reported value unchanged until ResetProgress.
                double currentProgress = (m_CurrentOperation * opsProgress) + (m_CurrentTask * taskProgress * opsProgress) + (deviceStep * deviceProgress * taskProgress * opsProgress) + (hostStep * hostProgress * deviceProgress * taskProgress * opsProgress);

                // force the task progress to move ahead as we move from validate to install
                // to make the progress bar feel more exciting
                if (currentProgress > m_OverallProgress)
                    m_OverallProgress = currentProgress;

                // if any description has been cached use it
                string currentTaskProgressDescription;
                string overallProgressDescription;

                // The sub-task description is used when it is non-empty. Otherwise the overall
                // description is used, even if that one is null or empty.
                if (progressDetails.SubTaskProgress.Description != null && progressDetails.SubTaskProgress.Description.Length > 0)
                    currentTaskProgressDescription = progressDetails.SubTaskProgress.Description;
                else
                    currentTaskProgressDescription = progressDetails.OverrallProgress.Description;

                // The task description cached on PUT_START_NEW_TASK takes precedence over the
                // update's own description for the overall text.
                if (m_CurrentTaskDescription != null && m_CurrentTaskDescription.Length > 0)
                    overallProgressDescription = m_CurrentTaskDescription;
                else
                    overallProgressDescription = progressDetails.Description;

                // forward to client
                m_ClientEventHandler.OnOperationProgress(m_OverallProgress, overallProgressDescription, currentTaskProgressDescription);
            }
        }
        #endregion

        #region private operations

        /// <summary>
        /// uninitialize Alx Loader
        /// </summary>
        protected void Uninitialize()
        {
            LogService.Logger.DebugFormat("[Torrora::Desktop::Services::Device::AppLoader::AlxLoader::Uninitialize:{0}] Enter", m_Device);
            if (m_LoaderClient != null)
            {
                ((IDisposable)m_LoaderClient).Dispose();
                // Nulling the field makes every public operation fall through its null check
                // afterwards, and makes a repeated call do nothing.
                m_LoaderClient = null;
            }
        }

        /// <summary>
        /// reset progress information
        /// </summary>
        protected void ResetProgress()
        {
            LogService.Logger.DebugFormat("[Torrora::Desktop::Services::Device::AppLoader::AlxLoader::ResetProgress:{0}] Enter", m_Device);
            // Clears the task list and the cached description as well as the counters.
            // OnProgressUpdate then ignores progress until a new OnTaskUpdate arrives, and the
            // rising overall value starts again from zero.
            m_TotalOperations = 0;
            m_CurrentOperation = 0;
            m_TotalTasks = 0;
            m_CurrentTask = 0;
            m_TaskUpdateSummary = null;
            m_CurrentTaskDescription = null;
            m_OverallProgress = 0;
        }

        /// <summary>
        /// end operation progress
        /// </summary>
        protected void EndProgress()
        {
            LogService.Logger.DebugFormat("[Torrora::Desktop::Services::Device::AppLoader::AlxLoader::EndProgress:{0}] Enter", m_Device);
            if (m_ClientEventHandler != null)
            {
                // The final 1.0 value is sent with empty descriptions.
                m_ClientEventHandler.OnOperationProgress(1.0, "", "");
            }
        }
        #endregion

        #region dispose
        protected virtual void Dispose(bool disposing)
        {
            // The disposing flag is not consulted, so both Dispose and the finalizer release the
            // loader client here.
            Uninitialize();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        #region private variables
        /// <summary>
        /// Null after Uninitialize; each public operation checks it before use.
        /// </summary>
        protected LoaderClient           m_LoaderClient;

        // event handler
        protected IAlxLoaderEventHandler m_ClientEventHandler;

        // device on which the operation is executed
        protected DeviceInternal         m_Device;

        // operation progress values
        protected uint m_TotalOperations;
        /// <summary>
        /// Zero-based indexes compared against their totals. Operation counts are set by the public
        /// operations, with CheckUpdate advancing the index. Task counts come from the loader
        /// callbacks.
        /// </summary>
        protected uint m_CurrentOperation;
        protected uint m_TotalTasks;
        protected uint m_CurrentTask;

        /// <summary>
        /// Set by OnTaskUpdate and cleared by ResetProgress; OnProgressUpdate does nothing while it
        /// is null.
        /// </summary>
        protected ITaskUpdateSummary m_TaskUpdateSummary;       // list of operation tasks
        protected string m_CurrentTaskDescription;              // current operation task description   

        // overall progress value
        protected double m_OverallProgress;
        #endregion
    }
}
