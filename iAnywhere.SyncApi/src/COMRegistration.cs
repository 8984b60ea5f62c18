/*
 * Holds shared constants and a COM-visible data holder that describes one call into an assembly:
 * which module, class and method to reach, the path to the module, up to four constructor
 * arguments, up to four method arguments and a result code. InvokeAssemblyInteractionInfo is
 * filled once from an IRXCPCSyncInvokeAssemblyInteractionInfo source by its internal constructor.
 * After that, the identifiers stay read-only, while the arguments and the result can be changed
 * through setters. GeneralConstants and HelpIDs carry only literal values.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;
using NorriRix;

namespace iAnywhere.SyncApi
{
    #region General Constants class
    /// <summary>
    /// TrueString and FalseString are all uppercase, so an ordinal equality check against them
    /// fails for "True" or "false".
    /// </summary>
    public class GeneralConstants
    {
        public const string RandNoDateString = "";

        public const string DataTypeInteger = "Integer";
        public const string DataTypeBoolean = "Boolean";
        public const string DataTypeString = "String";
        public const string DataTypeDate = "Date";
        public const string DataTypeTime = "Time";
        public const string DataTypeDateTime = "DateTime";

        public const string TrueString = "TRUE";
        public const string FalseString = "FALSE";
    }
    #endregion

    #region Interface: Help IDs definition
    /// <summary>
    /// A collection of publicly visible Help IDs corresponding to UltraLite help topics. 
    /// </summary>
    [ComVisible(false),
    ClassInterface(ClassInterfaceType.None)]
    public class HelpIDs
    {
        /// <summary>
        /// The containing class is marked ComVisible(false), so these IDs can be read from .NET
        /// code but the class is not exposed to COM clients.
        /// </summary>
        public const int CNST_HELPID_DELETEOPTIONS = 131264;
        public const int HH_HELP_CONTEXT = 0xF;
    }
    #endregion
    
    #region Class: InvokeAssemblyInteractionInfo

    /// <summary>
    /// For managing the InvokeAssemblyInteractionInfo 
    /// </summary>
    [ComDefaultInterface(typeof(IInvokeAssemblyInteractionInfo)),
    ClassInterface(ClassInterfaceType.None)]
    public class InvokeAssemblyInteractionInfo :
       IInvokeAssemblyInteractionInfo
    {

        /// <summary>
        /// Set only by the constructor; the matching properties have no setters, so these keep the
        /// values copied from the source object.
        /// </summary>
        private string moduleId;
        private string classId;
        private string methodId;
        private string modulePath;
        /// <summary>
        /// Unlike the identifiers, this value can be replaced later through the ReturnValue setter.
        /// </summary>
        private SyncEventReturn returnValue;

        /// <summary>
        /// Missing.Value is the reflection marker for an omitted argument; these initializers run
        /// before the constructor body, which then replaces every one of them with the source's
        /// value.
        /// </summary>
        private object constructorParam1 = System.Reflection.Missing.Value;
        private object constructorParam2 = System.Reflection.Missing.Value;
        private object constructorParam3 = System.Reflection.Missing.Value;
        private object constructorParam4 = System.Reflection.Missing.Value;

        /// <summary>
        /// There are exactly four slots for each argument list and no count field.
        /// </summary>
        private object methodParam1 = System.Reflection.Missing.Value;
        private object methodParam2 = System.Reflection.Missing.Value;
        private object methodParam3 = System.Reflection.Missing.Value;
        private object methodParam4 = System.Reflection.Missing.Value;


        /// <summary>
        /// Reads every value from the source once, at construction, so later changes to the
        /// source's ModuleId and the rest are not seen here; a null source throws
        /// NullReferenceException at the first read.
        /// </summary>
        internal InvokeAssemblyInteractionInfo(IRXCPCSyncInvokeAssemblyInteractionInfo xcpcSyncInvokeAssemblyInteractionInfo)
        {
            this.moduleId = xcpcSyncInvokeAssemblyInteractionInfo.ModuleId;
            this.classId = xcpcSyncInvokeAssemblyInteractionInfo.ClassId;
            this.methodId = xcpcSyncInvokeAssemblyInteractionInfo.MethodId;
            this.modulePath = xcpcSyncInvokeAssemblyInteractionInfo.ModulePath;
            // This is the only member converted by a cast rather than copied as is.
            this.returnValue = (SyncEventReturn)xcpcSyncInvokeAssemblyInteractionInfo.ReturnValue;

            this.constructorParam1 = xcpcSyncInvokeAssemblyInteractionInfo.ConstructorParam1;
            this.constructorParam2 = xcpcSyncInvokeAssemblyInteractionInfo.ConstructorParam2;
            this.constructorParam3 = xcpcSyncInvokeAssemblyInteractionInfo.ConstructorParam3;
            this.constructorParam4 = xcpcSyncInvokeAssemblyInteractionInfo.ConstructorParam4;

            this.methodParam1 = xcpcSyncInvokeAssemblyInteractionInfo.MethodParam1;
            this.methodParam2 = xcpcSyncInvokeAssemblyInteractionInfo.MethodParam2;
            this.methodParam3 = xcpcSyncInvokeAssemblyInteractionInfo.MethodParam3;
            this.methodParam4 = xcpcSyncInvokeAssemblyInteractionInfo.MethodParam4;
        }


        #region Properties
        public string ModuleId
        {
            get { return this.moduleId; }
        }

        public string ModulePath
        {
            get { return this.modulePath; }
        }

        public string ClassId
        {
            get { return this.classId; }
        }

        public string MethodId
        {
            get { return this.methodId; }
        }

        /// <summary>
        /// Because the class interface is None and IInvokeAssemblyInteractionInfo is the default
        /// interface, COM callers reach this setter only through that interface.
        /// </summary>
        public SyncEventReturn ReturnValue
        {
            get
            {
                return this.returnValue;
            }
            set
            {
                this.returnValue = value;
            }
        }

        /// <summary>
        /// Each argument property is read/write and typed object, so any value, including
        /// Missing.Value or null, can be stored, and no type check is made.
        /// </summary>
        public object ConstructorParam1
        {
            get
            {
                return this.constructorParam1;
            }
            set
            {
                this.constructorParam1 = value;
            }
        }

        public object ConstructorParam2
        {
            get
            {
                return this.constructorParam2;
            }
            set
            {
                this.constructorParam2 = value;
            }
        }

        public object ConstructorParam3
        {
            get
            {
                return this.constructorParam3;
            }
            set
            {
                this.constructorParam3 = value;
            }
        }

        public object ConstructorParam4
        {
            get
            {
                return this.constructorParam4;
            }
            set
            {
                this.constructorParam4 = value;
            }
        }

        public object MethodParam1
        {
            get
            {
                return this.methodParam1;
            }
            set
            {
                this.methodParam1 = value;
            }
        }

        public object MethodParam2
        {
            get
            {
                return this.methodParam2;
            }
            set
            {
                this.methodParam2 = value;
            }
        }

        public object MethodParam3
        {
            get
            {
                return this.methodParam3;

            }
            set
            {
                this.methodParam3 = value;
            }
        }

        public object MethodParam4
        {
            get
            {
                return this.methodParam4;
            }
            set
            {
                this.methodParam4 = value;
            }
        }
        #endregion
    }
    #endregion


}
