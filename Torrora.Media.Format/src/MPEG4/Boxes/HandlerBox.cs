/*
 * Stores the handler code of a handler box and classifies the track as audio or video by exact
 * comparison with two fixed codes.
 */
namespace Torrora.Media.Format.MPEG4.Boxes
{
    public class HandlerBox : Box
    {
        private const uint AudioHanlderID = 0x736F756E;
        private const uint VideoHandlerID = 0x76696465;

        private uint _handler;

        public HandlerBox(int size, int type)
            : base(size, type)
        {
        }

        public uint Handler
        {
            get { return _handler; }
            set { _handler = value; }
        }

        /// <summary>
        /// Any other code, including the default 0 before Handler is set, makes both checks false.
        /// </summary>
        public bool IsVideoHandler()
        {
            return _handler == VideoHandlerID;
        }

        public bool IsAudioHandler()
        {
            return _handler == AudioHanlderID;
        }
    }
}
