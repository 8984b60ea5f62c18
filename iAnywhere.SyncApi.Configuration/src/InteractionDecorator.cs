namespace iAnywhere.SyncApi.Configuration
{
    /// <summary>
    /// Decorator for interaction types of Preference Groups.
    /// 
    /// Forwards save and cancel requests to the decorated component, then stores the result in the
    /// interaction event arguments and unblocks the interaction thread so the result can be returned to SyncRuntime.
    /// </summary>
    public class InteractionDecorator : PreferenceGroupDecorator
    {
        protected BeginInteractionEventArgs _interactionEventArgs;

        /// <summary>
        /// Constructor.
        /// </summary>
        public InteractionDecorator(PreferenceGroupComponent component, BeginInteractionEventArgs eventArgs)
        {
            _component = component;
            _interactionEventArgs = eventArgs;
        }

        /// <summary>
        /// is this a nonmodal component?
        /// </summary>
        public override bool IsInteraction()
        {
            // Always true, whatever the wrapped group answers, since this wrapper hands a result
            // back to the runtime.
            return true;
        }

        /// <summary>
        /// Call component, then set interaction to enable Runtime.
        /// </summary>
        public override void SavePreferenceGroup()
        {
            // The inner save runs first so the data is written before the waiting thread resumes.
            // If it throws, the return value is never set and the wait is never released.
            _component.SavePreferenceGroup();
            _interactionEventArgs.ReturnValue = SyncEventReturn.SaveChanges;
            // Set only after the return value, so the released thread reads SaveChanges rather
            // than a stale value.
            _interactionEventArgs.InteractionCompleteEvent.Set();
        }

        /// <summary>
        /// forward call to component then set interaction to enable Runtime.
        /// </summary>
        public override void CancelPreferenceGroupChanges()
        {
            // As with save, the inner cancel runs before the result is published and the waiting
            // thread released.
            _component.CancelPreferenceGroupChanges();
            _interactionEventArgs.ReturnValue = SyncEventReturn.Cancel;
            // Released after Cancel is stored, so the waiting side always sees the final result.
            _interactionEventArgs.InteractionCompleteEvent.Set();
        }
    }
}
