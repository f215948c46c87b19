using System;
using System.Collections.Generic;
using System.Linq;
using RealOptionsTool.Extensions;
using RealOptionsTool.Model;

namespace RealOptionsTool.ViewModel
{
    /// <summary>
    /// Editable copies of a converter's rows, from +Range down to -Range. Confirm raises Converted;
    /// without it the converter stays as it was.
    /// </summary>
    class ConverterViewModel
    {
        public ConverterViewModel(PriceToChargesConverter converter)
        {
            Converter = converter;
            Rows = Enumerable.Range(-converter.Range, 2 * converter.Range + 1).Reverse()
                .Select(level => converter[level])
                .Select(row => new PriceToCharges(row.Level, row.Price, row.Cloud, row.Annuity)).ToList();
        }

        public event EventHandler<ConversionEventArgs> Converted;

        public PriceToChargesConverter Converter { get; }
        public List<PriceToCharges> Rows { get; }

        public void Confirm()
        {
            Converted?.Invoke(this, new ConversionEventArgs(this));
        }
    }
}
