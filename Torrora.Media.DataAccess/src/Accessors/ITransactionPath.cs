/*
 * Declares a path wrapper that exposes its full path and a string form.
 */
using System;
using Torrora.Common.Filesystem;

namespace Torrora.Media.DataAccess.Accessors
{
	public interface ITransactionPath
	{
		String ToString ();
		
		IFullPath FullPath { get; }
	}
}
