using System;
using System.Runtime.InteropServices;

namespace DocExchange.ComClient.Core
{
    /// <summary>
    /// Обертка массива для COM-клиентов, которые не принимают массивы .NET
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class ArrayWraper
    {
        Array data = new object[0];

        public static ArrayWraper FromArray(Array array)
        {
            return new ArrayWraper { data = array ?? new object[0] };
        }

        /// <summary>
        /// Количество элементов
        /// </summary>
        public int Count
        {
            get { return data.Length; }
        }

        /// <summary>
        /// Элемент по индексу (с нуля)
        /// </summary>
        public object Item(int index)
        {
            return data.GetValue(index);
        }
    }

    /// <summary>
    /// Список идентификаторов документов, заполняемый COM-клиентом
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class GuidArray
    {
        public System.Collections.Generic.List<string> Data = new System.Collections.Generic.List<string>();

        public void Add(string id)
        {
            Data.Add(id);
        }
    }
}
