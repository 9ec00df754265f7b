/*
 * Colour mode stored in AppConfigImpl.PrintType. XmlSerializer writes it by member name.
 */
namespace Print.Shared.Config
{
    public enum PrintType
    {
        Default,
        Monochrome,
        Grayscale
    }
}
