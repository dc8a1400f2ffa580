/*
 * Web file entry that keeps its content as text; OEMConfig uses it for success.html and the
 * manifest and version CSV files.
 */
namespace OEMConfigurator
{
    public class UncompressedWebFile : WebFile
    {

        public UncompressedWebFile(string filename, string content)
        {
            Filename = filename;
            Content = content;
        }

        public string Content { get; set; }
    }
}
