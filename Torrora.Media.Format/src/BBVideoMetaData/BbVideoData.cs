namespace Torrora.Media.Format.BBVideoMetaData
{
    /// <summary>
    /// Holds the model string given for a video; IsTorroraCameraVideo is false from both
    /// constructors.
    /// </summary>
    public class BbVideoData
    {
        readonly bool _isTorroraCameraVideo;
        readonly string _gallaviaModel;

        public BbVideoData(string equipModel)
        {
            _isTorroraCameraVideo = false;
            _gallaviaModel = equipModel;
        }

        public BbVideoData()
        {
            _isTorroraCameraVideo = false;
            // An empty string rather than null when no model is given.
            _gallaviaModel = string.Empty;
        }

        public string GallaViaModel
        {
            get { return _gallaviaModel; }
        }

        public bool IsTorroraCameraVideo
        {
            get { return _isTorroraCameraVideo; }
        }
    }
}
