/*
 * Pairs a simulator type with its standard XML value, both given at construction.
 */
namespace TormeLia
{
    public class Simulator
    {
        private SIMULATOR type;
        public string standardXml;
        public Simulator(SIMULATOR type, string standardXmlFile)
        {
            this.standardXml = standardXmlFile;
            this.type = type;
        }
    }
}
