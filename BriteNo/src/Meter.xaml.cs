/*
 * Code-behind for the Meter user control; it only loads its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace BriteNo
{
    public partial class Meter : UserControl
    {
        public Meter()
        {
            InitializeComponent();
        }
       
    }
}
