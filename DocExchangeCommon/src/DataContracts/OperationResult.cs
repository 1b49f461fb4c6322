using System.Runtime.Serialization;
using DocExchange.Common;

namespace DocExchange.DataContracts
{
    /// <summary>
    /// Ответ сервиса: успешность вызова и комментарий
    /// </summary>
    [DataContract]
    public class OperationResult
    {
        [DataMember]
        public bool Success { get; set; }

        [DataMember]
        public string Comment { get; set; }

        /// <summary>
        /// Бросает исключение с комментарием, если вызов не удался
        /// </summary>
        public void Thrown()
        {
            if (!Success)
                throw new DocExchangeException(Comment);
        }
    }
}
