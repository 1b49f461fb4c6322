/*
 * Holds a document line's nomenclature and unit, and named property values that serialize both as
 * a data contract and through [Serializable]. NomenclaturePropertys keeps the values in insertion
 * order and can return them as a plain array or wrapped in an ArrayWraper.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using DocExchange.ComClient.Core;

namespace DocExchange.ComClient.Documents
{
    /// <summary>
    /// Строка документа: номенклатура и единица измерения
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class ExchangeDocumentLine
    {
        public Nomenclature Nomenclature { get; set; }
        public Unit Unit { get; set; }
    }

    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class Unit
    {
        public string Name { get; set; }
    }

    [Serializable]
    [DataContract]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class NomenclatureProperty
    {
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string Value { get; set; }
    }

    /// <summary>
    /// Свойства номенклатуры
    /// </summary>
    [Serializable]
    [DataContract]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class NomenclaturePropertys
    {
        [DataMember]
        public List<NomenclatureProperty> Values { get; set; } = new List<NomenclatureProperty>();

        /// <summary>
        /// A name that is already present is added again as a separate entry.
        /// </summary>
        public void AddValue(string name, string value)
        {
            Values.Add(new NomenclatureProperty { Name = name, Value = value });
        }

        public NomenclatureProperty[] GetData()
        {
            // ToArray makes a snapshot, so AddValue calls made later don't change an array already
            // returned.
            return Values.ToArray();
        }

        public ArrayWraper GetData7()
        {
            return ArrayWraper.FromArray(GetData());
        }
    }
}
