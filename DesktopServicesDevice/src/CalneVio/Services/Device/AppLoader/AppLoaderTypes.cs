/*
 * Read-only data holders for the app loader: each partial class implements one interface by
 * exposing its protected fields through virtual getters, with no setters and no logic, so whatever
 * fills the fields decides every value a caller sees. Several types nest others. An update summary
 * holds app records, and those may hold child app records. Detailed app info holds module and
 * dependency records, and a progress summary holds two progress records. An unassigned string or
 * array reads as null, and an unassigned number or flag reads as its default of zero or false.
 */
using System;

using CalneVio.Services.Device.SoftwareLoading;

namespace CalneVio.Services.Device.AppLoader
{
	internal partial class TaskInfo : ITaskInfo
	{
		protected string m_Description;
		protected int m_ID;

		public virtual string Description
		{
			get { return m_Description; }
		}

		public virtual int ID
		{
			get { return m_ID; }
		}
	}

	internal partial class TaskSummary : ITaskUpdateSummary
	{
		/// <summary>
		/// Stored as the concrete TaskInfo[] while Tasks hands it out as ITaskInfo[]; through array
		/// covariance the caller gets this same array, and storing an element that is not a
		/// TaskInfo into it throws ArrayTypeMismatchException.
		/// </summary>
		protected TaskInfo[] m_TaskUpdates;

		/// <summary>
		/// Returns the field reference itself, not a copy, so element changes a caller makes are
		/// seen by this object too.
		/// </summary>
		public virtual ITaskInfo[] Tasks
		{
			get { return m_TaskUpdates; }
		}
	}

	internal partial class ProgressInfo : IProgressInfo
	{
		protected string m_Description;
		/// <summary>
		/// Neither step count is bounded here; a caller turning them into a fraction, such as 3 of
		/// 4 as 75 percent, must guard against a total of 0.
		/// </summary>
		protected int m_TotalSteps;
		/// <summary>
		/// Read through the property named CurrentStep, singular, not CurrentSteps.
		/// </summary>
		protected int m_CurrentSteps;

		public virtual string Description
		{
			get { return m_Description; }
		}

		public virtual int TotalSteps
		{
			get { return m_TotalSteps; }
		}

		public virtual int CurrentStep
		{
			get { return m_CurrentSteps; }
		}
	}

	internal partial class ProgressUpdateSummary : IProgressUpdateSummary
	{
		protected ProgressUpdateType m_Type;
		protected string m_Description;
		protected int m_TaskID;
		/// <summary>
		/// Exposed as CurrentSubTask and TotalSubTasks; these counts are stored apart from
		/// m_SubTaskProgress, so nothing here keeps the two sets of numbers in step.
		/// </summary>
		protected int m_CurrentSubTask;
		protected int m_TotalSubTask;
		/// <summary>
		/// Both progress records are held as the concrete ProgressInfo and returned as
		/// IProgressInfo; either reads as null until assigned.
		/// </summary>
		protected ProgressInfo m_OverallProgress;
		protected ProgressInfo m_SubTaskProgress;

		public virtual string Description
		{
			get { return m_Description; }
		}

		public virtual int TaskID
		{
			get { return m_TaskID; }
		}

		public virtual int CurrentSubTask
		{
			get { return m_CurrentSubTask; }
		}

		public virtual int TotalSubTasks
		{
			get { return m_TotalSubTask; }
		}

		/// <summary>
		/// The spelling OverrallProgress is the public name callers use, so it stays as it stands
		/// even though the field is m_OverallProgress.
		/// </summary>
		public virtual IProgressInfo OverrallProgress
		{
			get { return m_OverallProgress; }
		}

		public virtual IProgressInfo SubTaskProgress
		{
			get { return m_SubTaskProgress; }
		}
	}

	internal partial class ModuleInfo : IModuleInfo
	{
		protected string m_Name;
		/// <summary>
		/// Both versions are plain strings; nothing here parses or compares them, so deciding
		/// whether the device copy is older than the source is left to the caller.
		/// </summary>
		protected string m_DeviceVersion;
		protected string m_SourceVersion;
		protected string m_SourcePath;

		public virtual string Name
		{
			get { return m_Name; }
		}

		public virtual string DeviceVersion
		{
			get { return m_DeviceVersion; }
		}

		public virtual string SourceVersion
		{
			get { return m_SourceVersion; }
		}

		public virtual string SourcePath
		{
			get { return m_SourcePath; }
		}
	}

	internal partial class AppInfo : IAppInfo
	{
		protected string m_ID;
		protected string m_Name;
		protected string m_Description;
		protected string m_Version;
		protected string m_Vendor;
		protected string m_CopyRight;
		/// <summary>
		/// Held as uint, so a size runs from 0 to 4,294,967,295 bytes and can never be negative.
		/// </summary>
		protected uint m_ByteSize;
		protected bool m_Required;
		protected bool m_Selected;
		protected bool m_Removable;
		protected UpdateAction m_RequiredAction;
		/// <summary>
		/// Children share the concrete AppInfo type, so apps can form a tree of any depth; Children
		/// returns this same array as IAppInfo[] through array covariance.
		/// </summary>
		protected AppInfo[] m_Children;
		protected string m_DeviceVersion;

		public virtual string ID
		{
			get { return m_ID; }
		}

		public virtual string Name
		{
			get { return m_Name; }
		}

		public virtual string Description
		{
			get { return m_Description; }
		}

		public virtual string Version
		{
			get { return m_Version; }
		}

