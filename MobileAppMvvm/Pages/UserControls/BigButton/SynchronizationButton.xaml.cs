/*
 * A tappable Xamarin.Forms content view shows a header label and a description label over a
 * background element, and it acts as a large button. The description text and the command are
 * bindable properties stored through GetValue and SetValue. The header text, font sizes and colors
 * are not stored here; they are read from and written to the child elements directly. A tap raises
 * Clicked first and then runs the command if it allows execution. The forwarding properties read
 * those child elements, so they work only after the constructor's InitializeComponent call.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileAppMvvm.Pages.UserControls.BigButton
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SynchronizationButton : ContentView
    {
        /// <summary>
        /// Registered with no default value, so the description starts as null and the label shows
        /// nothing until the property is set.
        /// </summary>
        public static readonly BindableProperty BtnDescriptionTextProperty = BindableProperty.Create(
        nameof(BtnDescriptionText),
        typeof(string),
        typeof(SynchronizationButton)
        );

        public static readonly BindableProperty CommandProperty = BindableProperty.Create(
        nameof(Command),
        typeof(ICommand),
        typeof(SynchronizationButton)
        );

        public event EventHandler Clicked;

        public string BtnDescriptionText
        {
            get { return (string)GetValue(BtnDescriptionTextProperty); }

            set
            {
                // The ordinal check skips both the write and the extra change notification when
                // the text is unchanged.
                if (string.Equals(BtnDescriptionText, value, StringComparison.Ordinal))
                {
                    return;
                }
                SetValue(BtnDescriptionTextProperty, value);
                OnPropertyChanged(nameof(BtnDescriptionText));
            }
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);

            set
            {
                if (Equals(Command, value)) return;

                SetValue(CommandProperty, value);
                OnPropertyChanged(nameof(Command));
            }
        }

        /// <summary>
        /// This is not a bindable property, because the label's FontSize is its only storage, so it
        /// cannot be the target of a binding.
        /// </summary>
        public double HeaderTextSize
        {
            get => BtnHeader.FontSize;

            set
            {
                if (HeaderTextSize == value)
                {
                    return;
                }
                BtnHeader.FontSize = value;
                OnPropertyChanged(nameof(HeaderTextSize));
            }
        }

        public double DescriptionTextSize
        {
            get => BtnDescription.FontSize;

            set
            {
                if (DescriptionTextSize == value)
                {
                    return;
                }
                BtnDescription.FontSize = value;
                OnPropertyChanged(nameof(DescriptionTextSize));
            }
        }


        public string BtnHeaderText
        {
            get => BtnHeader.Text;

            set
            {
                if (string.Equals(BtnHeaderText, value, StringComparison.Ordinal)) return;

                BtnHeader.Text = value;
                OnPropertyChanged(nameof(BtnHeaderText));
            }
        }

        /// <summary>
        /// The getter reads only the description label's color, while the setter writes both labels
        /// so that they stay the same.
        /// </summary>
        public Color BtnTextColor
        {
            get => BtnDescription.TextColor;

            set
            {
                if (BtnTextColor == value) return;

                BtnDescription.TextColor = value;
                BtnHeader.TextColor = value;
                OnPropertyChanged(nameof(BtnTextColor));
            }
        }

        public Color BtnBackgroundColor
        {
            get => BtnContent.BackgroundColor;

            set
            {
                if (BtnBackgroundColor == value) return;

                BtnContent.BackgroundColor = value;
                OnPropertyChanged(nameof(BtnBackgroundColor));
            }
        }

        public SynchronizationButton()
        {
            InitializeComponent();

            // The one-way binding, with this view as its source, pushes each change of
            // BtnDescriptionText into the label, and the label never writes back.
            BtnDescription.SetBinding(Label.TextProperty,
                new Binding(nameof(BtnDescriptionText), BindingMode.OneWay, source: this));

            GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    // Clicked subscribers run on every tap, even when no command is set or the
                    // command refuses to run.
                    Clicked?.Invoke(this, EventArgs.Empty);

                    if (Command == null) return;

                    // Null is the parameter for both CanExecute and Execute, so a command that
                    // needs a parameter receives none.
                    if (Command.CanExecute(null)) Command.Execute(null);
                })
            });
        }
    }
}
