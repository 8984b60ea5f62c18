/*
 * Holds one result detail, a summary, an explanation and arbitrary content, all fixed at
 * construction.
 */
namespace CalneVio.Common.ViewModel
{
    /// <summary>
    /// Defines the content and explanation for a task result.
    /// </summary>
    public class TaskResultDetail : ViewModelBase
    {
        #region Constructor

        /// <summary>
        /// Stores the values as given, without checks; TaskResultViewModel creates one only for a
        /// non-empty summary.
        /// </summary>
        public TaskResultDetail(string summary, string explanation, object content)
        {
            Summary = summary;
            Explanation = explanation;
            Content = content;
        }

        #endregion

        #region Properties

        public string Summary
        {
            get; 
            private set; 
        }

        public string Explanation
        {
            get; 
            private set; 
        }

        public object Content
        {
            get; 
            private set; 
        }

        #endregion

    }
}
