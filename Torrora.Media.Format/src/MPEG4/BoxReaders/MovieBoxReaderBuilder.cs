/*
 * Builds the reader that parses a movie box by passing child box readers into their parents'
 * constructors. It builds two chains: one runs from sample descriptions up to tracks, the other
 * from data items up to user data. Both chains meet in the movie box reader.
 */
namespace Torrora.Media.Format.MPEG4.BoxReaders
{
    public class MovieBoxReaderBuilder
    {
        public MovieBoxReader Build()
        {
            // Readers are created leaf first because each parent takes its finished children as
            // constructor arguments, so a parent can only be built after its children exist.
            SampleDescriptionBoxReader sampleDescriptionBoxReader = new SampleDescriptionBoxReader();
            SampleTableBoxReader sampleTableBoxReader = new SampleTableBoxReader(sampleDescriptionBoxReader);
            MediaInfoBoxReader mediaInfoBoxReader = new MediaInfoBoxReader(sampleTableBoxReader);
            HandlerBoxReader handlerBoxReader = new HandlerBoxReader();
            MediaBoxReader mediaBoxReader = new MediaBoxReader(mediaInfoBoxReader, handlerBoxReader);
            TrackBoxReader trackBoxReader = new TrackBoxReader(mediaBoxReader);

            DataBoxReader dataBoxReader = new DataBoxReader();
            CoverBoxReader coverBoxReader = new CoverBoxReader(dataBoxReader);
            ItemListBoxReader itemListBoxReader = new ItemListBoxReader(coverBoxReader);
            MetaDataBoxReader metaDataBoxReader = new MetaDataBoxReader(itemListBoxReader);
            UserDataBoxReader userDataBoxReader = new UserDataBoxReader(metaDataBoxReader);

            MovieBoxReader movieBoxReader = new MovieBoxReader(trackBoxReader, userDataBoxReader);

            return movieBoxReader;
        }
    }
}
