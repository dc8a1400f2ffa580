/*
 * Posts the model, which has no public fields, to the GC200 manifest validation path.
 */
namespace gc_commons.HttpModels.GC200
{
    public class Manifest : PostableModel
    {
        protected override string PATH { get { return "/api/host/storage/validate/manifest.csv"; } }

        protected override string QUERY { get { return null; } }
    }
}
