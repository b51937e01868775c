namespace XTagger.DAL
{
    /// <summary>
    /// A catalogued file.
    /// </summary>
    public class FileMeta : FileMetaSystemInfo
    {
    }
}
