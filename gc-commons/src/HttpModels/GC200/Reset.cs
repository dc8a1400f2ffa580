/*
 * Posts an empty JSON object to the GC200 reset path.
 */
namespace gc_commons.HttpModels.GC200
{
    class Reset : PostableModel
    {
        protected override string PATH { get { return "/api/host/reset/"; } }
        protected override string QUERY { get { return null; } }

    }
}
