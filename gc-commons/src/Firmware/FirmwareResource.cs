/*
 * Pairs a matched FirmwareRecord with the bytes downloaded from its Location.
 */
namespace gc_commons.Firmware
{
    class FirmwareResource
    {
        public FirmwareRecord Record { get; set; }
        public byte[] Content { get; set; }

        public FirmwareResource(FirmwareRecord record, byte[] content)
        {
            this.Record = record;
            this.Content = content;
        }

    }   
}
