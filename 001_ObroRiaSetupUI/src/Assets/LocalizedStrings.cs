/*
 * Exposes one shared Strings resource instance through an instance property, for binding.
 */
namespace ObroRia.Setup.UI.Assets
{
    public class LocalizedStrings
    {
        private static Strings resource1 = new Strings();

        public LocalizedStrings()
        {
        }

        public Strings Strings
        {
            get { return resource1; }
        }
    }
}
