using System;
using System.Threading;

using NorriRix;

namespace iAnywhere.SyncApi
{
    /// <summary>
    /// Class that defines the attributes passed in the arguments to the
    /// start interaction event to the client (i.e. SyncMobi)
    /// </summary>
    public class BeginInteractionEventArgs : EventArgs
    {
        private string moduleId;
        private string classId;
        private ManualResetEvent interactionCompleteEvent;
        private InvokeAssemblyInteractionInfo invokeAssemblyInteractionInfo;

        /// <summary>
        /// Holds a reference to the interaction info so ref parameter and return value changes made
        /// by the client reach the engine.
        /// </summary>
        internal BeginInteractionEventArgs(string moduleId, 
            string classId, ManualResetEvent interactionCompleteEvent,
            ref InvokeAssemblyInteractionInfo invokeAssemblyInteractionInfo)
        {
            this.moduleId = moduleId;
            this.classId = classId;
            this.interactionCompleteEvent = interactionCompleteEvent;
            this.invokeAssemblyInteractionInfo = invokeAssemblyInteractionInfo;
        }


        /// <summary>
        /// Gets the Module ID
        /// </summary>
        public string ModuleId
        {
            get { return moduleId; }
        }


        /// <summary>
        /// Gets the Interaction ID which are made up of these values:
        ///     "DataSource" - request for data source configuration
        ///     "PreferencesParams"	- request for preferences
        ///     "";		- custom SyncML request defined in the Info.xml file
        /// </summary>
        public string InteractionId
        {
            // Backed by the class id passed in, compared against values such as those in
            // Interaction.
            get { return classId; }
        }


        /// <summary>
        /// Gets the event that gets signaled when the processing of the interaction is complete
        /// </summary>
        public ManualResetEvent InteractionCompleteEvent
        {
			// The client must signal this event after setting ref parameters and the return value,
			// or the engine side keeps waiting.
			get { return interactionCompleteEvent; }
        }


        /// <summary>
        /// Gets the value that will be passed back to the SyncEngine for the first
        /// value parameter in the constructor of any remote interaction object
        /// </summary>
        public object ValueParameter1
        {
            // Value parameters are read-only for the client; only the RefParameter properties are
            // passed back changed.
            get { return invokeAssemblyInteractionInfo.ConstructorParam1; }
        }


        /// <summary>
        /// Gets the value that will be passed back to the SyncEngine for the second
        /// value parameter in the constructor of any remote interaction object
        /// </summary>
        public object ValueParameter2
        {
            get { return invokeAssemblyInteractionInfo.ConstructorParam2; }
        }


        /// <summary>
        /// Gets the value that will be passed back to the SyncEngine for the third
        /// value parameter in the constructor of any remote interaction object
        /// </summary>
        public object ValueParameter3
        {
            get { return invokeAssemblyInteractionInfo.ConstructorParam3; }
        }


        /// <summary>
        /// Gets the value that will be passed back to the SyncEngine for the fourth
        /// value parameter in the constructor of any remote interaction object
        /// </summary>
        public object ValueParameter4
        {
            get { return invokeAssemblyInteractionInfo.ConstructorParam4; }
        }


        /// <summary>
        /// Gets or Sets the value that will be passed back to the SyncEngine for the first
        /// ref parameter in the method of any remote interaction object
        /// </summary>
        public object RefParameter1
        {
            get 
            { 
                return invokeAssemblyInteractionInfo.MethodParam1; 
            }
            set 
            { 
                // Writes straight into the shared interaction info, so the value is visible to the
                // engine once the event is signaled.
                invokeAssemblyInteractionInfo.MethodParam1 = value; 
            }
        }


        /// <summary>
        /// Gets or Sets the value that will be passed back to the SyncEngine for the second
        /// ref parameter in the method of any remote interaction object
        /// </summary>
        public object RefParameter2
        {
            get 
            {
                return invokeAssemblyInteractionInfo.MethodParam2; 
            }
            set 
            { 
                // Writes straight into the shared interaction info, so the value is visible to the
                // engine once the event is signaled.
                invokeAssemblyInteractionInfo.MethodParam2 = value; 
            }
        }


        /// <summary>
        /// Gets or Sets the value that will be passed back to the SyncEngine for the third
        /// ref parameter in the method of any remote interaction object
        /// </summary>
        public object RefParameter3
        {
            get 
            { 
                return invokeAssemblyInteractionInfo.MethodParam3; 
            }

            set 
            { 
                // Writes straight into the shared interaction info, so the value is visible to the
                // engine once the event is signaled.
                invokeAssemblyInteractionInfo.MethodParam3 = value; 
            }
        }


        /// <summary>
        /// Gets or Sets the value that will be passed back to the SyncEngine for the fourth
        /// ref parameter in the method of any remote interaction object
        /// </summary>
        public object RefParameter4
        {
            get 
            { 
                return invokeAssemblyInteractionInfo.MethodParam4; 
            }

            set 
            { 
                // Writes straight into the shared interaction info, so the value is visible to the
                // engine once the event is signaled.
                invokeAssemblyInteractionInfo.MethodParam4 = value; 
            }
        }


        /// <summary>
        /// Gets or Sets the return value from the client (i.e. SyncMobi) to SyncAPI.
        /// If true, Remote Interaction completed successfully, else false.  If false,
        /// it is assumed the the client received the event and is passing this information
        /// back to SyncAPI
        /// </summary>
        public SyncEventReturn ReturnValue
        {
            get { return invokeAssemblyInteractionInfo.ReturnValue; }
            // Set before signaling InteractionCompleteEvent so the engine reads the final value.
            set { invokeAssemblyInteractionInfo.ReturnValue = value; }
        }
    }
}
