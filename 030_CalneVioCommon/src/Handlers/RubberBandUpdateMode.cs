namespace CalneVio.Common.Handlers
{
    public enum RubberBandUpdateMode
    {
        Normal,
        Additive,
        Flip,
    }
}
