/*
 * Data holder with public fields for a compression run's file list, counts, sizes, paths and
 * flags; no logic fills them here.
 */
namespace Tiger.Common
{
    public class GZipResult
    {
        public GZipFileInfo[] Files;
        public int FileCount = 0;
        public long TempFileSize = 0;
        public long ZipFileSize = 0;
        public int CompressionPercent = 0;
        public string TempFile;
        public string ZipFile;
        public bool TempFileDeleted = false;
        public bool Errors = false;
    }

}
