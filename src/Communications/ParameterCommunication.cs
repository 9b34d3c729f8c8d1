/*
 * Maps one device parameter onto Modbus holding registers through three parts: an optional start
 * register, a length counted in registers, and a converter between raw bytes and the parameter's
 * value. ReadRegistry reads the registers, turns them into bytes and lets the converter merge them
 * with the old value. WriteRegistry converts a value back into bytes, then into register words,
 * and writes them. The fields are data-contract members, and equality and hashing use the
 * register, the length and the index, but not the converter.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using Configurer.CommonObjects.CommunicationClasses;
using CommonMxCommunication.DeviceStructs;
using CommonMxCommunication.ExtensionMethods;
using CommonMxCommunication.Interfaces;
using Modbus.Device;

namespace CommonMxCommunication.Communications
{
    [DataContract]
    public class ParameterCommunication : IParametersCommunication
    {
        /// <summary>
        /// Builds a new list on every access.
        /// </summary>
        [IgnoreDataMember] public List<Type> KnownTypes => new List<Type>
            {typeof(ParameterCommunication)};

        /// <summary>
        /// Null marks a parameter with no register: reads return the old value unchanged and writes
        /// do nothing.
        /// </summary>
        [DataMember] private readonly ushort? _modbusRegistry;
        [DataMember] private readonly ushort _wordsLength;
        [DataMember] private readonly IModbusValueConverter _converter;
        [DataMember] private readonly int _index;
        internal int Index => _index;

        internal IModbusValueConverter Converter => _converter;

        /// <summary>
        /// Тип данных
        /// </summary>
        internal string DataType => _converter.ValueType;

        /// <summary>
        /// Длина значения в регистрах Modbus
        /// </summary>
        internal ushort WordsLength => _wordsLength;

        /// <summary>
        /// Начальный Modbus-регистр параметра
        /// </summary>
        internal ushort? ModbusRegistry => _modbusRegistry;

        public object Id => _index;

        public async Task WriteRegistry(ModbusMaster master, byte slaveAddress, object value)
        {
            // A null value or a missing register skips the write silently, without a device call.
            if (value == null || _modbusRegistry == null)
                return;
            // The converter's bytes become register words through ToModbusUshorts before a single
            // multi-register write.
            var registers = _converter.ConvertBack(value).ToModbusUshorts();
            await master.WriteMultipleRegistersAsync(slaveAddress, _modbusRegistry.Value, registers);
        }

        public async Task<object> ReadRegistry(ModbusMaster master, byte slaveAddress, object oldValue)
        {
            if (_modbusRegistry == null)
                return oldValue;

            // Reads exactly _wordsLength registers from the start register, and the converter
            // receives the resulting bytes together with the old value.
            ushort[] registers = await master.ReadHoldingRegistersAsync(slaveAddress, _modbusRegistry.Value, _wordsLength);
            var bytes = registers.FromModbusUshorts();
            return _converter.Update(bytes, oldValue);
        }

        /// <summary>
        /// valueLength counts bytes, except for Enum, where it counts bits.
        /// </summary>
        public ParameterCommunication(int index, ushort? modbusRegistry, int valueLength, ValueTypes valueType,
            IModbusValueConverter converter)
        {
            _index = index;
            _modbusRegistry = modbusRegistry;
            // Enum bits are rounded up to whole bytes. For example, 12 bits give (12 + 7) / 8 = 2
            // bytes.
            if (valueType == ValueTypes.Enum)
                valueLength = (valueLength + 7) / 8;
            _converter = converter;
            // Both branches round bytes up to 2-byte registers: 5 bytes give 3 registers, and 4
            // bytes give 2.
            if (valueLength % 2 != 0)
                _wordsLength = (ushort) ((valueLength + 1) / 2);
            else
                _wordsLength = (ushort) (valueLength / 2);
        }

        public override bool Equals(object obj)
        {
            var other = obj as ParameterCommunication;
            if (other == null)
                return false;
            return Equals(other);
        }

        /// <summary>
        /// Two instances with the same register, length and index are equal even if their
        /// converters differ.
        /// </summary>
        protected bool Equals(ParameterCommunication other)
        {
            return _modbusRegistry == other._modbusRegistry && _wordsLength == other._wordsLength &&
                   _index == other._index;
        }

        public override int GetHashCode()
        {
            // Combines the same three fields that Equals compares, so equal instances hash alike.
            return (_modbusRegistry.GetHashCode() * 397 ^ _wordsLength.GetHashCode()) * 397 ^
                   _index;
        }

        public override string ToString()
        {
            // The register is shown in hex, for example 0xF050 as "F050", and the index is shown
            // when there is no register.
            return _modbusRegistry == null ? _index.ToString() : _modbusRegistry.Value.ToString("X");
        }
    }
}
