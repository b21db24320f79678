/*
 * Adds nothing to GenericWriteFileRecord; it only names the response type.
 */
namespace MyLib.SerialIO.ModbusRtu
{
    public sealed class WriteFileRecordResponse : GenericWriteFileRecord
    {

    }
}
