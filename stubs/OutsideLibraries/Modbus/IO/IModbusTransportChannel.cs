// Stand-in for the Modbus master library (Modbus.IO): the one link between the master and the
// device at the other end. A device stand-in (or a real serial/TCP link) implements it.
namespace Modbus.IO
{
    public interface IModbusTransportChannel
    {
        /// <summary>
        /// Carries one request PDU (function code first, no address, no CRC) to the device with the
        /// given slave address and returns its response PDU. An exception response is
        /// function code | 0x80 followed by the exception code.
        /// </summary>
        byte[] Send(byte slaveAddress, byte[] requestPdu);
    }
}
