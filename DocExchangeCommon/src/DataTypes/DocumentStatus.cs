/*
 * Defines document status codes 0 to 8, each with a DescriptionAttribute display label that
 * EnumHelper.GetDescription returns in place of the member name.
 */
using System.ComponentModel;

namespace DocExchange.Common.DataTypes
{
        /// <summary>
        /// Numbers are explicit, so they stay fixed if members are reordered.
        /// </summary>
        public enum DocumentStatus
        {
            [Description("Не отправлен")]
            NotSended = 0,
            [Description("Отправлен получателю")]
            Sended = 1,
            [Description("Загружен получателем")]
            Processed = 2,
            [Description("Отправлен повторно")]
            ReSended = 3,
            [Description("Ошибка")]
            Error = 4,
            [Description("Отменен")]
            Canceled = 5,
            [Description("В работе")]
            InPack = 6,
            [Description("Отгружен")]
            Shipped = 7,
            [Description("В архиве")]
            Archivated = 8
        }
}
