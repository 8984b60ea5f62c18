namespace CalneVio.Common.Events
{
    /// <summary>
    /// Class VoidType.
    /// </summary>
    public sealed class VoidType
    {
        /// <summary>
        /// Gets the instance.
        /// </summary>
        /// <value>The instance.</value>
        public static VoidType Instance { get; private set; }

        /// <summary>
        /// Initializes static members of the <see cref="VoidType"/> class.
        /// </summary>
        static VoidType()
        {
            // One shared instance serves as the payload for events that carry no data, and the
            // private constructor prevents others.
            Instance = new VoidType();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VoidType"/> class.
        /// </summary>
        private VoidType()
        {
        }
    }
}
