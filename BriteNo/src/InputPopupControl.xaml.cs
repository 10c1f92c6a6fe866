using System.Windows.Controls;
using BriteNo.Digitool;

namespace BriteNo
{
    public partial class InputPopupControl : UserControl
    {
        /// <summary>
        /// The processing chain of one channel side; its DataContext is the AudioProcessingIOPopup,
        /// whose filter model gets the size of the response drawn here.
        /// </summary>
        public InputPopupControl()
        {
            InitializeComponent();
            DataContextChanged += delegate
            {
                var popup = DataContext as AudioProcessingIOPopup;
                if (popup != null)
                {
                    popup.FilterModel.Width = 600;
                    popup.FilterModel.Height = 200;
                }
            };
        }
    }
}
