using System.Collections.Generic;

namespace XTagger.DAL
{
    /// <summary>
    /// A catalogued folder, with the auto tags that new files inside it receive.
    /// </summary>
    public class DirectoryMeta : FileMetaSystemInfo
    {
        public DirectoryMeta()
        {
            AutoTags = new List<Tag>();
        }

        public List<Tag> AutoTags { get; set; }
    }
}
