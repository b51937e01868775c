/*
 * Holds one saved search. Save inserts it through DataAccess while Id is 0 and updates it
 * otherwise. Manager.getQuickSearches fills in Tags and then sorts the searches with CompareTo.
 */
using System;
using System.Collections.Generic;

namespace XTagger.DAL
{
    /// <summary>
    /// A saved search: its tags, ordered among the others by Position.
    /// </summary>
    public class QuickSearch : IComparable<QuickSearch>
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int Position { get; set; }
        public int Toolbar { get; set; }
        public List<Tag> Tags { get; set; }

        public QuickSearch()
        {
            Name = String.Empty;
            Tags = new List<Tag>();
        }

        public bool Save()
        {
            if (Id == 0)
                return DataAccess.Instance.NewQuickSearch(this);
            return DataAccess.Instance.UpdateQuickSearch(this);
        }

        /// <summary>
        /// Equal positions compare as 0, and List.Sort is unstable, so searches that share a
        /// position may come back in any order.
        /// </summary>
        public int CompareTo(QuickSearch other)
        {
            return Position.CompareTo(other.Position);
        }
    }
}
