// Stand-in for the Windows shell library: the known folders are the user's folders.
using System;

namespace Microsoft.WindowsAPICodePack.Shell
{
    public static class KnownFolders
    {
        public static ShellObject UsersFiles
        {
            get { return ShellObject.FromParsingName(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile)); }
        }

        public static ShellObject Desktop
        {
            get { return ShellObject.FromParsingName(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory)); }
        }
    }
}
