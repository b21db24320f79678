namespace MyLib.SerialIO.ModbusRtu
{
    /// <summary>
    /// Предоставляет классу свойства и методы для экземпляра запроса на запись одного хранимого регистра.
    /// </summary>
    public sealed class WriteSingleRegisterRequest : GenericWriteSingleRegister
    {
    }
}
