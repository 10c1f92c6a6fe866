using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace BriteNo
{
    public partial class CrossoverPopup : UserControl
    {
        public CrossoverPopup()
        {
            // Loads the layout defined in the matching XAML.
            InitializeComponent();
        }

     
    }
}
