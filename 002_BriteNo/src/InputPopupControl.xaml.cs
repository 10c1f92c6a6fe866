using System.Windows.Controls;

namespace BriteNo
{
    public partial class InputPopupControl : UserControl
    {
        /// <summary>
        /// The processing chain of one channel side; its DataContext is the AudioProcessingIOPopup.
        /// </summary>
        public InputPopupControl()
        {
            InitializeComponent();
        }
    }
}
