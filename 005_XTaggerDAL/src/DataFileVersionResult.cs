namespace XTagger.DAL
{
    /// <summary>
    /// Whether the data file's DBinfo version is the one the settings expect.
    /// </summary>
    public enum DataFileVersionResult
    {
        match,
        nomatch
    }
}
