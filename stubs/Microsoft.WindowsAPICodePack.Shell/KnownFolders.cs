// Stand-in for the Windows shell library: the known folders are the user's folders.
using System;
using System.IO;
using System.Linq;

namespace Microsoft.WindowsAPICodePack.Shell
{
    public static class KnownFolders
    {
        public static ShellObject UsersFiles
        {
            get { return ShellObject.FromParsingName(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile)); }
        }

        /// <summary>
        /// The user's documents, pictures, music and videos.
        /// </summary>
        public static ShellLibrary Libraries
        {
            get
            {
                Environment.SpecialFolder[] folders = { Environment.SpecialFolder.MyDocuments, Environment.SpecialFolder.MyPictures, Environment.SpecialFolder.MyMusic, Environment.SpecialFolder.MyVideos };
                return new ShellLibrary("Libraries", folders.Select(Environment.GetFolderPath).Where(Directory.Exists));
            }
        }

        public static ShellObject Desktop
        {
            get { return ShellObject.FromParsingName(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory)); }
        }
    }
}
