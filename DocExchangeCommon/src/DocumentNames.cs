/*
 * Groups document type names as string constants, each spelled exactly like its field name.
 */
namespace DocExchange.Common
{
    public class DocumentNames
    {
        public const string PriceListWeb = "PriceListWeb";
        public const string PriceList = "PriceList";
        public const string SaleOrder = "SaleOrder";
        public const string SaleDocument = "SaleDocument";
        public const string SaleInvoice = "SaleInvoice";
    }
}
