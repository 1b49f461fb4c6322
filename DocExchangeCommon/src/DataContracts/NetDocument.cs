/*
 * Defines the data contracts exchanged with the service: NetDocument carries a document in
 * transit, with Data encoded according to Format and signed in Sign, DocStateLocal reports a
 * document's state and hash by id, and LoginResult returns the caller's organization.
 */
using System;
using System.Runtime.Serialization;

namespace DocExchange.DataContracts
{
    /// <summary>
    /// Member order gives Doc7 = 0, Doc25 = 1 and Doc27 = 2, and the client converts its own
    /// NetDocumentFormat to this one by number, so the order must stay the same in both.
    /// </summary>
    public enum NetDocumentFormat
    {
        Doc7,
        Doc25,
        Doc27
    }

    /// <summary>
    /// Документ в том виде, в котором он передается через сервис
    /// </summary>
    [DataContract]
    public class NetDocument
    {
        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public string ClientId { get; set; }

        [DataMember]
        public string Data { get; set; }

        [DataMember]
        public DateTime DateStamp { get; set; }

        [DataMember]
        public string DocType { get; set; }

        [DataMember]
        public string TakerParentDocId { get; set; }

        [DataMember]
        public string SenderParentDocId { get; set; }

        [DataMember]
        public int Status { get; set; }

        [DataMember]
        public string HashCode { get; set; }

        [DataMember]
        public string Number { get; set; }

        [DataMember]
        public NetDocumentFormat Format { get; set; }

        [DataMember]
        public OrganizationAddress From { get; set; }

        [DataMember]
        public OrganizationAddress To { get; set; }

        [DataMember]
        public string Sign { get; set; }
    }

    [DataContract]
    public class DocStateLocal
    {
        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public int State { get; set; }

        [DataMember]
        public string HashCode { get; set; }
    }

    [DataContract]
    public class LoginResult
    {
        /// <summary>
        /// Организация учетной записи
        /// </summary>
        [DataMember]
        public OrganizationAddress Organization { get; set; }
    }
}
