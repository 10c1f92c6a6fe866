/*
 * Hosts the XAML layout for a knob's popup text; it only loads that layout.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace BriteNo
{
    public partial class KnobPopupText : UserControl
    {
        public KnobPopupText()
        {
            InitializeComponent();
        }
        
    }
}
