/*
 * Plain value type holding the text fields that describe one available update, plus a flag marking
 * it as skipped.
 */
namespace CalneVio.AutoUpdate.Model
{
    public struct UpdateInfo
    {
        public string Name { get; set; }

        public string Version { get; set; }

        public string Bundle { get; set; }

        public string Description { get; set; }

        public string Billboard { get; set; }

        public string ReleaseNotesUrl { get; set; }

        public bool Skipped { get; set; }
    }
}
