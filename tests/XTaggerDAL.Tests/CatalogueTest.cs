using System;
using System.IO;
using Xunit;
using XTagger.DAL;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace XTagger.DAL.Tests
{
    /// <summary>
    /// Each test runs on a new data file of its own, in a temp folder that also holds its files.
    /// </summary>
    public abstract class CatalogueTest : IDisposable
    {
        protected readonly string Folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        protected CatalogueTest()
        {
            Directory.CreateDirectory(Folder);
            DataAccess.DataFileName = Path.Combine(Folder, "xtagger.s3db");
            Manager.Instance.UpdateTags();
        }

        protected string CreateFile(params string[] parts)
        {
            string path = Path.Combine(Folder, Path.Combine(parts));
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, path);
            return path;
        }

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }
    }
}
