/*
 * Code-behind for a user control whose layout lives entirely in its XAML; the constructor only
 * loads that markup.
 */
using ActivateSoftware.Logger;
using System.Windows;
using System.Windows.Controls;

namespace ActivateSoftware.Components
{
    /// <summary>
    /// Interaction logic for ListBox.xaml
    /// </summary>
    public partial class ListBox : UserControl
    {
        public ListBox()
        {
            InitializeComponent();
        }
    }
}
