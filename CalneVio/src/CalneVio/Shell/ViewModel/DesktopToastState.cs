/*
 * Three toast states, where InstallReady is zero and so is the default value.
 */
using System;

namespace CalneVio.Shell.ViewModel
{
	public enum DesktopToastState
	{
		InstallReady,
		Progress,
		Error
	}
}
