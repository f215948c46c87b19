/*
 * Event data that hands a ConverterViewModel to subscribers; the reference cannot be replaced
 * after construction.
 */
using System;
using RealOptionsTool.ViewModel;

namespace RealOptionsTool.Extensions
{
    class ConversionEventArgs : EventArgs
    {
        public ConversionEventArgs(ConverterViewModel cvm)
        {
            Converter = cvm;
        }
        public ConverterViewModel Converter { get; }
    }
}
