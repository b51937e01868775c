// Stand-in for the Windows shell library: the properties of a shell item.
namespace Microsoft.WindowsAPICodePack.Shell.PropertySystem
{
    public class ShellProperties
    {
        internal ShellProperties(ShellObject shellObject)
        {
            System = new SystemProperties(shellObject);
        }

        public SystemProperties System { get; private set; }
    }
}
