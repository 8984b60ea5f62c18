/*
 * Top of the parsed movie tree: a track list created empty in the constructor and a user data box
 * that stays null until set.
 */
using System.Collections.Generic;

namespace Torrora.Media.Format.MPEG4.Boxes
{
    public class MovieBox : Box
    {
        private readonly List<TrackBox> _trackBoxes;

        public MovieBox(int size, int type)
            : base(size, type)
        {
            _trackBoxes = new List<TrackBox>();
        }

        /// <summary>
        /// There is only a getter, so tracks are added to this same list.
        /// </summary>
        public List<TrackBox> TrackBoxes
        {
            get { return _trackBoxes; }
        }

        public UserDataBox UserDataBox { get; set; }
    }
}
