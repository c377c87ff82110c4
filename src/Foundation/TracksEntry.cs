/*
 * Plain settable record of one track: numeric id and type, title and language strings.
 */
namespace libmpv.Foundation
{
    public class TracksEntry
    {
        public int id { get; set; }
        public string type { get; set; }
        public string title { get; set; }
        public string lang { get; set; }
        public TracksEntry() { }
    }
}
