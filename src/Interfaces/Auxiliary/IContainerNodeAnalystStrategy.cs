/*
 * Derives an integer identifier from a position and a name source's bytes.
 */
namespace CommonMxCommunication.Interfaces.Auxiliary
{
    public interface IContainerNodeAnalystStrategy
    {
        int GetIdentificator(int position, byte[] nameSourceValue);
    }
}
