/*
 * Gives each channel's input and output processing popup its own tool window. The windows are made
 * once, when the data context arrives, and then shown or hidden as the popup's DisplayPanel
 * changes instead of being closed. When an output in a crossover is shown, the crossover data is
 * rebuilt and the crossover view replaces the normal view in the same window.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.ComponentModel;

namespace BriteNo.Digitool
{
    public partial class IOMatrix : UserControl
    {
        /// <summary>
        /// Maps each popup to its single window, so a popup never gets a second window.
        /// </summary>
        private Dictionary<AudioProcessingIOPopup, Window> _windows = new Dictionary<AudioProcessingIOPopup, Window>();

        public IOMatrix()
        {
            // Outside design mode the control registers itself as Holder on the shared data model
            // before its XAML loads.
            if (!System.ComponentModel.DesignerProperties.GetIsInDesignMode(new System.Windows.DependencyObject()))
            {
                var ddmodel = Caliburn.Micro.IoC.GetInstance(null, "DigitoolsControlsDataModel");
                if (ddmodel != null)
                {
                    (ddmodel as DigitoolsControlsDataModel).Holder = this;
                }
            }
            
            InitializeComponent();

            DataContextChanged += new DependencyPropertyChangedEventHandler(IOMatrix_DataContextChanged);
        }

        private void createCrossoverWindow()
        {
            Window w = new Window();
            w.Owner = NApp.Get().MainWindow;
            w.Background = Brushes.Black;
            w.ShowInTaskbar = false;
            w.ResizeMode = ResizeMode.NoResize;
            ContentPresenter cp = new ContentPresenter();           
        }

        /// <summary>
        /// Does nothing for a popup that already has a window. The title binding has no source, so
        /// it follows Label through the window's DataContext, which is the popup.
        /// </summary>
        private void createWindow(AudioProcessingIOPopup popup)
        {
            if (_windows.ContainsKey(popup))
                return;
            popup.PropertyChanged += displayPanelChanged;
            double availableWidth=SystemParameters.PrimaryScreenWidth-50;
            Window w = new Window();
            w.Closing += w_Closing;
            w.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            w.Owner = NApp.Get().MainWindow;
            w.MaxWidth = availableWidth;


            Binding a = new Binding();
            a.Path = new PropertyPath("Label");
            a.Mode = BindingMode.OneWay;
            w.PreviewKeyDown += w_PreviewKeyDown;
            
            w.SetBinding(Window.TitleProperty, a);
            w.DataContext = popup;
            w.SizeToContent = SizeToContent.WidthAndHeight;
            w.WindowStyle = WindowStyle.ToolWindow;
            w.Background = Brushes.Black;
            w.ShowInTaskbar = false;
            w.ResizeMode = ResizeMode.NoResize;
            ContentControl cp = new ContentControl();
            w.Content=cp;

            (w.Content as ContentControl).Content = popup.NormalPopupControl;

            w.Closing += w_Closing;
            _windows.Add(popup,w);
        }

        /// <summary>
        /// Responds only to DisplayPanel changes from a popup that has a window. For a crossover
        /// output, BuildCrossoverData runs before the content is swapped, so the view opens on the
        /// current graph and colours.
        /// </summary>
        void displayPanelChanged(object sender, PropertyChangedEventArgs e)
        {
            AudioProcessingIOPopup apiop = sender as AudioProcessingIOPopup;
            if (apiop == null)
                return;
            if (e.PropertyName != "DisplayPanel")
                return;
            Window outputWindow;
            if (_windows.TryGetValue(apiop, out outputWindow))
            {
                if (apiop.DisplayPanel)
                {
                    if (apiop.isOutput() && apiop.owner.InCrossover)
                    {
                        apiop.BuildCrossoverData();
                        (outputWindow.Content as ContentControl).Content = apiop.CrossoverPopupControl;
                    }
                    else
                    {
                        (outputWindow.Content as ContentControl).Content = apiop.NormalPopupControl;
                    }
                    outputWindow.Show();
                }
                else
                {
                    outputWindow.Hide();
                }
            }
        }

        /// <summary>
        /// The button's Tag must hold the CopyPasteClass to paste into.
        /// </summary>
        void Paste_Click(object sender, RoutedEventArgs e)
        {
            ((sender as Button).Tag as CopyPasteClass).Paste();
        }

        /// <summary>
        /// Marks Tab and Space as handled in the tunnelling preview, so controls inside the popup
        /// window never receive them.
        /// </summary>
        void w_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Tab || e.Key == Key.Space)
                e.Handled = true;
        }

        /// <summary>
        /// Cancels the close and hides the window, so the same window can be shown again later.
        /// Clearing DisplayPanel first keeps the popup state in step, and it also reaches
        /// displayPanelChanged.
        /// </summary>
        void w_Closing(object sender, CancelEventArgs e)
        {
            Window window = sender as Window;
            AudioProcessingIOPopup outputBlock = window.DataContext as AudioProcessingIOPopup;
            if (outputBlock != null)
            {
                outputBlock.DisplayPanel = false;
            }
            window.Hide();
            e.Cancel = true;
        }

        
        
        
        /// <summary>
        /// Only a DigitoolsControlsDataModel context makes windows; the ContainsKey guard in
        /// createWindow skips any popup that already has one.
        /// </summary>
        private void IOMatrix_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            DigitoolsControlsDataModel dcontext = DataContext as DigitoolsControlsDataModel;
            if (dcontext == null)
                return;

            foreach(var chan in dcontext.Chans8)
            {

                createWindow(chan.InputProcessingPopup);
                createWindow(chan.OutputProcessingPopup);
            }
            foreach(var chan in dcontext.Chans16)
            {
                createWindow(chan.InputProcessingPopup);
                createWindow(chan.OutputProcessingPopup);
            }
            
        }
        
    }
}
