using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace NorriRix
{
	// interface
#if NORRIRIX_OTHER_TYPELIB // this interface stands twice with another IID; the [ComImport] copy in Interop.NorriRix.cs is built
	
	// Declaration
	[TypeLibType(TypeLibTypeFlags.FOleAutomation | TypeLibTypeFlags.FHidden | TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible)]
	[Guid("EE8CD579-AF5C-4A8D-BFF4-3633896B5233")]
	public interface IRFields
	{
		/// <summary>
		/// The get_ prefix is how a COM property getter that takes an argument surfaces in C#. The
		/// DispId must stay 3 to match the type library.
		/// </summary>
		[DispId(3)]
		[return: MarshalAs(UnmanagedType.Interface)]
		Field get_Field([In][MarshalAs(UnmanagedType.BStr)] string FieldId);
	};
	
#endif
	// implementation
	
	// Declaration
	[ClassInterface(ClassInterfaceType.None)]
	[ComImport()]
	[Guid("700E3ECC-48F4-47B0-9E28-989DD85CC980")]
	public partial class FieldsClass : IRFields, Fields
	{
		/// <summary>
		/// The DispId and signature must stay the same as in IRFields, or the call is sent to the
		/// wrong member.
		/// </summary>
		[DispId(3)]
		[return: MarshalAs(UnmanagedType.Interface)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern Field get_Field([In][MarshalAs(UnmanagedType.BStr)] string FieldId);
	};
	
}; // NorriRix
