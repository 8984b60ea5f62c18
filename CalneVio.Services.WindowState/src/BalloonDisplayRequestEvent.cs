using Microsoft.Practices.Composite.Presentation.Events;

using CalneVio.Common.ViewModel;

namespace CalneVio.Services.WindowState
{
    /// <summary>
    /// Composite Event for <see cref="TrayIconService.ShowBalloon(string,string)"/>.
    /// </summary>
    public class BalloonDisplayRequestEvent : CompositePresentationEvent<BalloonDisplayRequest> {}

    /// <summary>
    /// Balloon Display Request.
    /// Can be either simple Message/Title pair or full custom ViewModel.
    /// </summary>
    public class BalloonDisplayRequest
    {
        /// <summary>
        /// Title.
        /// Do not provide if CustomBalloon speciifed.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Message.
        /// Do not provide if CustomBalloon speciifed.
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Custom Balloon ViewModel.
        /// </summary>
        public ViewModelBase CustomBalloon { get; set; }
    }
}
