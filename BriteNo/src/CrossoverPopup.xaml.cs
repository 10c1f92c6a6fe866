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
            // IOMatrix places this control once the group's graph is built; it gets the size of
            // the response drawn here.
            DataContextChanged += delegate
            {
                var popup = DataContext as BriteNo.Digitool.AudioProcessingIOPopup;
                if (popup != null && popup.crossoverGroup.Graph != null)
                {
                    popup.crossoverGroup.Graph.Width = 600;
                    popup.crossoverGroup.Graph.Height = 200;
                }
            };
        }

     
    }
}
