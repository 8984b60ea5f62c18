/*
 * Passes a memory information snapshot to event handlers. IsUpdating stays false unless the
 * two-argument constructor supplies it.
 */
using System;

namespace Torrora.Media.Sync
{
    public class MemoryInformationEventArgs : EventArgs
    {
        public MemoryInformationEventArgs(IMemoryInformation memoryInformation, bool isUpdating)
        {
            MemoryInformation = memoryInformation;
            IsUpdating = isUpdating;
        }

        /// <summary>
        /// IsUpdating is not assigned here, so it keeps its default of false.
        /// </summary>
        public MemoryInformationEventArgs(IMemoryInformation memoryInformation)
        {
            MemoryInformation = memoryInformation;
        }

        public IMemoryInformation MemoryInformation { 
            get;
            private set;
        }

        public bool IsUpdating { 
            get;
            private set;
        }
    }
}
