/*
 * Declares an empty class whose constructor does nothing.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace X_Search
{
    public class LocalInstaller
    {
        public LocalInstaller()
        {

        }
    }
}
