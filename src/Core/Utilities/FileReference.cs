/*
 * Carries a file path with byte and text fields for content.
 */
namespace quanerel.Core.Utilities
{
    public struct FileReference
    {
        public string Path;
        public byte[] Bytes;
        public string Text;
    }
}
