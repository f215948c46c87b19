/*
 * Names the kinds of report. The five single kinds line up with Node's price, inner, real option,
 * converted inner and converted option values, and a complete report is offered alongside them.
 */
using System.Windows;
using RealOptionsTool.Extensions;
using System.Windows.Controls;
using RealOptionsTool.Model;
using System.Runtime.CompilerServices;
using System.Windows.Media.Effects;
using System.Printing;
using System.Windows.Xps.Serialization;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using System.Windows.Documents.Serialization;
using ClosedXML.Excel;

namespace RealOptionsTool.Reporting
{
    public enum TypeOfReport
    {
        CurrentPriceOnly,
        InnerValueOnly,
        RealOptionValueOnly,
        ConvertedInnerValueOnly,
        ConvertedOptionValueOnly,
        CompleteReport
    };
}
