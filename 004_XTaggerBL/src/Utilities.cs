/*
 * Wraps a data-layer Tag in a new TagUI, for use as a conversion delegate.
 */
namespace X_Tagger.BL
{
    public class Utilities
    {
        public static TagUI TagToTagUI(XTagger.DAL.Tag tag)
        {
            return new TagUI(tag);
        }
    }
}
