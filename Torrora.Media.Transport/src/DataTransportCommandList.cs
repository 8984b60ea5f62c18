using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Filesystem;
using Torrora.Media.Transport.Commands;
using Torrora.Media.Transport.Sorting;

namespace Torrora.Media.Transport
{
    /// <summary>
    /// Keeps commands in the order they were added, and hands them out in the order the sorter
    /// gives.
    /// </summary>
    public class DataTransportCommandList : IEnumerable<DataCommand>
    {
        private IList<DataCommand> Commands { get; set; }

        private ICommandSorter Sorter { get; set; }

        /// <summary>
        /// Constructor used to create a new DataTransportCommandList with the default sorter.
        /// </summary>
        /// <param name="reportingStatus">The reporting status for commands in the list.</param>
        public DataTransportCommandList(ReportingStatus reportingStatus)
            : this(new DefaultSorter(), reportingStatus)
        {
            
        }

        /// <summary>
        /// Constructor used to create a new DataTransportCommandList with a specific ICommandSorter.
        /// </summary>
        /// <param name="sorter">The sorter used to order the commands.</param>
        /// <param name="reportingStatus">The reporting status for commands in the list.</param>
        public DataTransportCommandList(ICommandSorter sorter, ReportingStatus reportingStatus)
        {
            Sorter = sorter;
            ReportingStatus = reportingStatus;
            Commands = new List<DataCommand>();
        }

        /// <summary>
        ///   An IEnumerator with the ability to traverse through the object.
        /// </summary>
        /// <returns> The enumerator of the command list. </returns>
        public IEnumerator<DataCommand> GetEnumerator()
        {
            // Sorts again on each enumeration, so commands added later are placed too; Count and
            // Add see the unsorted list.
            return Sorter.Sort(Commands).GetEnumerator();
        }

        /// <summary>
        /// Returns an enumerator that iterates through this class.
        /// </summary>
        /// <returns> The enumerator of the command list.</returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Add a DataCommand at the end of the list.
        /// </summary>
        /// <param name="command">The DataCommand to be added.</param>
        public void Add(DataCommand command)
        {
            Commands.Add(command);
        }

        /// <summary>
        /// Add a DataCommand at the beginning of the list
        /// </summary>
        /// <param name="command">The DataCommand to be added.</param>
        public void Prepend(DataCommand command)
        {
            // The insertion order only matters as far as the sorter keeps it.
            Commands.Insert(0, command);
        }

        /// <summary>
        /// Properties DataCommand count.
        /// </summary>
        public int Count
        {
            get
            {
                return Commands.Count;
            }
        }

        /// <summary>
        /// The reporting status for commands in this command list.
        /// </summary>
        public ReportingStatus ReportingStatus { get; private set; }
    }
}
