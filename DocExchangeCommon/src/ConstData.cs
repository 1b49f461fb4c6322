/*
 * Holds one fixed organization identifier as a shared read-only Guid.
 */
using System;

namespace DocExchange.Common
{
    public class ConstData
    {
        public static readonly Guid PublicPriceOrgId = new Guid("3b482409-d5e5-400a-a57b-60b1fc619399");
    }
}
