/*
 * Narrows a raw integer to a status a sender may set.
 */
namespace DocExchange.Common.DataTypes
{
    public class DocumentStatusConverter
    {
        public static DocumentStatus ValidateAndConvertForSender(int value)
        {
            // should return document status which can be sent by sender
            switch (value)
            {
                case (int)DocumentStatus.NotSended:
                case (int)DocumentStatus.Sended:
                case (int)DocumentStatus.ReSended: 
                case (int)DocumentStatus.Canceled:
                    return (DocumentStatus)value;
                // Anything else, such as Processed (2), Shipped (7) or an unknown 42, becomes
                // NotSended instead of throwing.
                default:
                    return DocumentStatus.NotSended;
            }
        }
    }
}
