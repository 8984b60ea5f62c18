/*
 * Describes a sync add-in: its identity, the databases it covers, and whether it can be
 * configured, enabled or saved.
 */
using System;
using System.Collections.Generic;

namespace CalneVio.AddinSync
{
	public interface IPlugin
	{
		String Name { get; }
		String Vendor { get; }
		String Version { get; }
		String Description { get; }
		List<String> Databases { get; }

		Boolean IsConfigurable { get; }
		Boolean IsEnabled { get; set; }
		Boolean IsSavable { get; }
		void Configure(uint ulHWnd);		
	}
}
