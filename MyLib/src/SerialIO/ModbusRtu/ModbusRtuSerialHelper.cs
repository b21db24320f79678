/*
 * Runs request/response exchanges with one device over a serial link. Transaction stamps the
 * helper's Address on the request and sends it through the base class with the timeout and repeat
 * count. Only a reply whose packet carries the same address is accepted. The outcome becomes
 * either the reply or a ModbusRtuSerialHelperException: no reply, a device error for this
 * function, or a reply of the wrong type. The three-argument overload turns any failure into null
 * when asked. Open starts the link with the default invoker and parsers, so both properties must
 * be set before it is called.
 */
using System;
using System.Collections.Generic;

namespace MyLib.SerialIO.ModbusRtu
{
    /// <summary>
    /// The exception thrown for every failed exchange; the message text is its only content.
    /// </summary>
    public class ModbusRtuSerialHelperException : Exception
    {
        public ModbusRtuSerialHelperException(string message)
            : base(message)
        { }
    }

    public class ModbusRtuSerialHelper : SerialHelper
    {
        #region Таблица сообщений ошибок

        /// <summary>
        /// Maps device exception codes 0x01 to 0x04 to text. It is filled once by the static
        /// constructor and only read afterwards.
        /// </summary>
        private static SortedList<byte, string> exceptionMessages;        

        static ModbusRtuSerialHelper()
        {
            exceptionMessages = new SortedList<byte, string>();
            exceptionMessages.Add(0x01, "недоступная функция");
            exceptionMessages.Add(0x02, "недоступный адрес данных");
            exceptionMessages.Add(0x03, "некорректные данные");
            exceptionMessages.Add(0x04, "фатальная ошибка");
        }

        #endregion

        #region Статические методы

        private static string TranslateExceptionCode(byte code)
        {
            string message;
            // Codes outside the table get a generic message rather than an exception.
            if (!exceptionMessages.TryGetValue(code, out message))
                message = "неизвестная ошибка";
            return message;
        }

        #endregion

        #region Методы

        /// <summary>
        /// Функция-транзакция, сочетающая в себе отправку запроса и получение и обработку ответа.
        /// </summary>
        /// <param name="request">Отправляемый запрос.</param>
        /// <param name="responseType">Тип ожидаемого ответа.</param>
        /// <returns>Полученный ответ.</returns>
        public ModbusRtuPacketBase Transaction(ModbusRtuPacketBase request, Type responseType)
        {
            // Отправка запроса и получение ответа.

            request.Address = this.Address;

            // The filter accepts only ModbusRtuPacketBase replies whose Address matches. A null
            // result is treated as no reply.
            BinaryPacket responseGeneric = this.Transaction(request,
                this.timeoutMilliseconds,
                p => p is ModbusRtuPacketBase && ((ModbusRtuPacketBase)p).Address == this.Address,
                repeatCount);

            // Обработка не отвечающего оборудования.

            if (responseGeneric == null)
                throw new ModbusRtuSerialHelperException("Нет ответа.");

            // Обработка ошибки ведомого.

            if (responseGeneric is ErrorResponse)
            {
                ErrorResponse error = (ErrorResponse)responseGeneric;
                // An error reply is reported only when its function code matches the request's.
                // Any other error reply falls through to the type check below. That check throws
                // the generic error unless ErrorResponse is itself a responseType.
                if (error.NormalFunctionCode == request.FunctionCode)
                    throw new ModbusRtuSerialHelperException(
                        string.Format("Ошибка #{0} ({1}).", error.ExceptionCode, TranslateExceptionCode(error.ExceptionCode)));
            }

            // Обработка неправильного типа ответа.

            if (responseGeneric.GetType() != responseType && !responseGeneric.GetType().IsSubclassOf(responseType))
                throw new ModbusRtuSerialHelperException("Неизвестная ошибка.");

            // The type check above guarantees this cast succeeds.
            return (ModbusRtuPacketBase)responseGeneric;
        }

        /// <summary>
        /// Функция-транзакция, сочетающая в себе отправку запроса и получение и обработку ответа.
        /// </summary>
        /// <param name="request">Отправляемый запрос.</param>
        /// <param name="responseType">Тип ожидаемого ответа.</param>
        /// <param name="generateExceptions">
        /// При значении true исключения пробрасываются в метод, вызвавший транзакцию. 
        /// При значении false в случае исключения возвращается null.
        /// </param>
        /// <returns>Полученный ответ.</returns>
        public ModbusRtuPacketBase Transaction(ModbusRtuPacketBase request, Type responseType, bool generateExceptions)
        {
            // The catch takes every exception, not just ModbusRtuSerialHelperException, so with
            // generateExceptions false even unexpected errors become null.
            try
            {
                return Transaction(request, responseType);
            }
            catch
            {
                if (generateExceptions)
                    throw;
                else
                    return null;
            }
        }

        /// <summary>
        /// Запускает основной цикл и открывает порт.
        /// </summary>
        public void Open()
        {
            // Both defaults are passed as they stand, so they must be assigned before this call.
            this.Open(this.DefaultAsyncInvoker, this.DefaultParsersToRecv);
        }

        #endregion

        #region Свойства

        /// <summary>
        /// Copied into every request's Address by Transaction and used to filter replies.
        /// </summary>
        public byte Address { get; set; }

        /// <summary>
        /// The reply wait in milliseconds, 100 by default. The setter rejects zero and negative
        /// values.
        /// </summary>
        private int timeoutMilliseconds = 100;
        public int TimeoutMilliseconds 
        {
            get { return this.timeoutMilliseconds; }
            set 
            {
                if (value <= 0)
                    throw new ArgumentOutOfRangeException();
                this.timeoutMilliseconds = value; 
            }
        }

        /// <summary>
        /// Passed with each exchange as its repeat count, 1 by default. The setter rejects zero and
        /// negative values.
        /// </summary>
        private int repeatCount = 1;
        public int RepeatCount 
        {
            get { return this.repeatCount; }
            set
            {
                if (value <= 0)
                    throw new ArgumentOutOfRangeException();
                this.repeatCount = value;
            }
        }

        /// <summary>
        /// Used only by the parameterless Open.
        /// </summary>
        public AsyncInvoker DefaultAsyncInvoker { get; set; }
        public IEnumerable<BinaryPacketParser> DefaultParsersToRecv { get; set; }

        #endregion
    }
}
