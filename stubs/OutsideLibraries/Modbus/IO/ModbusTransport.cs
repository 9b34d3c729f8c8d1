// Stand-in for the Modbus master library (Modbus.IO): the master's transport, which hands each
// request to the channel and waits for the answer no longer than the time-outs allow.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Modbus.IO
{
    public class ModbusTransport
    {
        private readonly IModbusTransportChannel _channel;

        public ModbusTransport(IModbusTransportChannel channel)
        {
            _channel = channel ?? throw new ArgumentNullException(nameof(channel));
        }

        /// <summary>Milliseconds to wait for the answer; Timeout.Infinite (-1) waits for ever.</summary>
        public int ReadTimeout { get; set; } = 1000;

        /// <summary>Milliseconds allowed to send the request; Timeout.Infinite (-1) waits for ever.</summary>
        public int WriteTimeout { get; set; } = 1000;

        /// <summary>
        /// Sends the request and returns the response PDU. Throws TimeoutException when the
        /// exchange takes longer than WriteTimeout + ReadTimeout, IOException on an empty answer
        /// and SlaveException on an exception response.
        /// </summary>
        internal async Task<byte[]> UnicastMessageAsync(byte slaveAddress, byte[] requestPdu)
        {
            var exchange = Task.Run(() => _channel.Send(slaveAddress, requestPdu));
            if (ReadTimeout != Timeout.Infinite && WriteTimeout != Timeout.Infinite)
            {
                var limit = Math.Max(0, ReadTimeout) + Math.Max(0, WriteTimeout);
                if (await Task.WhenAny(exchange, Task.Delay(limit)).ConfigureAwait(false) != exchange)
                    throw new TimeoutException($"The device {slaveAddress} did not answer function {requestPdu[0]} within {limit} ms.");
            }

            var response = await exchange.ConfigureAwait(false);
            if (response == null || response.Length == 0)
                throw new IOException($"The device {slaveAddress} sent an empty response to function {requestPdu[0]}.");

            if (response[0] == (requestPdu[0] | 0x80))
            {
                if (response.Length < 2)
                    throw new IOException($"The exception response to function {requestPdu[0]} has no exception code.");
                throw new SlaveException(requestPdu[0], response[1]);
            }

            if (response[0] != requestPdu[0])
                throw new IOException($"The response function code {response[0]} does not match the request function code {requestPdu[0]}.");

            return response;
        }
    }
}
