namespace MyLib.SerialIO.ModbusRtu
{
    /// <summary>
    /// Предоставляет классу свойства и методы для экземпляра ответа на запись одного хранимого регистра.
    /// </summary>
    public sealed class WriteSingleRegisterResponse : GenericWriteSingleRegister
    {
    }
}
