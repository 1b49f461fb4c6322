using System;

namespace HeadLine.SharpComponent
{
    /// <summary>
    /// Базовый класс COM-компонента: освобождение ресурсов через Dispose(bool)
    /// </summary>
    public class Main : IDisposable
    {
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
