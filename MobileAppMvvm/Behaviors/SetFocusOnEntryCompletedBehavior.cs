/*
 * Moves focus to another element when the user completes input in an Entry, which raises its
 * Completed event. The target is a bindable property, so it can be set or bound like any other
 * property. The handler is added on attach and removed on detach, so the behavior stops reacting
 * once detached.
 */
using System;
using Xamarin.Forms;

namespace MobileAppMvvm.Behaviors
{
    public class SetFocusOnEntryCompletedBehavior : BehaviorBase<Entry>
    {
        public static readonly BindableProperty TargetElementProperty =
           BindableProperty.Create(nameof(TargetElement), typeof(VisualElement), typeof(SetFocusOnEntryCompletedBehavior), defaultValue: null);
        
        public VisualElement TargetElement
        {
            get { return (VisualElement)this.GetValue(TargetElementProperty); }
            set
            {
                // Skips storing the value and raising the change notification when the new target
                // equals the current one.
                if (object.Equals(this.TargetElement, value)) return;

                this.SetValue(TargetElementProperty, value);
                this.OnPropertyChanged(nameof(TargetElement));
            }
        }

        protected override void OnAttachedTo(Entry bindable)
        {
            base.OnAttachedTo(bindable);
            AssociatedObject.Completed += Entry_Completed;
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            AssociatedObject.Completed -= Entry_Completed;
            base.OnDetachingFrom(bindable);
        }

        private void Entry_Completed(object sender, EventArgs e)
        {
            // Does nothing while no target is set.
            this.TargetElement?.Focus();
        }
    }
}
