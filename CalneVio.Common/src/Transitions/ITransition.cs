/*
 * Contract for a content transition that checks whether it applies to an old/new content pair,
 * plays on a ContentAdorner and signals completion.
 */
using System;
using System.Windows;
using CalneVio.Common.Adorners;

namespace CalneVio.Common.Transitions
{
    public interface ITransition
    {
        event Action TransitionCompleted;

        Duration Duration { get; }
        bool CanTransition(object oldContent, object newContent);
        void Transition(ContentAdorner adorner, object oldContent, object newContent);
    }
}
