/*
 * Names the two navigation buttons, forward and back, as values.
 */
namespace CalneVio.Documents.Converter
{
    public enum NavigationButtons
    {
        ForwardButton,
        BackButton
    }
}
