using System;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Runtime.InteropServices;

namespace DocExchange.ComClient.Documents
{
    [Serializable]
    [ClassInterfaceAttribute(ClassInterfaceType.AutoDual)]
    [DataContract]
    [ComVisible(true)]
    public class Nomenclature
    {
        string name;
        [DataMember]
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }
        string id;
        [DataMember]
        public string Id
        {
            get
            {
                return id;
            }
            set
            {
                id = value;
            }
        }
        string code;
        [DataMember]
        public string Code
        {
            get
            {
                return code;
            }
            set
            {
                code = value;
            }
        }
        string barcodes;
        [DataMember]
        public string Barcodes
        {
            get
            {
                return barcodes;
            }
            set
            {
                barcodes = value;
            }
        }
        string path;
        [DataMember]
        public string Path
        {
            get
            {
                return path;
            }
            set
            {
                path = value;
            }
        }
        NomenclaturePropertys propertys;
       [DataMember]
        public NomenclaturePropertys Propertys
        {
            get
            {
                return propertys;
            }
            set
            {
                propertys = value;
            }
        }
        /// <summary>
        /// The collection is created lazily, so Propertys stays null, and is serialized as null,
        /// until the first property is added.
        /// </summary>
        public void AddProperty(string name,string value)
        {
            if (Propertys == null)
                Propertys = new NomenclaturePropertys();
            Propertys.AddValue(name, value);
        }
        /// <summary>
        /// With no collection this returns a new empty array, so callers can iterate without a null
        /// check.
        /// </summary>
        public NomenclatureProperty[] GetPropertys()
        {
            if (Propertys != null)
                return Propertys.GetData();
            return new NomenclatureProperty[] { };
        }
        /// <summary>
        /// Mirrors GetPropertys but returns the ArrayWraper form, giving an empty new wrapper when
        /// no properties exist.
        /// </summary>
        public Core.ArrayWraper GetPropertys7()
        {
            if (Propertys != null)
                return Propertys.GetData7();
            return new Core.ArrayWraper();
        }

        /// <summary>
        /// Joins id, name and code with single spaces, so id "5", name "Bolt" and code "B1" give "5
        /// Bolt B1". A null field becomes an empty string, which leaves a doubled space.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} {1} {2}", id, name, code);
        }
    }
}
