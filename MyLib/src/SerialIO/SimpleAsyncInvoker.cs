using System;

namespace MyLib.SerialIO
{
    /// <summary>
    /// Предоставляет простую реализацию <see cref="AsyncInvoker"/>, вызывающую переданный им
    /// метод напрямую через <see cref="Delegate.DynamicInvoke"/>.
    /// </summary>
    public static class SimpleAsyncInvoker
    {
        /// <summary>
        /// Вызывает переданный метод напрямую через <see cref="Delegate.DynamicInvoke"/>.
        /// </summary>
        /// <param name="method">Описывает метод, который должен быть вызван.</param>
        /// <param name="args">Передаваемые методу аргументы.</param>
        public static void Invoke(Delegate method, params object[] args)
        {
            // Calls the method synchronously on the calling thread, so Received and Sended
            // handlers run on the serial event thread and block it.
            method.DynamicInvoke(args);
        }
    }
}
