namespace MyLib.SerialIO.ModbusRtu
{
    /// <summary>
    /// Предоставлет классу свойства и методы для экземпляра ответа на запрос на запись нескольких флагов.
    /// </summary>
    public sealed class WriteMultipleCoilsResponse : GenericWriteMultipleResponse
    {
        /// <summary>
        /// Определяет код функции Modbus для данного пакета.
        /// </summary>
        protected override byte ProperFunctionCode { get { return 0x0F; } }
    }
}
