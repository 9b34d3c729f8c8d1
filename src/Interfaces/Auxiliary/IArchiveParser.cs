/*
 * Contract for reading archive fields from a stream and detecting the end of its data.
 */
using System.IO;

namespace CommonMxCommunication.Interfaces.Auxiliary
{
    public interface IArchiveParser
    {
        object[] ReadFields(Stream stream);

        bool IsEndOfData(Stream stream);
    }
}
