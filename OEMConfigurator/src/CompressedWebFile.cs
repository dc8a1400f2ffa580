/*
 * Web file entry that keeps its content as raw bytes; OEMConfig uses it for every asset named with
 * a .gzip suffix.
 */
namespace OEMConfigurator
{
    public class CompressedWebFile : WebFile
    {
        public CompressedWebFile(string filename, byte[] content)
        {
            Filename = filename;
            Content = content;
        }

        public byte[] Content { get; set; }
    }
}
