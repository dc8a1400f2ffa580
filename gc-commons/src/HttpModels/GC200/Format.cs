/*
 * Posts an empty JSON object to the GC200 storage format path.
 */
namespace gc_commons.HttpModels.GC200
{
    class Format : PostableModel
    {
        protected override int Timeout
        {
            get
            {
                // Allows 20000 ms, in place of the 5000 ms default in PostableModel, before the
                // request is given up.
                return 20000;
            }
        }
        protected override string PATH { get { return "/api/host/storage/format/"; } }
        protected override string QUERY { get { return null; } }

    }
}
