/*
 * Drives one dot of a PIN-length indicator by filling the Ellipse it is attached to with
 * ActiveColour or InactiveColour as the bound Length changes. Each dot has its own instance and a
 * 1-based Index that is compared with the old and new lengths. Attaching stores the ellipse and
 * copies its BindingContext, and then keeps copying it on every change, so the bindings on Length
 * and the colours resolve against the ellipse's view model. After detaching, the ellipse reference
 * is null and further length changes are ignored.
 */
using Xamarin.Forms;
using Xamarin.Forms.Shapes;

namespace Syrovex.Behaviours
{
    public class PinInputLengthBehaviour : Behavior<Ellipse>
    {
        /// <summary>
        /// Length is two-way, and every change runs OnPinLengthChanged on this instance.
        /// </summary>
        public static readonly BindableProperty LengthProperty = BindableProperty.Create(nameof(Length), typeof(int), typeof(PinInputLengthBehaviour), 0, BindingMode.TwoWay, propertyChanged: OnPinLengthChanged);
        public static readonly BindableProperty ActiveColourProperty = BindableProperty.Create(nameof(ActiveColour), typeof(Color), typeof(PinInputLengthBehaviour), default(Color), BindingMode.TwoWay);
        public static readonly BindableProperty InactiveColourProperty = BindableProperty.Create(nameof(InactiveColour), typeof(Color), typeof(PinInputLengthBehaviour), default(Color), BindingMode.TwoWay);

        Ellipse _ellipse;

        public int Length
        {
            get => (int)GetValue(LengthProperty);
            set => SetValue(LengthProperty, value);
        }

        /// <summary>
        /// Index is a plain property and not bindable. At 0 the dot never changes colour, because
        /// OnPinLengthChanged returns early.
        /// </summary>
        public int Index { get; set; }

        public Color ActiveColour
        {
            get => (Color)GetValue(ActiveColourProperty);
            set => SetValue(ActiveColourProperty, value);
        }

        public Color InactiveColour
        {
            get => (Color)GetValue(InactiveColourProperty);
            set => SetValue(InactiveColourProperty, value);
        }

        protected override void OnAttachedTo(Ellipse bindable)
        {
            _ellipse = bindable;
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += BindingContextChangedEvent;
            base.OnAttachedTo(bindable);
        }

        protected override void OnDetachingFrom(Ellipse bindable)
        {
            _ellipse = null;
            bindable.BindingContextChanged -= BindingContextChangedEvent;
            base.OnDetachingFrom(bindable);
        }

        void BindingContextChangedEvent(object sender, System.EventArgs e)
        {
            var view = sender as View;
            if (view != null)
            {
                BindingContext = view.BindingContext;
            }
        }

        public static void OnPinLengthChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var behavior = (PinInputLengthBehaviour)bindable;
            // Returns early before attach, after detach, or while Index is still 0.
            if (behavior._ellipse == null || behavior.Index == 0) return;
            var newLength = (int)newValue;
            var oldLength = (int)oldValue;
            // Handle backspace present deletes the whole string
            if (oldLength > 1 && newLength == 0)
            {
                // Clearing to 0 from more than one character resets every attached dot. Going from
                // 1 to 0 takes the deletion branch instead, which clears only dot 1.
                behavior._ellipse.Fill = behavior.InactiveColour;
            }
            // Handle addition
            else if (newLength > oldLength && behavior.Index == newLength)
            {
                // Only the dot at the new length fills. For example, going from 3 to 4 fills dot
                // 4, but a jump from 2 to 5 fills only dot 5 and leaves dots 3 and 4 as they were.
                behavior._ellipse.Fill = behavior.ActiveColour;
            }
            // Handle deletion
            else if (newLength < oldLength && behavior.Index == oldLength)
            {
                // Going from 4 to 3 clears only dot 4.
                behavior._ellipse.Fill = behavior.InactiveColour;
            }
        }
    }
}
