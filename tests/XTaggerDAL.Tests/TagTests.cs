/*
 * Tests tag storage against Manager's tag list: every change made through Save, delete or
 * DataAccess is followed by UpdateTags before the list is checked, and GetTag lookups are expected
 * to ignore case.
 */
using System.Collections.Specialized;
using Xunit;
using XTagger.DAL;

namespace XTagger.DAL.Tests
{
    public class TagTests : CatalogueTest
    {
        [Fact]
        public void SavedTagIsRenamedAndDeletedAndFoundWhateverItsCase()
        {
            Tag tag = new Tag("Holiday", false);
            Assert.True(tag.Save());
            // GetTag is checked only after UpdateTags, following each change to the stored tag.
            Manager.Instance.UpdateTags();
            Assert.Equal(tag.Id, Manager.Instance.GetTag("hOLIDAY").Id);

            tag.Name = "Trips";
            tag.Save();
            Manager.Instance.UpdateTags();
            // After the rename the old name must no longer be found, while the new name is found
            // in any case.
            Assert.Null(Manager.Instance.GetTag("Holiday"));
            Assert.Equal("Trips", Manager.Instance.GetTag("trips").Name);

            tag.delete();
            Manager.Instance.UpdateTags();
            Assert.Null(Manager.Instance.GetTag("Trips"));
        }

        [Fact]
        public void UpdateTagsAddsATagStoredElsewhereAndRaisesNothingWhenUnchanged()
        {
            int changes = 0;
            // The handler is removed in finally because Manager.Instance is shared by every test,
            // and a handler left behind would keep counting in later ones.
            NotifyCollectionChangedEventHandler count = (s, e) => changes++;
            Manager.Instance.Tags.CollectionChanged += count;
            try
            {
                DataAccess.Instance.NewTag(new Tag("Music", false));
                Manager.Instance.UpdateTags();
                // A single new tag stored directly through DataAccess must raise exactly one
                // change, and a second UpdateTags with nothing new must raise none.
                Assert.Equal(1, changes);
                Assert.NotNull(Manager.Instance.GetTag("Music"));

                Manager.Instance.UpdateTags();
                Assert.Equal(1, changes);
            }
            finally
            {
                Manager.Instance.Tags.CollectionChanged -= count;
            }
        }
    }
}
