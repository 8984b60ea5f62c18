/*
 * Bindable state for the top main content area: navigation content, a navigation title, an
 * automation id and a toolbar. When the navigation content is a ContentNavigationViewModel, this
 * view model listens to its PropertyChanged and copies the current navigation item's text into
 * both NavigationTitle and AutomationId. Replacing the content unsubscribes from the previous
 * value. The constructor assigns a TopMainContentController before creating the
 * TopMainContentView.
 */
using System.ComponentModel;
using CalneVio.Common.ViewModel;
using CalneVio.Media.Controllers;
using CalneVio.Media.View;

namespace CalneVio.Media.ViewModel
{
    public class TopMainContentViewModel : ViewModelBase
    {
        private IToolbarContentProvider _toolbar;
        private string _navigationTitle;
        private object _navigationContent;
        private string _automationId;

        public object NavigationContent
        {
            get
            {
                return _navigationContent;
            }
            set
            {
                // Handlers are swapped before the field is overwritten, because the old value is
                // needed to unsubscribe. Values that are not ContentNavigationViewModel become
                // null through the cast and are skipped. Reassigning the same instance
                // unsubscribes and then resubscribes, leaving exactly one handler.
                HandleNavigationContentSubscriptions(_navigationContent as ContentNavigationViewModel, value as ContentNavigationViewModel);
                _navigationContent = value;
                OnPropertyChanged("NavigationContent");
            }
        }

        public string AutomationId
        {
            get
            { 
                return _automationId; 
            }

            set
            {
                _automationId = value;
                OnPropertyChanged("AutomationId");
            }
        }

        public string NavigationTitle
        {
            get
            {
                return _navigationTitle;
            }

            set
            {
                _navigationTitle = value; OnPropertyChanged("NavigationTitle");
            }
        }

        public TopMainContentViewModel()
        {
            // Controller is assigned before the view is created, so it is non-null during the
            // view's construction.
            Controller = new TopMainContentController(this);
            ViewSource = new TopMainContentView(this);
        }

        public IToolbarContentProvider ToolBar
        {
            get
            {
                return _toolbar;
            }
            set
            {
                // resetting to null to ensure that the content container areas are completely cleared out
                _toolbar = null; 

                _toolbar = value; 
                OnPropertyChanged("ToolBar");
            }
        }

        internal TopMainContentController Controller { get; private set; }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Controller.Dispose();
            }

            base.Dispose(disposing);
        }

        private void HandleNavigationContentSubscriptions(ContentNavigationViewModel oldContent, ContentNavigationViewModel newContent)
        {
            if (oldContent != null)
            {
                oldContent.PropertyChanged -= OnNavigationContentPropertyChanged;
            }

            if (newContent != null)
            {
                newContent.PropertyChanged += OnNavigationContentPropertyChanged;
            }
        }

        private void OnNavigationContentPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other property names are ignored. Assigning new content does not copy its current
            // item's text; the title updates only on the next CurrentNavigationItem change.
            if (e.PropertyName == "CurrentNavigationItem")
            {
                var oldContent = sender as ContentNavigationViewModel;

                // A null current item leaves the title and automation id unchanged. For example,
                // an item whose ItemText is "Albums" sets both NavigationTitle and AutomationId to
                // "Albums".
                if (oldContent != null && oldContent.CurrentNavigationItem != null)
                {
                    NavigationTitle = oldContent.CurrentNavigationItem.ItemText;
                    AutomationId = oldContent.CurrentNavigationItem.ItemText;
                }
            }
        }
    }
}
