/*
 * Chooses which ITransition to use between two pieces of content.
 */
namespace CalneVio.Common.Transitions
{
    public interface ITransitionSelector
    {
        ITransition SelectTransition(object oldContent, object newContent);
    }
}
