/*
 * Posts an empty JSON object to the Flex disk format path.
 */
namespace gc_commons.HttpModels.Flex
{
    class Format : PostableModel
    {
        protected override string PATH { get { return "/api/v1/disk/format/"; } }
        protected override string QUERY { get { return null; } }

    }
}
