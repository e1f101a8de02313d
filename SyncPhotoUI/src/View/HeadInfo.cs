/*
 * Holds one name string in a read-write property backed by a private field, which stays null until
 * it is set.
 */
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Effects;
using System.Windows.Controls;
using SyncPhotoUI.Controls;
using SPIO = System.IO;
using SyncPhotoUI.Utilities;
using System.Windows.Threading;
namespace SyncPhotoUI.View
{
    public class HeadInfo
    {
        private string _name;

        public string Name
        {
            set { _name = value; }
            get { return _name; }
        }
    }
}
