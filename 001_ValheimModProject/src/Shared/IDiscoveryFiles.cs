/*
 * Abstracts the two file operations used by discovery: existence check and text read.
 */
namespace ValheimModProject.Shared
{
    public interface IDiscoveryFiles
    {
        bool FileExists(string path);
        string ReadText(string path);
    }
}
