/*
 * Wraps a data-layer Tag in a copy that adds display state: a visibility, a label that is empty
 * when not visible, and flags telling whether the tag occurs in every selected file or directory.
 * Equality is by name alone, and the Contains and Remove calls on collections rely on it.
 */
using X_Tagger.BL;
using System;

namespace X_Tagger.BL
{
    public class TagUI: XTagger.DAL.Tag, IEquatable<TagUI>
    {
        /// <summary>
        /// Copies the six fields into a new object, so this is a separate Tag from the one passed
        /// in.
        /// </summary>
        public TagUI(XTagger.DAL.Tag tag)
        {
            this.Id = tag.Id;
            this.Color = tag.Color;
            this.Icon = tag.Icon;
            this.Name = tag.Name;
            this.IsGenerated = tag.IsGenerated;
            this.UsageCount = tag.UsageCount;
        }
        private System.Windows.Visibility _visibility;
        public System.Windows.Visibility Visibility
        {
            get 
            {
                // When IsKnownTag() is true, Collapsed is returned in place of the stored value.
                if (IsKnownTag())
                    return System.Windows.Visibility.Collapsed;
                return _visibility;
            }
            set { _visibility = value; }
        }

        #region Getters / Setters
        public string NameUI
        {
            get
            {
                if (Visibility != System.Windows.Visibility.Visible)
                    return "";
                else
                    return Name;
            }
        }
        public bool IsFocusable
        {
            get
            {
                return Visibility == System.Windows.Visibility.Visible;
            }
        }
        #endregion

        #region Interfaces Implementation

        public bool Equals(TagUI other)
        {
            // Two tags with the same name are equal whatever their Id; a null argument throws.
            return Name == other.Name;
        }

        private System.Windows.Visibility inAllFile;
        public System.Windows.Visibility InAllFile
        {
            get { return inAllFile; }
            set { inAllFile = value; }
        }

        private System.Windows.Visibility inAllDir;
        public System.Windows.Visibility InAllDir
        {
            get { return inAllDir; }
            set { inAllDir = value; }
        }

        
        #endregion
    }
}
