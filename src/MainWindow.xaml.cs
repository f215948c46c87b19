/*
 * Main window that builds its view model and hands it four dialogs: a modal parameters editor that
 * reports whether OK was pressed, a modal converter, and save and open file pickers.
 */
using System.Windows;
using Microsoft.Win32;
using RealOptionsTool.ViewModel;

namespace RealOptionsTool
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            DataContext = new MainWindowViewModel
            {
                AskParameters = parameters => new ParametersWindow(parameters) { Owner = this }.ShowDialog() == true,
                ShowConverter = converter => new ConverterWindow(converter) { Owner = this }.ShowDialog(),
                AskSaveFile = filter => AskFile(new SaveFileDialog { Filter = filter }),
                AskOpenFile = filter => AskFile(new OpenFileDialog { Filter = filter })
            };
        }

        string AskFile(FileDialog dialog)
        {
            // A cancelled or closed picker gives null, which the callers take as no file chosen.
            return dialog.ShowDialog(this) == true ? dialog.FileName : null;
        }
    }
}
