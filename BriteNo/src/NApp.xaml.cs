using System.Windows;
using Caliburn.Micro;
using DigitoolInterface;
using BriteNo.Digitool;

namespace BriteNo
{
    public partial class NApp : Application
    {
        DigitoolHardwareManager manager;

        public static NApp Get()
        {
            return Current as NApp;
        }

        /// <summary>
        /// Joins the hardware manager to the models. The window is shown before it gets its
        /// DataContext, because the IOMatrix then makes popup windows owned by it.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            manager = new DigitoolHardwareManager();
            var model = new DigitoolsControlsDataModel(manager);

            var container = new SimpleContainer();
            container.RegisterInstance(typeof(DigitoolsControlsDataModel), "DigitoolsControlsDataModel", model);
            container.RegisterInstance(typeof(ICommandSender), "CommandSender", model);
            IoC.GetInstance = container.GetInstance;
            model.MakeSubModels();

            var window = new MainWindow();
            window.Show();
            window.DataContext = model;

            if (!manager.start())
            {
                MessageBox.Show("Another copy of the program is using the units.", "BriteNo", MessageBoxButton.OK);
                Shutdown();
            }
        }

        /// <summary>
        /// The manager's worker is a foreground thread and would keep the process alive.
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
        {
            manager.SignalStopThread();
            base.OnExit(e);
        }
    }
}
