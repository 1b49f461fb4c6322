/*
 * Defines the exchange document types as one base class and five derived types. The XmlInclude
 * attributes let XmlSerializer write and read every derived type through BaseDocument, so a
 * document read back as BaseDocument returns as its concrete class. The sender field links a
 * document to the client that created it and is left out of the XML. GetHash hashes the serialized
 * XML, so a change to any serialized property changes the hash.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using DocExchange.Common;
using DocExchange.DataContracts;

namespace DocExchange.ComClient.Documents
{
    /// <summary>
    /// Документ обмена. Тип документа (DocType) - имя его класса.
    /// </summary>
    [XmlInclude(typeof(SaleDocument))]
    [XmlInclude(typeof(SaleInvoice))]
    [XmlInclude(typeof(SaleOrder))]
    [XmlInclude(typeof(PriceList))]
    [XmlInclude(typeof(PriceListWeb))]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class BaseDocument
    {
        [XmlIgnore]
        public DocExchangeClient sender;

        /// <summary>
        /// XmlSerializer needs this parameterless constructor; documents it creates have a null
        /// sender.
        /// </summary>
        public BaseDocument()
        {
        }

        public BaseDocument(DocExchangeClient sender)
        {
            this.sender = sender;
        }

        public string Id { get; set; }
        public DateTime Date { get; set; }
        public string Number { get; set; }
        public OrganizationAddress From { get; set; }
        public OrganizationAddress To { get; set; }
        public string TakerParentDocId { get; set; }
        public string SenderParentDocId { get; set; }

        /// <summary>
        /// Хэш содержимого документа
        /// </summary>
        public string GetHash()
        {
            return MD5Utils.GetHash(SerializeUtils.ObjectToXml(this));
        }
    }

    public class SaleDocument : BaseDocument
    {
        public SaleDocument() { }
        public SaleDocument(DocExchangeClient sender) : base(sender) { }
    }

    public class SaleInvoice : BaseDocument
    {
        public SaleInvoice() { }
        public SaleInvoice(DocExchangeClient sender) : base(sender) { }
    }

    public class SaleOrder : BaseDocument
    {
        public SaleOrder() { }
        public SaleOrder(DocExchangeClient sender) : base(sender) { }
    }

    /// <summary>
    /// Only PriceList and PriceListWeb carry lines, and Products starts as an empty list rather
    /// than null.
    /// </summary>
    public class PriceList : BaseDocument
    {
        public PriceList() { }
        public PriceList(DocExchangeClient sender) : base(sender) { }

        /// <summary>
        /// Строки прайс-листа
        /// </summary>
        public List<ExchangeDocumentLine> Products { get; set; } = new List<ExchangeDocumentLine>();
    }

    /// <summary>
    /// Публичный прайс-лист, передается без шифрования
    /// </summary>
    public class PriceListWeb : PriceList
    {
        public PriceListWeb() { }
        public PriceListWeb(DocExchangeClient sender) : base(sender) { }
    }
}
