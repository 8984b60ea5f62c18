/*
 * Keeps an ordered list of tips and exposes the first still-valid one as ActiveTip. It recomputes
 * that choice when a tip is added or when any tip's validity or closed state changes.
 * ActiveTipChanged lets listeners react to the new choice.
 */
using System;
using CalneVio.Common.Resources;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Torrora.Common.Utilities.Events;

namespace CalneVio.Common.ViewModel
{
    public class TipCollectionViewModel : ViewModelBase
    {
        #region Backing properties

        private TipViewModel _activeTip;

        #endregion

        private readonly List<TipViewModel> _tips = new List<TipViewModel>();

        public void AddTip(TipViewModel newTip)
        {
            // Null is ignored; the same tip added twice is listed and subscribed twice.
            if (newTip == null) 
                return;

            _tips.Add(newTip);
            newTip.PropertyChanged += OnTipPropertyChanged;

            CheckActiveTip();
        }

        #region Properties

        /// <summary>
        /// This is updated automatically when tips become invalid.
        /// </summary>
        public TipViewModel ActiveTip
        {
            get { return _activeTip; }
            set
            {
                // Reassigning the current tip raises nothing. When no tip is valid, the value
                // becomes null.
                if (_activeTip != value)
                {
                    _activeTip = value;
                    OnPropertyChanged("ActiveTip");
                    Eventer.Raise(this, ActiveTipChanged);
                }
            }
        }

        #endregion

        #region Event Raising

        public event EventHandler ActiveTipChanged;

        #endregion

        #region Event Handlers

        private void OnTipPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "IsValid":
                // HasUserClosed is watched too, because closing a tip changes IsValid without
                // raising a change for IsValid.
                case "HasUserClosed":
                    CheckActiveTip();
                    return;
                default:
                    return;
            }
        }

        #endregion

        #region Methods

        private void CheckActiveTip()
        {
            // Insertion order decides: an earlier valid tip wins over later ones.
            ActiveTip = _tips.FirstOrDefault(tip => tip.IsValid);
        }

        #endregion
    }
}
