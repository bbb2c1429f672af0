namespace Tiger.Common
{
    /// <summary>
    /// One file of a compression run, as listed in GZipResult.Files.
    /// </summary>
    public class GZipFileInfo
    {
        public string File;
        public long Length = 0;
    }
}
