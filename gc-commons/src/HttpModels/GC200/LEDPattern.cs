/*
 * Posts {"sequence": ...} to the GC200 LED 1 path; the body is omitted when sequence is null.
 */
namespace gc_commons.HttpModels.GC200
{
    public class LEDPattern : PostableModel
    {
        protected override string PATH { get { return "/api/host/LEDs/1"; } }
        protected override string QUERY { get { return null; } }

        public string sequence { get; set; }

    }
}
