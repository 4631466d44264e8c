/*
 * Plain data holder for one barcode row, tied to an article's OutID.
 */
using System;

namespace NewLandPriceChecker.Classes.Objects
{
    public class Barcode
    {
        public string ArtBarcode;
        public string Measure;
        public Double Qty;
        public string ArtOutID;
    }
}
