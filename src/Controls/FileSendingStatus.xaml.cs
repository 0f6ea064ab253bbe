/*
 * Code-behind for a user control that only loads its XAML layout and adds no logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace FileExchangeService2015.Controls
{
    /// <summary>
    /// Interaction logic for FileSendingStatus.xaml
    /// </summary>
    public partial class FileSendingStatus : UserControl
    {
        public FileSendingStatus()
        {
            InitializeComponent();
        }
    }
}
