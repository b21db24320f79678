/*
 * The request form of the single-coil write; all behaviour comes from GenericWriteSingleCoil.
 */
namespace MyLib.SerialIO.ModbusRtu
{
    public sealed class WriteSingleCoilRequest : GenericWriteSingleCoil
    {
    }
}
