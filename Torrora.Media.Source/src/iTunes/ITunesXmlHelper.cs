/*
 * Loads a library from an XML stream. While LoadXMLLibrary runs, it relays the ITunesXmlLibrary
 * load-progress events to this helper's own subscribers, then builds a MusicLibrary from the
 * loaded data under the task's cancellation token.
 */
using System;
using System.IO;
using Torrora.Application.Utilities.Constants;
using CalneVio.Services.Tasks;
using Torrora.Media.Music;
using Torrora.Media.Source.Music;

namespace Torrora.Media.Source.iTunes
{
	public class ITunesXmlHelper
	{
		public MusicLibrary LoadLibrary(Stream xmlStream, ICancelable task)
		{
			ITunesXmlLibrary fakeLib = new ITunesXmlLibrary();
			fakeLib.LibraryLoadProgressUpdate += LibraryLoadStatusUpdate;
			fakeLib.LoadXMLLibrary(xmlStream);
			// Unsubscribing after the load stops the temporary library from holding a reference to
			// this helper.
			fakeLib.LibraryLoadProgressUpdate -= LibraryLoadStatusUpdate;

			return MusicLibrary.GetLibrary(fakeLib, task.ToCancellationToken());
		}

		public event EventHandler<LibraryLoadProgressEventArgs> LibraryLoadProgressUpdate;

		void LibraryLoadStatusUpdate(object sender, LibraryLoadProgressEventArgs e)
		{
			if(LibraryLoadProgressUpdate != null)
			{
				LibraryLoadProgressUpdate(this, e);
			}
		}
	}
}
