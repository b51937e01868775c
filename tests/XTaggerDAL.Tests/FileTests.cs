/*
 * Tests the catalogue's file records through the Manager singleton, each test on a fresh data file
 * with real files made by CatalogueTest. A record is fetched with TryGetFile or GetFile, given
 * tags or a new path, saved, then read back through the tag, path or folder lookups. The tests
 * cover tag search and associated tags, a stored file moved and renamed, a folder's auto tags,
 * names with apostrophes, and the null, empty and throwing results of bad input.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using XTagger.DAL;

namespace XTagger.DAL.Tests
{
    public class FileTests : CatalogueTest
    {
        /// <summary>
        /// Reuses the stored tag of that name when GetTag finds one, so a name already in the
        /// catalogue is not added as a second Tag object; it returns the record it saved.
        /// </summary>
        private FileMetaSystemInfo SaveTagged(string fullPath, params string[] tagNames)
        {
            FileMetaSystemInfo file = Manager.Instance.TryGetFile(fullPath);
            foreach (string name in tagNames)
                file.Tags.Add(Manager.Instance.GetTag(name) ?? new Tag(name, true));
            Manager.Instance.SaveFiles(new List<FileMetaSystemInfo> { file });
            return file;
        }

        [Fact]
        public void ImportedFilesAreFoundByAllTheirTagsWithTheirOtherTags()
        {
            string report = CreateFile("Docs", "Work", "report.txt");
            string notes = CreateFile("Docs", "notes.txt");
            List<FileMetaSystemInfo> imported = new List<FileMetaSystemInfo>();
            // Both files share these two Tag objects, so one SaveFiles call has to store each tag
            // once and link it to every file that holds it.
            Tag docs = new Tag("Docs", true);
            Tag work = new Tag("Work", true);
            foreach (string path in new[] { report, notes })
            {
                FileMetaSystemInfo file = Manager.Instance.TryGetFile(path);
                // The test expects a path not yet stored to come back with Id 0 and as a FileMeta,
                // though TryGetFile returns the base type.
                Assert.Equal(0, file.Id);
                Assert.IsType<FileMeta>(file);
                file.Tags.Add(docs);
                if (path == report)
                    file.Tags.Add(work);
                imported.Add(file);
            }
            Manager.Instance.SaveFiles(imported);

            // A search by both tags matches only files that carry every one: notes has Docs alone,
            // so only report comes back.
            List<FileMetaSystemInfo> found = Manager.Instance.GetFiles(new[] { docs, work });
            Assert.Equal(new[] { report }, found.Select(f => f.FullPath));

            // The tags linked to Work are the other tags on its files, here just Docs from report;
            // the UsageCount of 2 counts both files tagged Docs, not only the one that also has
            // Work.
            List<Tag> related = Manager.Instance.GetAssociatedTags(new[] { work });
            Assert.Equal(new[] { "Docs" }, related.Select(t => t.Name));
            Assert.Equal(2, related[0].UsageCount);
        }

        [Fact]
        public void StoredFileMovedAndSavedKeepsItsTags()
        {
            string path = CreateFile("a", "photo.jpg");
            SaveTagged(path, "Photos");

            FileMetaSystemInfo file = Manager.Instance.GetFile(path);
            file.Path = Path.Combine(Folder, "b");
            file.Save();

            string renamed = Path.Combine(Folder, "b", "picture.jpg");
            // Nothing moves on disk, so TryGetFile must find the stored record under its new
            // folder for its tags to survive the rename that follows.
            file = Manager.Instance.TryGetFile(Path.Combine(Folder, "b", "photo.jpg"));
            file.FullPath = renamed;
            file.Save(null);

            Assert.Null(Manager.Instance.GetFile(path));
            // The name-and-folder overload must find the record after both the move and the
            // rename.
            file = Manager.Instance.GetFile("picture.jpg", Path.Combine(Folder, "b"));
            Assert.Equal(new[] { "Photos" }, file.Tags.Select(t => t.Name));
        }

        [Fact]
        public void FolderAutoTagsComeBackFromItsPath()
        {
            string folder = Path.GetDirectoryName(CreateFile("Music", "song.mp3"));
            // The cast holds only because TryGetFile gives a DirectoryMeta for a folder path.
            DirectoryMeta dir = (DirectoryMeta)Manager.Instance.TryGetFile(folder);
            dir.AutoTags.Add(new Tag("Songs", false));
            dir.Save();

            // Saving the reloaded folder with its AutoTags untouched must keep them, which
            // getAutoTagsFromPath then reads back by the folder's path.
            dir = (DirectoryMeta)Manager.Instance.GetFile(folder);
            dir.Save();

            Assert.Equal(new[] { "Songs" }, Manager.Instance.getAutoTagsFromPath(folder).Select(t => t.Name));
        }

        [Fact]
        public void NamesWithAnApostropheAreStoredAsTheyAre()
        {
            // Apostrophes appear in the folder, the file and the tag name; each must come back
            // unchanged, and the folder lookup must find exactly the one file.
            string path = CreateFile("O'Neil", "O'Brien.txt");
            SaveTagged(path, "Rock'n'roll");

            FileMetaSystemInfo file = Manager.Instance.GetFile(path);
            Assert.Equal("O'Brien.txt", file.Name);
            Assert.Equal(new[] { "Rock'n'roll" }, file.Tags.Select(t => t.Name));
            Assert.Single(Manager.Instance.GetFilesByDirPath(Path.Combine(Folder, "O'Neil")));
        }

        [Fact]
        public void ErrorPathsTheCallersRelyOn()
        {
            // GetFiles gives null, not an empty list, for no tags, while GetAssociatedTags gives
            // an empty list; Assert.Throws needs exactly Exception, so a derived exception from
            // UpdateFile on the unsaved record would fail.
            Assert.Null(Manager.Instance.GetFiles(new Tag[0]));
            Assert.Empty(Manager.Instance.GetAssociatedTags(new Tag[0]));
            FileMetaSystemInfo unsaved = Manager.Instance.TryGetFile(CreateFile("new.txt"));
            Assert.Throws<Exception>(() => DataAccess.Instance.UpdateFile(unsaved));
        }
    }
}
