/*
 * Plain holder pairing a State number with an Offset, both public mutable fields.
 */
namespace LevenshteinAutomaton
{
    public class AutomatonState
    {
        public int State;
        public int Offset;
    }
}
