// Stand-in for the Windows shell library: a virtual folder. Only a path exists here, so none is
// ever made; the parts test for the type.
namespace Microsoft.WindowsAPICodePack.Shell
{
    public class ShellNonFileSystemFolder : ShellFolder
    {
        private ShellNonFileSystemFolder() : base(null)
        {
        }
    }
}
