namespace DocExchange.ComClient
{
    /// <summary>
    /// Состояние документа; числа совпадают с DocExchange.Common.DataTypes.DocumentStatus
    /// </summary>
    public enum DocExchangeState
    {
        Draft = 0,
        Sended = 1,
        Processed = 2
    }

    /// <summary>
    /// Формат данных документа; числа совпадают с DocExchange.DataContracts.NetDocumentFormat
    /// </summary>
    public enum NetDocumentFormat
    {
        Doc7,
        Doc25,
        Doc27
    }
}
