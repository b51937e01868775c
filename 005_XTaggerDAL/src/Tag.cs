using System;

namespace XTagger.DAL
{
    /// <summary>
    /// A tag; two tags are equal when their names match, whatever their case.
    /// </summary>
    public class Tag
    {
        public Tag()
        {
        }

        public Tag(string name, bool isGenerated)
        {
            Name = name;
            IsGenerated = isGenerated;
        }

        /// <summary>
        /// Below 1 while the tag is not stored.
        /// </summary>
        public int Id { get; set; }
        public string Name { get; set; }
        public int Color { get; set; }
        public string Icon { get; set; }
        public bool IsGenerated { get; set; }
        public int UsageCount { get; set; }

        public bool Save()
        {
            if (Id < 1)
                return DataAccess.Instance.NewTag(this);
            return DataAccess.Instance.UpdateTag(this);
        }

        public bool delete()
        {
            return DataAccess.Instance.deleteTag(this);
        }

        /// <summary>
        /// True when the Manager holds a stored tag of this name.
        /// </summary>
        public bool IsKnownTag()
        {
            return Manager.Instance.GetTag(Name) != null;
        }

        public override bool Equals(object obj)
        {
            Tag other = obj as Tag;
            return other != null && String.Equals(Name, other.Name, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            return Name == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(Name);
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
