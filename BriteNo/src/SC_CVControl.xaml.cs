/*
 * Code-behind for a WPF user control; its constructor only loads the XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace BriteNo
{
    public partial class SC_CVControl : UserControl
    {
        #region Init

        public SC_CVControl()
        {
            InitializeComponent();
        }
        #endregion
    }
}