		public virtual string Vendor
		{
			get { return m_Vendor; }
		}

		public virtual string CopyRight
		{
			get { return m_CopyRight; }
		}

		public virtual uint ByteSize
		{
			get { return m_ByteSize; }
		}

		public virtual bool Required
		{
			get { return m_Required; }
		}

		public virtual bool Selected
		{
			get { return m_Selected; }
		}

		public virtual bool Removable
		{
			get { return m_Removable; }
		}

		public virtual IAppInfo[] Children
		{
			get { return m_Children; }
		}

		public virtual string DeviceVersion
		{
			get { return m_DeviceVersion; }
		}
	}

	internal partial class AppDependency : IAppDependency
	{
		protected string m_ID;
		protected string m_Name;
		protected uint m_ByteSize;

		public virtual string ID
		{
			get { return m_ID; }
		}

		public virtual string Name
		{
			get { return m_Name; }
		}

		public virtual uint ByteSize
		{
			get { return m_ByteSize; }
		}
	}

	internal partial class AppDetailedInfo : IAppDetailedInfo
	{
		protected string m_ID;
		protected string m_Name;
		protected string m_Description;
		protected string m_Version;
		protected string m_Vendor;
		protected string m_CopyRight;
		protected string m_Source;
		/// <summary>
		/// Both arrays are returned as their interface array types without copying, with the same
		/// covariance rule as the other array fields.
		/// </summary>
		protected ModuleInfo[] m_Modules;
		protected AppDependency[] m_Dependencies;

		public virtual string ID
		{
			get { return m_ID; }
		}

		public virtual string Name
		{
			get { return m_Name; }
		}

		public virtual string Description
		{
			get { return m_Description; }
		}

		public virtual string Version
		{
			get { return m_Version; }
		}

		public virtual string Vendor
		{
			get { return m_Vendor; }
		}

		public virtual string CopyRight
		{
			get { return m_CopyRight; }
		}

		public virtual string Source
		{
			get { return m_Source; }
		}

		public virtual IModuleInfo[] Modules
		{
			get { return m_Modules; }
		}

		public virtual IAppDependency[] Dependencies
		{
			get { return m_Dependencies; }
		}
	}

	internal partial class AppUpdateSummary : IAppUpdateSummary
	{
		protected string m_DevicePlatformVersion;
		protected string m_DeviceGallaViaVersion;
		protected string m_SourcePlatformVersion;
		protected string m_SourceGallaViaVersion;
		/// <summary>
		/// Kept as a stored uint, not summed from m_Applications, so it holds whatever value was
		/// assigned even if it differs from the per-app ByteSize totals.
		/// </summary>
		protected uint m_TotalRequiredSpace;
		protected uint m_TotalHiddenAppsSize;
		protected bool m_IsSystemUpdate;
		protected UpdateAction m_RequiredAction;
		protected AppInfo[] m_Applications;

		public virtual string DevicePlatformVersion
		{
			get { return m_DevicePlatformVersion; }
		}

		public virtual string DeviceGallaViaVersion
		{
			get { return m_DeviceGallaViaVersion; }
		}

		public virtual string SourcePlatformVersion
		{
			get { return m_SourcePlatformVersion; }
		}

		public virtual string SourceGallaViaVersion
		{
			get { return m_SourceGallaViaVersion; }
		}

		public virtual uint TotalRequiredSpace
		{
			get { return m_TotalRequiredSpace; }
		}

		public virtual uint TotalHiddenAppsSize
		{
			get { return m_TotalHiddenAppsSize; }
		}

		public virtual bool IsSystemUpdate
		{
			get { return m_IsSystemUpdate; }
		}

		public virtual IAppInfo[] Applications
		{
			get { return m_Applications; }
		}
	}

	internal partial class BundleInfo : IBundleInfo
	{
		protected SourceType m_Type;
		protected string m_ID;
		protected string m_Name;
		protected string m_Description;
		protected string m_BundleVersion;
		protected string m_PlatformVersion;
		protected string m_GallaViaVersion;
		protected string m_DisplayShortVersion;
		protected string m_DisplayFullVersion;
		/// <summary>
		/// Four independent flags; nothing here prevents any combination, such as a bundle being
		/// both Current and BackLevel.
		/// </summary>
		protected bool m_Current;
		protected bool m_Preferred;
		protected bool m_BackLevel;
		protected bool m_UpgradeEligible;

		public virtual string ID
		{
			get { return m_ID; }
		}

		public virtual string Name
		{
			get { return m_Name; }
		}

		public virtual string Description
		{
			get { return m_Description; }
		}

		public virtual string BundleVersion
		{
			get { return m_BundleVersion; }
		}

		public virtual string PlatformVersion
		{
			get { return m_PlatformVersion; }
		}

		/// <summary>
		/// This property is named GallaViaAppsVersion but returns the field m_GallaViaVersion;
		/// renaming one does not rename the other.
		/// </summary>
		public virtual string GallaViaAppsVersion
		{
			get { return m_GallaViaVersion; }
		}

		public virtual string DisplayShortVersion
		{
			get { return m_DisplayShortVersion; }
		}

		public virtual string DisplayFullVersion
		{
			get { return m_DisplayFullVersion; }
		}

		public virtual bool Current
		{
			get { return m_Current; }
		}

		public virtual bool Preferred
		{
			get { return m_Preferred; }
		}

		public virtual bool BackLevel
		{
			get { return m_BackLevel; }
		}

		public virtual bool UpgradeEligible
		{
			get { return m_UpgradeEligible; }
		}
	}
}
