// Stand-in for the stock Xamarin.Forms.Platform.iOS view renderers: Button, Label, Image, Editor, Entry, DatePicker, TimePicker, Switch.
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using CoreGraphics;
using Foundation;
using UIKit;

namespace Xamarin.Forms.Platform.iOS
{
    public partial class ButtonRenderer : ViewRenderer<Button, UIButton>
    {
        UIColor defaultTitleColor;

        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null) return;
            if (Control == null)
            {
                SetNativeControl(new UIButton(UIButtonType.RoundedRect));
                defaultTitleColor = Control.TitleColor(UIControlState.Normal);
                Control.TouchUpInside += (sender, args) => ((IButtonController)Element)?.SendClicked();
            }
            UpdateText();
            UpdateFont();
            UpdateTextColor();
            UpdateImage();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            // BorderColor, BorderWidth and BorderRadius are not handled in this stub, unlike
            // Xamarin.Forms.
            if (e.PropertyName == Button.TextProperty.PropertyName) UpdateText();
            else if (e.PropertyName == Button.TextColorProperty.PropertyName) UpdateTextColor();
            else if (e.PropertyName == Button.FontProperty.PropertyName) UpdateFont();
            else if (e.PropertyName == Button.ImageProperty.PropertyName) UpdateImage();
        }

        void UpdateText() { Control.SetTitle(Element.Text, UIControlState.Normal); }

        void UpdateFont() { Control.TitleLabel.Font = Element.Font.ToUIFont(); }

        void UpdateTextColor()
        {
            UIColor color = Element.TextColor == Color.Default ? defaultTitleColor : Element.TextColor.ToUIColor();
            Control.SetTitleColor(color, UIControlState.Normal);
            Control.SetTitleColor(color, UIControlState.Highlighted);
        }

        async void UpdateImage()
        {
            FileImageSource source = Element.Image;
            UIImage image = source == null ? null : await new FileImageSourceHandler().LoadImageAsync(source);
            if (Control != null) Control.SetImage(image, UIControlState.Normal);
        }
    }

    public partial class LabelRenderer : ViewRenderer<Label, UILabel>
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            if (e.NewElement != null)
            {
                if (Control == null) SetNativeControl(new UILabel(CGRect.Empty) { BackgroundColor = UIColor.Clear });
                UpdateText();
                UpdateAlignment();
                Control.Lines = 0;
            }
            base.OnElementChanged(e);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == Label.TextProperty.PropertyName || e.PropertyName == Label.FormattedTextProperty.PropertyName
                || e.PropertyName == Label.TextColorProperty.PropertyName || e.PropertyName == Label.FontProperty.PropertyName)
                UpdateText();
            else if (e.PropertyName == Label.HorizontalTextAlignmentProperty.PropertyName) UpdateAlignment();
        }

        void UpdateText()
        {
            // Formatted text is flattened to a plain string drawn in the label's own font and
            // colour, while Xamarin.Forms builds an attributed string with each span's font and
            // colour. LineBreakMode and VerticalTextAlignment are not applied here either.
            Control.Text = Element.FormattedText != null ? Element.FormattedText.ToString() : Element.Text;
            Control.Font = Element.Font.ToUIFont();
            Control.TextColor = Element.TextColor == Color.Default ? UIColor.Black : Element.TextColor.ToUIColor();
        }

        void UpdateAlignment()
        {
            TextAlignment alignment = Element.HorizontalTextAlignment;
            Control.TextAlignment = alignment == TextAlignment.Center ? UITextAlignment.Center : alignment == TextAlignment.End ? UITextAlignment.Right : UITextAlignment.Left;
        }

        public override SizeRequest GetDesiredSize(double widthConstraint, double heightConstraint)
        {
            SizeRequest result = base.GetDesiredSize(widthConstraint, heightConstraint);
            result.Minimum = new Size(Math.Min(10, result.Request.Width), result.Request.Height);
            return result;
        }
    }

    public partial class ImageRenderer : ViewRenderer<Image, UIImageView>
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Image> e)
        {
            if (e.NewElement != null)
            {
                if (Control == null) SetNativeControl(new UIImageView(CGRect.Empty) { ContentMode = UIViewContentMode.ScaleAspectFit, ClipsToBounds = true });
                UpdateAspect();
                UpdateImage();
            }
            base.OnElementChanged(e);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == Image.SourceProperty.PropertyName) UpdateImage();
            else if (e.PropertyName == Image.AspectProperty.PropertyName) UpdateAspect();
        }

        void UpdateAspect()
        {
            Aspect aspect = Element.Aspect;
            Control.ContentMode = aspect == Aspect.Fill ? UIViewContentMode.ScaleToFill
                : aspect == Aspect.AspectFill ? UIViewContentMode.ScaleAspectFill : UIViewContentMode.ScaleAspectFit;
        }

        // A file loads at once; a download or stream shows on the main thread when it arrives.
        void UpdateImage()
        {
            ImageSource source = Element.Source;
            IImageSourceHandler handler = StreamImagesourceHandler.For(source);
            if (handler == null)
            {
                Control.Image = null;
                return;
            }
            // IsLoading is never set in this stub, while Xamarin.Forms marks the image as loading
            // until the handler finishes.
            Task<UIImage> load = handler.LoadImageAsync(source);
            Action<Task<UIImage>> show = t =>
            {
                if (Control == null || Element == null || Element.Source != source) return;
                Control.Image = t.Status == TaskStatus.RanToCompletion ? t.Result : null;
                ((IVisualElementController)Element).NativeSizeChanged();
            };
            if (load.IsCompleted) show(load);
            else load.ContinueWith(t => MainQueue.Post(() => show(t)));
        }
    }

    public partial class EditorRenderer : ViewRenderer<Editor, UITextView>
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null) return;
            if (Control == null)
            {
                SetNativeControl(new UITextView(CGRect.Empty));
                Control.Changed += (sender, args) => Element?.SetValueFromRenderer(Editor.TextProperty, Control.Text);
                Control.Started += (sender, args) => Element?.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
                Control.Ended += (sender, args) =>
                {
                    if (Element == null) return;
                    Element.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
                    Element.SendCompleted();
                };
            }
            UpdateText();
            UpdateFont();
            UpdateTextColor();
            // Keyboard is not applied here and no Done accessory bar is added on phones, unlike
            // Xamarin.Forms.
            Control.Editable = Element.IsEnabled;
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == Editor.TextProperty.PropertyName) UpdateText();
            else if (e.PropertyName == Editor.TextColorProperty.PropertyName) UpdateTextColor();
            else if (e.PropertyName == Editor.FontSizeProperty.PropertyName || e.PropertyName == Editor.FontFamilyProperty.PropertyName
                || e.PropertyName == Editor.FontAttributesProperty.PropertyName) UpdateFont();
            else if (e.PropertyName == VisualElement.IsEnabledProperty.PropertyName) Control.Editable = Element.IsEnabled;
        }

        void UpdateText()
        {
            if (Control.Text != Element.Text) Control.Text = Element.Text;
        }

        void UpdateFont() { Control.Font = Font.OfSize(Element.FontFamily, Element.FontSize).WithAttributes(Element.FontAttributes).ToUIFont(); }

        void UpdateTextColor() { Control.TextColor = Element.TextColor == Color.Default ? UIColor.Black : Element.TextColor.ToUIColor(); }
    }

    public partial class EntryRenderer : ViewRenderer<Entry, UITextField>
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null) return;
            if (Control == null)
            {
                SetNativeControl(new UITextField(CGRect.Empty) { BorderStyle = UITextBorderStyle.RoundedRect });
                Control.EditingChanged += (sender, args) => Element?.SetValueFromRenderer(Entry.TextProperty, Control.Text);
                Control.EditingDidBegin += (sender, args) => Element?.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
                Control.EditingDidEnd += (sender, args) => Element?.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
            }
            // In this stub the return key neither sends Completed nor dismisses the keyboard, and
            // IsPassword, Keyboard, font and text alignment are ignored, unlike Xamarin.Forms.
            Update();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == Entry.TextProperty.PropertyName || e.PropertyName == Entry.TextColorProperty.PropertyName
                || e.PropertyName == Entry.PlaceholderProperty.PropertyName) Update();
        }

        void Update()
        {
            if (Control.Text != Element.Text) Control.Text = Element.Text;
            Control.TextColor = Element.TextColor == Color.Default ? UIColor.Black : Element.TextColor.ToUIColor();
            Control.Placeholder = Element.Placeholder;
        }
    }

    // A text field whose input view is a UIDatePicker; the field shows the value in Format.
    public abstract partial class PickerFieldRenderer<TView> : ViewRenderer<TView, UITextField> where TView : View
    {
        protected UIDatePicker Picker { get; private set; }

        protected void CreateField(UIDatePickerMode mode)
        {
            // The picker's input view gets no Done toolbar here, while in Xamarin.Forms such a
            // toolbar closes the picker.
            Picker = new UIDatePicker { Mode = mode };
            Picker.ValueChanged += (sender, args) => { if (Element != null) PickerChanged((DateTime)Picker.Date); };
            var field = new UITextField(CGRect.Empty) { BorderStyle = UITextBorderStyle.RoundedRect, InputView = Picker };
            field.EditingDidBegin += (sender, args) => Element?.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
            field.EditingDidEnd += (sender, args) => Element?.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
            SetNativeControl(field);
        }

        protected abstract void PickerChanged(DateTime value);

        protected void SetTextColor(Color color) { Control.TextColor = color == Color.Default ? UIColor.Black : color.ToUIColor(); }
    }

    public partial class DatePickerRenderer : PickerFieldRenderer<DatePicker>
    {
        protected override void OnElementChanged(ElementChangedEventArgs<DatePicker> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null) return;
            if (Control == null) CreateField(UIDatePickerMode.Date);
            // MinimumDate and MaximumDate are not passed to the native picker in this stub, unlike
            // Xamarin.Forms.
            UpdateDate();
            SetTextColor(Element.TextColor);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == DatePicker.DateProperty.PropertyName || e.PropertyName == DatePicker.FormatProperty.PropertyName) UpdateDate();
            else if (e.PropertyName == DatePicker.TextColorProperty.PropertyName) SetTextColor(Element.TextColor);
        }

        protected override void PickerChanged(DateTime value) { Element.SetValueFromRenderer(DatePicker.DateProperty, value.Date); }

        void UpdateDate()
        {
            Picker.Date = (NSDate)DateTime.SpecifyKind(Element.Date, DateTimeKind.Utc);
            Control.Text = Element.Date.ToString(Element.Format);
        }
    }

    public partial class TimePickerRenderer : PickerFieldRenderer<TimePicker>
    {
        protected override void OnElementChanged(ElementChangedEventArgs<TimePicker> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null) return;
            if (Control == null) CreateField(UIDatePickerMode.Time);
            UpdateTime();
            SetTextColor(Element.TextColor);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == TimePicker.TimeProperty.PropertyName || e.PropertyName == TimePicker.FormatProperty.PropertyName) UpdateTime();
            else if (e.PropertyName == TimePicker.TextColorProperty.PropertyName) SetTextColor(Element.TextColor);
        }

        protected override void PickerChanged(DateTime value) { Element.SetValueFromRenderer(TimePicker.TimeProperty, value.TimeOfDay); }

        void UpdateTime()
        {
            DateTime time = DateTime.Today.Add(Element.Time);
            Picker.Date = (NSDate)DateTime.SpecifyKind(time, DateTimeKind.Utc);
            Control.Text = time.ToString(Element.Format);
        }
    }

    public partial class SwitchRenderer : ViewRenderer<Switch, UISwitch>
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Switch> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null) return;
            if (Control == null)
            {
                SetNativeControl(new UISwitch(CGRect.Empty));
                Control.ValueChanged += (sender, args) => Element?.SetValueFromRenderer(Switch.IsToggledProperty, Control.On);
            }
            Control.On = Element.IsToggled;
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == Switch.IsToggledProperty.PropertyName) Control.SetState(Element.IsToggled, true);
        }
    }
}
