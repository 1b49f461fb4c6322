using System.Runtime.InteropServices;

namespace DocExchange.ComClient.Core
{
    /// <summary>
    /// Аналог номенклатуры: позиция контрагента и соответствующая ей локальная
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class NomenclatureAnalog
    {
        public string INN { get; set; }
        public string IdRemoute { get; set; }
        public string IdLocal { get; set; }
        public string UnitNameRemoute { get; set; }
        public string UnitNameLocal { get; set; }
        public string NameRemoute { get; set; }
    }

    /// <summary>
    /// Аналог контрагента: удаленный адрес и соответствующий ему локальный
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class ConterpartAnalog
    {
        public string INNLocal { get; set; }
        public string NameLocal { get; set; }
        public string INNRemoute { get; set; }
        public string NameRemoute { get; set; }
    }
}
