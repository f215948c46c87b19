/*
 * Modal editor for a tree's parameters. It lists every option type, and its OK button closes it
 * only while no field anywhere in its visual tree shows a validation error.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using RealOptionsTool.Model;

namespace RealOptionsTool
{
    public partial class ParametersWindow : Window
    {
        internal ParametersWindow(RealOptionParameters parameters)
        {
            InitializeComponent();
            optionType.ItemsSource = Enum.GetValues(typeof(OptionTypes));
            DataContext = parameters;
        }

        /// <summary>
        /// True while any field in the window shows a validation error.
        /// </summary>
        internal static bool HasValidationErrors(DependencyObject parent)
        {
            // Checks the element itself first, then recurses depth-first through each visual
            // child; Any stops at the first error it finds.
            return Validation.GetHasError(parent) || Enumerable.Range(0, VisualTreeHelper.GetChildrenCount(parent))
                .Any(i => HasValidationErrors(VisualTreeHelper.GetChild(parent, i)));
        }

        void OnOk(object sender, RoutedEventArgs e)
        {
            if (!HasValidationErrors(this))
                DialogResult = true;
        }
    }
}
