using System;


using CalneVio.Services.Device.SoftwareLoading;

namespace CalneVio.Services.Device.AppLoader
{
	/// <summary>
	/// A simple BundleSummary implementation.
	/// </summary>
	internal partial class BundleSummary: IBundleSummary
	{
		/// <summary>
		/// The Hardware Variant ID.
		/// </summary>
		protected UInt32				m_HardwareID;
		/// <summary>
		/// The Vendor ID.
		/// </summary>
		protected UInt32				m_VendorID;
		/// <summary>
		/// An array of BundleInfo instances.
		/// </summary>
		protected BundleInfo[]			m_Bundles;


		#region IBundleSummary Members
		/// <summary>
		/// Bundles returns the field array itself, not a copy.
		/// </summary>
		public virtual UInt32 HardwareID
		{
			get { return m_HardwareID; }
		}

		public virtual UInt32 VendorID
		{
			get { return m_VendorID; }
		}

		/// <summary>
		/// The BundleInfo[] field is returned as IBundleInfo[] through array covariance, so a
		/// caller storing any other IBundleInfo in it gets ArrayTypeMismatchException.
		/// </summary>
		public virtual IBundleInfo[] Bundles
		{
			get { return m_Bundles; }
		}
		#endregion
	}
}
