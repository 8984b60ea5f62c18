/*
 * Event data holding one MediaSource, which handlers can also replace through the public setter.
 */
using System; 
using Torrora.Media.Music;
 


namespace Torrora.Media.Sync 
{ 
	public class MediaSourceEventArgs : EventArgs 
	{
        public MediaSourceEventArgs(MediaSource source)
        {
            MediaSource = source;
        }

        public MediaSource MediaSource { get; set; }
        
	}
}
