/*
 * Drives a step-by-step flow over an ordered list of NavigationContentViewModel pages, exposing
 * back, next, cancel and finish commands and the flags that enable them. Pages are registered with
 * AddNavigationContent or InsertNavigationContent, which also hook them to this flow's events. The
 * navigate methods pick a target index, and SetActiveContent follows the target's onto-redirects.
 * The ActiveContent setter then hands side and main content to the two presenter delegates and
 * recomputes every derived flag from the new page. Skip flags, page handlers and numbering modes
 * decide which pages are reached and how steps are counted.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Documents;
using CalneVio.Common.Resources;
using Torrora.Common.Utilities.Events;

namespace CalneVio.Common.ViewModel
{
	public class NavigationFlowControlViewModel : ViewModelBase
	{
	    /// <summary>
	    /// Called by the ActiveContent setter with the new page's SideContent, and only when it
	    /// differs by reference from the previous page's.
	    /// </summary>
	    public delegate void SideContentPresenter(ViewModelBase sideContent);

        public delegate void MainContentPresenter(ViewModelBase mainContent);

        public CommandBase NavigateBackCommand { get; private set; }

        public CommandBase NavigateNextCommand { get; private set; }

        public CommandBase CancelCommand { get; private set; }

        public CommandBase FinishCommand { get; private set; }

        public NavigationFlowControlViewModel(SideContentPresenter sideContentPresenter, MainContentPresenter mainContentPresenter)
        {
            this._sideContentPresenter = sideContentPresenter;
            this._mainContentPresenter = mainContentPresenter;
            this._navigationContents = new List<NavigationContentViewModel>();
            
            // The next command runs NavigateNext, so this command never finishes the flow; only
            // NavigateNextOrFinish does.
            this.NavigateBackCommand = new CommandBase(NavigateBack);
            this.NavigateNextCommand = new CommandBase(NavigateNext);
            this.CancelCommand = new CommandBase(Cancel);
            this.FinishCommand = new CommandBase(Finish);
        }

        private readonly SideContentPresenter _sideContentPresenter;

        private readonly MainContentPresenter _mainContentPresenter;

        /// <summary>
        /// List order is navigation order. ActiveContentIndex, FurthestNavigatedContentIndex and
        /// the skip searches all work on indexes into it.
        /// </summary>
        private List<NavigationContentViewModel> _navigationContents;

        /// <summary>
        /// Appends the page and subscribes to its property changes, so flag edits on any page
        /// update the flow. Nothing is activated here; call NavigateFirst or NavigateTo afterwards.
        /// </summary>
        public void AddNavigationContent(NavigationContentViewModel navigationContent)
        {
            this._navigationContents.Add(navigationContent);
            navigationContent.SetAssociation(this);
            navigationContent.PropertyChanged += OnContentPropertyChanged;
            this.OnPropertyChanged("NavigationContentCount");
        }

        /// <summary>
        /// Does the same wiring as AddNavigationContent. ActiveContentIndex is not recomputed here;
        /// it keeps its stored value until ActiveContent is next set.
        /// </summary>
        public void InsertNavigationContent(int index, NavigationContentViewModel navigationContent)
        {
            navigationContent.SetAssociation(this);
            this._navigationContents.Insert(index, navigationContent);
            navigationContent.PropertyChanged += OnContentPropertyChanged;
            this.OnPropertyChanged("NavigationContentCount");
        }

        public int NavigationContentCount
        {
            get
            {
                return this._navigationContents.Count;
            }
        }

        /// <summary>
        /// Begin is raised before the new page is stored; end is raised after all derived flags are
        /// updated. Pages subscribe through SetAssociation.
        /// </summary>
        public EventHandler OnBeginActiveContentChanged;

        public EventHandler OnEndActiveContentChanged;

        private NavigationContentViewModel _activeContent;

        public NavigationContentViewModel ActiveContent
        {
            get
            {
                return this._activeContent;
            }
            protected set
            {
                // Order matters: the begin event fires while the old page is still active, so that
                // page can raise OnNavigatedAway. A null value throws once its SideContent is
                // read.
                Eventer.Raise(this, OnBeginActiveContentChanged);

                var old = this._activeContent;

                this._activeContent = value;
                
                // Skipping the presenters when consecutive pages share a side or main content
                // object leaves that content untouched. The first activation always presents both.
                if (old == null || old.SideContent != this._activeContent.SideContent)
                {
                    this._sideContentPresenter(this._activeContent.SideContent);
                }

                if (old == null || old.MainContent != this._activeContent.MainContent)
                {
                    this._mainContentPresenter(this._activeContent.MainContent);
                }

                // The index must be set before CanNavigateBack and CanNavigateNext, because
                // GetBackContentIndex and GetNextContentIndex start from it. It is -1 if the page
                // is not in the list.
                this.ActiveContentIndex = this._navigationContents.FindIndex(
                    content => content == this._activeContent);

                this.IsNavigatingBackAllowed = this.ActiveContentIndex > 0;

                // Back and next need a reachable index and the page's own permission; the
                // IsNavigating...Allowed flags look only at position. Example: with four pages and
                // index 3, GetNextContentIndex(false) returns -1, so CanNavigateNext is false.
                this.CanNavigateBack = 
                    this.GetBackContentIndex() >= 0 &&
                    (this._activeContent == null || this._activeContent.CanNavigateBackward);

                this.IsNavigatingNextAllowed = this.ActiveContentIndex >= 0 && 
                                               this.ActiveContentIndex < this._navigationContents.Count - 1;

                this.CanNavigateNext = 
                    this.GetNextContentIndex(false) >= 0 &&
                    (this._activeContent == null || this._activeContent.CanNavigateForward);
                
                this.IsManuallyNavigatingNextAllowed =
                    this._activeContent != null && this._activeContent.IsManualForwardNavigationAllowed;

                this.CanCancel = (this._activeContent != null && this._activeContent.CanCancel);

                // The last page can always finish, whatever its own CanFinish; earlier pages need
                // that flag set.
                this.CanFinish =
                    this.ActiveContentIndex == this.NavigationContentCount - 1 ||
                    (this._activeContent != null && this._activeContent.CanFinish);

                this.IsFinishEnabled = this._activeContent != null && this._activeContent.IsFinishEnabled;
                
                // The page's texts are copied here. Null or empty values make the getters fall
                // back to the Language defaults.
                this.NextText = this._activeContent != null ? this._activeContent.NextText : null;
                this.CancelText = this._activeContent != null ? this._activeContent.CancelText : null;
                this.FinishText = this._activeContent != null ? this._activeContent.FinishText : null;

                Eventer.Raise(this, OnEndActiveContentChanged);

                // Step numbers depend on the active page, so all of them are announced on every
                // change.
                this.OnPropertyChanged("ActiveContent");
                this.OnPropertyChanged("ActiveContentStepNumber");
                this.OnPropertyChanged("StepCount");
                this.OnPropertyChanged("ShowStepCount");
            }
        }

        /// <summary>
        /// Follows onto-redirects: it asks the page's HandleNavigateOnto and, if that returns a
        /// different page, moves to it and asks again. It stops when a handler returns null or its
        /// own page. Example: A redirects to B and B returns null, so B is activated. If the final
        /// page is not in the list, the call returns without changing anything.
        /// </summary>
        private void SetActiveContent(NavigationContentViewModel content)
        {
            var check = content;
            if(check != null) 
            {
                for (var nav = check.HandleNavigateOnto(); nav != null && nav != check; check = nav, nav = check.HandleNavigateOnto())
                { }
            }

            if(!this._navigationContents.Contains(check)) 
                return;

            this.ActiveContent = check;
        }

        /// <summary>
        /// Subscribed on every page, not only the active one. Each case recomputes from the active
        /// page rather than the sender, because a skip flag on another page can still change the
        /// reachable back or next index.
        /// </summary>
        private void OnContentPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedArgs)
        {
            var source = this.ActiveContent;

            switch (propertyChangedArgs.PropertyName)
            {
                case "CanNavigateForward":
                case "CanNavigateBackward":
                case "ShouldSkipForward":
                case "ShouldSkipBackward":
                case "CanNavigateOnto":
                    this.CanNavigateNext =
                        this.GetNextContentIndex(false) >= 0 &&
                        (source == null || source.CanNavigateForward);
                    this.CanNavigateBack =
                        this.GetBackContentIndex() >= 0 &&
                        (source == null || source.CanNavigateBackward);
                    return;

                case "CanCancel":
                    this.CanCancel = (source != null && source.CanCancel);
                    return;

                case "CanFinish":
                    this.CanFinish =
                        this.ActiveContentIndex == this.NavigationContentCount - 1 ||
                        (this._activeContent != null && this._activeContent.CanFinish);
                    return;

                case "IsFinishEnabled":
                    this.IsFinishEnabled = this._activeContent != null && this._activeContent.IsFinishEnabled;
                    return;

                case "IsManualForwardNavigationAllowed":
                    this.IsManuallyNavigatingNextAllowed =
                        this._activeContent != null && this._activeContent.IsManualForwardNavigationAllowed;
                    return;

                case "NextText":
                    this.NextText = source != null ? source.NextText : null;
                    return;

                case "CancelText":
                    this.CancelText = source != null ? source.CancelText : null;
                    return;

                case "FinishText":
                    this.FinishText = source != null ? source.FinishText : null;
                    return;
            }
        }

        /// <summary>
        /// Counts IsCounted pages from the start up to and including the active one. Example: modes
        /// Default, DontIncrement, Default give 1, 1 and 2 at indexes 0, 1 and 2. If no page
        /// matches, it runs to the end and equals StepCount.
        /// </summary>
        public int ActiveContentStepNumber
        {
            get
            {
                var numberingIndex = 0;
                foreach (var content in this._navigationContents)
                {
                    if (content.IsCounted)
                    {
                        numberingIndex++;
                    }

                    if (content == this.ActiveContent)
                    {
                        break;
                    }
                }

                return numberingIndex;
            }
        }

        /// <summary>
        /// Only Default pages count, so DontIncrement and DontShow pages add nothing to the total.
        /// </summary>
        public int StepCount
        {
            get
            {
                var numberOfSteps = 0;
                foreach (var content in this._navigationContents)
                {
                    if (content.IsCounted)
                    {
                        numberOfSteps++;
                    }
                }

                return numberOfSteps;
            }
        }

        /// <summary>
        /// DontIncrement pages still show the counter. An enum value outside the three declared
        /// ones throws.
        /// </summary>
        public bool ShowStepCount
        {
            get
            {
                if (this.ActiveContent == null)
                {
                    return false;
                }
                switch (this.ActiveContent.PageNumberingMode)
                {
                    case NavigationContentViewModel.NumberingMode.Default:
                    case NavigationContentViewModel.NumberingMode.DontIncrement:
                        return true;

                    case NavigationContentViewModel.NumberingMode.DontShow:
                        return false;

                    default:
                        throw new InvalidOperationException("Invalid page numbering mode");
                }
            }
        }

        private int _activeContentIndex;

        /// <summary>
        /// Stored rather than derived from ActiveContent; the ActiveContent setter keeps the two in
        /// step.
        /// </summary>
        public int ActiveContentIndex
        {
            get
            {
                return this._activeContentIndex;
            }
            set
            {
                this._activeContentIndex = value;

                // Keeps a high-water mark. Moving back lowers ActiveContentIndex but leaves this
                // value, and -1 never lowers it. Example: visiting 0, 1, 2, then going back to 1
                // leaves it at 2.
                if(this.FurthestNavigatedContentIndex < this._activeContentIndex)
                {
                    this.FurthestNavigatedContentIndex = this._activeContentIndex;
                }

                this.OnPropertyChanged("ActiveContentStepNumber");
            }
        }

        private Int32 _furthestNavigatedContentIndex;

        /// <summary>
        /// The public setter accepts any value, including a lower one, and announces
        /// CanNavigateForwardVisitedContent, which depends on it.
        /// </summary>
        public Int32 FurthestNavigatedContentIndex
        {
            get
            {
                return this._furthestNavigatedContentIndex;    
            }
            set
            {
                this._furthestNavigatedContentIndex = value;
                this.OnPropertyChanged("CanNavigateForwardVisitedContent");
            }
        }

        /// <summary>
        /// Activates the first page without ShouldSkipForward. If every page skips, the loop leaves
        /// index on the last page; an empty list leaves -1, so nothing happens. The chosen page may
        /// still redirect through its onto handler.
        /// </summary>
        public void NavigateFirst()
        {
            int index = -1;

            for (var i = 0; i < this._navigationContents.Count; i++)
            {
                index = i;
                var content = this._navigationContents[i];
                if (!content.ShouldSkipForward)
                {
                    break;
                }
            }

            if (index >= 0)
            {
                this.SetActiveContent(this._navigationContents[index]);
            }
        }

        /// <summary>
        /// Ignores pages not in the list; onto-redirects still apply to pages that are.
        /// </summary>
        public void NavigateTo(NavigationContentViewModel navItem)
        {
            var index = this._navigationContents.IndexOf(navItem);
            if (index >= 0)
            {
                this.SetActiveContent(this._navigationContents[index]);
            }
        }
        
        private bool _isNavigatingBackAllowed;

        public bool IsNavigatingBackAllowed
        {
            get
            {
                return this._isNavigatingBackAllowed;
            }
            private set
            {
                this._isNavigatingBackAllowed = value;
                this.OnPropertyChanged("IsNavigatingBackAllowed");
            }
        }

        private bool _canNavigateBack;

        public bool CanNavigateBack
        {
            get
            {
                return this._canNavigateBack;
            }

            private set
            {
                this._canNavigateBack = value;
                this.OnPropertyChanged("CanNavigateBack");
            }
        }

        public EventHandler OnNavigatedBack;

        /// <summary>
        /// A page returned by the backward handler overrides the default search; it is looked up by
        /// reference, and if absent nothing happens. Without an override, GetBackContentIndex picks
        /// the nearest earlier page that does not skip backward.
        /// </summary>
        public void NavigateBack(object param)
        {
            NavigationContentViewModel targetContent = null;
            if (this.ActiveContent != null)
            {
                targetContent = this.ActiveContent.HandleNavigateBackward();
            }

            var index = (targetContent != null) ? this.GetContentIndex(targetContent) : this.GetBackContentIndex();
            if (index >= 0 && index < this._navigationContents.Count)
            {
                this.SetActiveContent(this._navigationContents[index]);

                Eventer.Raise(this, OnNavigatedBack);
            }
        }

        /// <summary>
        /// Walks back from the page before the active one and stops at the first that does not
        /// skip. If all skip, index 0 is returned anyway. Example: active index 3 with pages 2, 1
        /// and 0 all skipping returns 0. It returns -1 only when the active index is 0 or below.
        /// </summary>
        private int GetBackContentIndex()
        {
            int targetContentIndex = -1;
            for (int index = this.ActiveContentIndex - 1; index >= 0; index--)
            {
                targetContentIndex = index;

                var currentTarget = this._navigationContents[index];
                if (!currentTarget.ShouldSkipBackward)
                {
                    break;
                }
            }

            return targetContentIndex;
        }

        private bool _isNavigatingNextAllowed;

        /// <summary>
        /// A position-only check: true when any later page exists, regardless of skips or the
        /// page's CanNavigateForward.
        /// </summary>
        public bool IsNavigatingNextAllowed
        {
            get
            {
                return this._isNavigatingNextAllowed;
            }
            private set
            {
                this._isNavigatingNextAllowed = value;
                this.OnPropertyChanged("IsNavigatingNextAllowed");
            }
        }

        private bool _isManuallyNavigatingNextAllowed = false;

        /// <summary>
        /// Mirrors the active page's IsManualForwardNavigationAllowed and is false when no page is
        /// active; it does not gate NavigateNext.
        /// </summary>
        public bool IsManuallyNavigatingNextAllowed
        {
            get
            {
                return this._isManuallyNavigatingNextAllowed;
            }
            private set
            {
                this._isManuallyNavigatingNextAllowed = value;
                this.OnPropertyChanged("IsManuallyNavigatingNextAllowed");
            }
        }

        private bool _canNavigateNext;

        public bool CanNavigateNext
        {
            get
            {
                return this._canNavigateNext;
            }

            private set
            {
                this._canNavigateNext = value;
                this.OnPropertyChanged("CanNavigateNext");
                // Also announced here because CanNavigateForwardVisitedContent reads
                // CanNavigateNext.
                this.OnPropertyChanged("CanNavigateForwardVisitedContent");
            }
        }

        public EventHandler OnNavigatedNext;

        /// <summary>
        /// A forward-handler result overrides the default; otherwise GetNextContentIndex decides.
        /// With finishIfComplete set, a -1 index finishes instead of moving; that covers no
        /// non-skipped page ahead, or a handler target outside the list.
        /// </summary>
        private void NavigateNextInternal(object param, Boolean finishIfComplete)
        {
            NavigationContentViewModel targetContent = null;
            if (this.ActiveContent != null)
            {
                targetContent = this.ActiveContent.HandleNavigateForward();
            }

            var index = (targetContent != null) ? this.GetContentIndex(targetContent) : this.GetNextContentIndex(finishIfComplete);
            if (index >= 0 && index < this._navigationContents.Count)
            {
                this.SetActiveContent(this._navigationContents[index]);

                Eventer.Raise(this, OnNavigatedNext);
            }
            else if (finishIfComplete && index < 0)
            {
                // current the last page, and we asked to finish if everything is complete - so complete (finish)
                this.Finish(param);
            }
        }

        public void NavigateNextOrFinish(object param)
        {
            NavigateNextInternal(param, true);
        }

        public void NavigateNext(object param)
        {
            NavigateNextInternal(param, false);
        }

        /// <summary>
        /// Returns the first later page that does not skip forward. If all later pages skip,
        /// allowFinish decides: false returns the last index checked, true returns -1. Example: at
        /// index 1 of four pages, with pages 2 and 3 skipping, false gives 3 and true gives -1. On
        /// the last page both give -1.
        /// </summary>
        private int GetNextContentIndex(bool allowFinish)
        {
            int targetContentIndex = -1;
            for (int index = this.ActiveContentIndex + 1; index < this._navigationContents.Count; index++)
            {
                targetContentIndex = index;

                NavigationContentViewModel currentTarget = this._navigationContents[index];
                if (!currentTarget.ShouldSkipForward)
                {
                    return targetContentIndex;
                }
            }

            if (!allowFinish)
            {
                return targetContentIndex;
            }
            return -1;
        }


        /// <summary>
        /// A reference lookup that returns the first match, or -1 when the page is absent.
        /// </summary>
        public int GetContentIndex(NavigationContentViewModel content)
        {
            int contentIndex = -1;
            for (int i = 0; i < this._navigationContents.Count; i++)
            {
                if (content == this._navigationContents[i])
                {
                    contentIndex = i;
                    break;
                }
            }
            return contentIndex;
        }
        
        /// <summary>
        /// True only when a later page was reached before, for example before going back, and next
        /// is currently possible.
        /// </summary>
        public bool CanNavigateForwardVisitedContent
        {
            get
            {
                return this.FurthestNavigatedContentIndex > this.ActiveContentIndex && this.CanNavigateNext;
            }
        }

        private bool _canFinish;

        public bool CanFinish
        {
            get
            {
                return this._canFinish;
            }
            private set
            {
                this._canFinish = value;
                this.OnPropertyChanged("CanFinish");
            }
        }

        private bool _isFinishEanbled;

        /// <summary>
        /// Copied from the active page independently of CanFinish, and false when no page is
        /// active.
        /// </summary>
        public bool IsFinishEnabled
        {
            get
            {
                return _isFinishEanbled;
            }
            private set
            {
                this._isFinishEanbled = value;
                OnPropertyChanged("IsFinishEnabled");
            }
        }

        public EventHandler OnFinished;

        /// <summary>
        /// Only raises OnFinished; it checks neither CanFinish nor IsFinishEnabled and leaves the
        /// active page as it is.
        /// </summary>
        public void Finish(object param)
        {
            Eventer.Raise(this, OnFinished);
        }

        private bool _canCancel;

        public bool CanCancel
        {
            get
            {
                return this._canCancel;
            }
            private set
            {
                this._canCancel = value;
                this.OnPropertyChanged("CanCancel");
            }
        }

        public EventHandler OnCancelled;
        
        /// <summary>
        /// Pages associated through SetAssociation forward this event as their own OnCancelled, but
        /// only while they are active; CanCancel is not checked here.
        /// </summary>
        public void Cancel(object param)
        {
            Eventer.Raise(this, OnCancelled);
        }

        private string _nextText;

        public string NextText
        {
            get
            {
                // A null or empty page text falls back to the Language resource; CancelText and
                // FinishText below follow the same rule.
                if(!string.IsNullOrEmpty(_nextText))
                    return _nextText;
                
                return Language.Next;
            }
            private set
            {
                this._nextText = value;
                this.OnPropertyChanged("NextText");
            }
        }

        private string _cancelText;

        public string CancelText
        {
            get
            {
                if (!string.IsNullOrEmpty(_cancelText))
                    return _cancelText;

                return Language.Cancel;
            }
            private set
            {
                this._cancelText = value;
                this.OnPropertyChanged("CancelText");
            }
        }

        private string _finishText;

        public string FinishText
        {
            get
            {
                if (!string.IsNullOrEmpty(_finishText))
                    return _finishText;

                return Language.Finish;
            }
            private set
            {
                this._finishText = value;
                this.OnPropertyChanged("FinishText");
            }
        }
    }
}
