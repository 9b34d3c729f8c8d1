// Stand-in for the Modbus master library (Modbus): the error raised when the device answers a
// request with a Modbus exception response (function code | 0x80, then the exception code).
using System;

namespace Modbus
{
    public class SlaveException : Exception
    {
        public SlaveException(byte functionCode, byte slaveExceptionCode)
            : base($"The device rejected function {functionCode} with exception code {slaveExceptionCode}.")
        {
            FunctionCode = functionCode;
            SlaveExceptionCode = slaveExceptionCode;
        }

        /// <summary>Function code of the rejected request (without the 0x80 flag).</summary>
        public byte FunctionCode { get; }

        /// <summary>Modbus exception code sent by the device, e.g. 2 for an illegal data address.</summary>
        public byte SlaveExceptionCode { get; }
    }
}
