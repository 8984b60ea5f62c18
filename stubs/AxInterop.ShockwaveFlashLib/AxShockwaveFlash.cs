// Stand-in for the Flash ActiveX control (AxInterop.ShockwaveFlashLib.AxShockwaveFlash), a host
// program that is not available: a plain Windows Forms control that takes the movie to play and
// keeps whether it plays; it draws nothing.
using System.Windows.Forms;

namespace AxInterop.ShockwaveFlashLib
{
    public class AxShockwaveFlash : Control, System.ComponentModel.ISupportInitialize
    {
        /// <summary>The persisted state of the ActiveX control.</summary>
        public AxHost.State OcxState { get; set; }

        /// <summary>The movie loaded into layer 0.</summary>
        public string Movie { get; private set; }

        public bool Playing { get; private set; }

        public void LoadMovie(int layer, string url)
        {
            if (layer == 0)
            {
                Movie = url;
                Playing = false;
            }
        }

        public void Play()
        {
            Playing = Movie != null;
        }

        public void Stop()
        {
            Playing = false;
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }
}
