/*
 * Holds an organization's INN and name, which ToString joins with " | " and FromURL splits again.
 */
using System.Runtime.Serialization;

namespace DocExchange.DataContracts
{
    /// <summary>
    /// Адрес организации: ИНН и наименование. Строковая форма "INN | Name".
    /// </summary>
    [DataContract]
    public class OrganizationAddress
    {
        const string Separator = " | ";

        [DataMember]
        public string INN { get; set; }

        [DataMember]
        public string Name { get; set; }

        public override string ToString()
        {
            return INN + Separator + Name;
        }

        public static OrganizationAddress FromURL(string url)
        {
            // Splits only at the first '|': "7701 | A | B" gives INN "7701" and name "A | B", and
            // a string with no '|' gives an empty name.
            var parts = url.Split(new[] { '|' }, 2);
            return new OrganizationAddress
            {
                INN = parts[0].Trim(),
                Name = parts.Length > 1 ? parts[1].Trim() : string.Empty
            };
        }
    }
}
