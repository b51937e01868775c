using System.Collections.Generic;

namespace XTagger.DAL
{
    /// <summary>
    /// A text note carrying tags.
    /// </summary>
    public class Note
    {
        public Note()
        {
            Tags = new List<Tag>();
        }

        public int Id { get; set; }
        public string Text { get; set; }
        public List<Tag> Tags { get; set; }
    }
}
