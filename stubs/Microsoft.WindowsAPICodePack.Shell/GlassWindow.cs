// Stand-in for the Windows shell library: a plain WPF window. There is no glass here, so
// composition is never enabled and the glass calls have nothing to change.
using System.Windows;

namespace Microsoft.WindowsAPICodePack.Shell
{
    public class GlassWindow : Window
    {
        public static bool AeroGlassCompositionEnabled
        {
            get { return false; }
        }

        public void SetAeroGlassTransparency()
        {
        }

        public void ExcludeElementFromAeroGlass(FrameworkElement element)
        {
        }
    }
}
