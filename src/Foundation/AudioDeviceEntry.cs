/*
 * Plain settable record pairing an audio device name with its description.
 */
namespace libmpv.Foundation
{
    public class AudioDeviceEntry
    {
        public string name { get; set; }
        public string description { get; set; }

        public AudioDeviceEntry() { }

    }
}
