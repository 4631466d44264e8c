/*
 * Plain data holder for one article row, with an optional barcode.
 */
namespace NewLandPriceChecker.Classes.Objects
{
    public class Art
    {
        public int ID;
        public string OutID;
        public string Name;
        public double Price;

        public Barcode Barcode;
    }
}
