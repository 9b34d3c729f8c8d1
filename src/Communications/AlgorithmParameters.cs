/*
 * Immutable holder of three strings, an algorithm name, group and number, set once through the
 * constructor and exposed through get-only properties.
 */
namespace CommonMxCommunication.Communications
{
    public class AlgorithmParameters
    {
        public string AlgorithmName { get; }
        public string AlgorithmGroup { get; }
        public string AlgorithmNumber { get; }

        public AlgorithmParameters(string algorithmName, string algorithmGroup, string algorithmNumber)
        {
            AlgorithmName = algorithmName;
            AlgorithmGroup = algorithmGroup;
            AlgorithmNumber = algorithmNumber;
        }       
    }
}
