// Stand-in for the Modbus master library (Modbus.Data): one record of a numbered device file,
// the unit that function codes 20 (read file record) and 21 (write file record) carry.
namespace Modbus.Data
{
    public class FileRecord
    {
        /// <summary>Reference type of every file record sub-request (Modbus specification).</summary>
        public const byte ReferenceType = 6;

        public FileRecord(ushort fileNumber, ushort recordNumber, byte[] data)
        {
            FileNumber = fileNumber;
            RecordNumber = recordNumber;
            Data = data ?? new byte[0];
        }

        public ushort FileNumber { get; }

        public ushort RecordNumber { get; }

        /// <summary>Record content, a whole number of 16-bit registers.</summary>
        public byte[] Data { get; }
    }
}
