using System;
using JetBrains.Annotations;

namespace Torrora.Common.Utilities.Attributes
{
    /// <summary>
    /// Indicates that the method is a basic unit of work to be run by a UI or COM thread.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, Inherited = true)]
    [MeansImplicitUse(ImplicitUseFlags.IncludeMembers)]
    public class SingleThreadProcessAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SingleThreadProcessAttribute"/> class.
        /// </summary>
        /// <param name="foreverFlag">Indicates the unit of work is long running and won't return.</param>
        public SingleThreadProcessAttribute(bool foreverFlag)
        {
            // This constructor leaves ThreadKind null, which means no threading mechanism was
            // stated.
            ForeverFlag = foreverFlag;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SingleThreadProcessAttribute"/> class.
        /// </summary>
        /// <param name="threadKind">A threading mechanism used while the code executes.</param>
        public SingleThreadProcessAttribute(ThreadKind threadKind)
        {
            // This constructor leaves ForeverFlag false.
            ThreadKind = threadKind;
        }

        /// <summary>
        /// Indicates the unit of work is long running and won't return.
        /// </summary>
        public bool ForeverFlag { get; private set; }
        /// <summary>
        /// A threading mechanism used while the code executes.
        /// </summary>
        public ThreadKind? ThreadKind { get; private set; }
    }

    /// <summary>
    /// A threading mechanism used while the code executes.
    /// </summary>
    public enum ThreadKind
    {
        /// <summary>
        /// No restriction on the threading mechanism.
        /// </summary>
        MultipleThreads,
        /// <summary>
        /// Indicates the code is already accounting for thread synchronization.
        /// </summary>
        SynchronizedThreads,
        /// <summary>
        /// Indicates the UI thread is allowed to invoke this work (usually managed)
        /// </summary>
        UIThread,
        /// <summary>
        /// Indicates the COM thread is allowed to invoke this work (usually native)
        /// </summary>
        COMThread,
        /// <summary>
        /// A 1:1 relationship is made between a calling thread and the executions of this code.
        /// This is usually used on a singleton object that manages resources. It enforces that
        /// only one calling thread can manage resources at any given time.
        /// </summary>
        OneThreadAtATime
    }
}
