/*
 * Tests quick searches and notes on a fresh data file: saving them with tags, replacing tags on a
 * second save, the order quick searches come back in, and finding notes by their tags before and
 * after an update and a deletion.
 */
using System.Linq;
using Xunit;
using XTagger.DAL;

namespace XTagger.DAL.Tests
{
    public class QuickSearchAndNoteTests : CatalogueTest
    {
        [Fact]
        public void QuickSearchesComeBackWithTheirTagsOrderedByPosition()
        {
            // Saved first but with the higher Position, so the expected order proves
            // getQuickSearches sorts by Position, not by save order.
            QuickSearch second = new QuickSearch { Name = "second", Position = 2 };
            second.Tags.Add(new Tag("Old", false));
            second.Save();
            QuickSearch first = new QuickSearch { Position = 1 };
            first.Tags.Add(new Tag("Work", false));
            first.Save();

            // Saving after Clear must replace the stored tags rather than add to them, so second
            // ends up with New alone.
            second.Tags.Clear();
            second.Tags.Add(new Tag("New", false));
            second.Save();

            var searches = Manager.Instance.getQuickSearches();
            Assert.Equal(new[] { first.Id, second.Id }, searches.Select(q => q.Id));
            Assert.Equal(new[] { "Work" }, searches[0].Tags.Select(t => t.Name));
            Assert.Equal(new[] { "New" }, searches[1].Tags.Select(t => t.Name));
        }

        [Fact]
        public void NotesAreFoundByTagsUpdatedAndDeleted()
        {
            Tag idea = new Tag("Idea", false);
            Note note = new Note { Text = "first" };
            note.Tags.Add(idea);
            DataAccess.Instance.NewNote(note);
            // Single fails unless exactly one note carries Idea.
            Assert.Equal("first", DataAccess.Instance.GetNotesByTags(new[] { idea }).Single().Text);

            Tag todo = new Tag("Todo", false);
            note.Text = "second";
            note.Tags.Add(todo);
            Manager.Instance.UpdateNote(note);
            Assert.Equal("second", DataAccess.Instance.GetNotesByTags(new[] { idea, todo }).Single().Text);

            Manager.Instance.DeleteNote(note);
            Assert.Empty(DataAccess.Instance.GetNotesByTags(new[] { idea }));
        }
    }
}
