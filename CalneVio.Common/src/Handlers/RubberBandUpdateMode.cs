/*
 * Lists rubber band update modes, with several names sharing one underlying value.
 */
namespace CalneVio.Common.Handlers
{
    public enum RubberBandUpdateMode
    {
        Normal,
        Additive,
        Flip,
        Assigned = Normal,
        Replace = Normal,
        IntermediateAssigned,
        Shift = Additive,
    }
}
