/*
 * Dialog over a converter's editable rows. OK does nothing while any field in the window shows a
 * validation error; otherwise it raises the converter's confirmation and closes with a true
 * result.
 */
using System.Windows;
using RealOptionsTool.ViewModel;

namespace RealOptionsTool
{
    public partial class ConverterWindow : Window
    {
        readonly ConverterViewModel converter;

        internal ConverterWindow(ConverterViewModel converter)
        {
            InitializeComponent();
            this.converter = converter;
            DataContext = converter;
        }

        void OnOk(object sender, RoutedEventArgs e)
        {
            if (ParametersWindow.HasValidationErrors(this))
                return;
            converter.Confirm();
            DialogResult = true;
        }
    }
}
