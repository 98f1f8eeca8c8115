// Stand-in for AdvancedColorPicker.ColorPickerViewController (AdvancedColorPicker component, iOS).
using System.Threading.Tasks;
using UIKit;

namespace AdvancedColorPicker
{
    public partial class ColorPickerViewController : UIViewController
    {
        TaskCompletionSource<UIColor> done;

        public UIColor SelectedColor { get; set; }

        // Stand-in: the picker on screen, if any (for the input below).
        public static ColorPickerViewController Shown { get; private set; }

        // Presents a picker over parent; the task completes with the colour chosen.
        public static Task<UIColor> PresentAsync(UIViewController parent, string title, UIColor initialColor)
        {
            var picker = new ColorPickerViewController { Title = title, SelectedColor = initialColor };
            picker.done = new TaskCompletionSource<UIColor>();
            Shown = picker;
            parent.PresentViewController(picker, true, null);
            return picker.done.Task;
        }

        // Stand-in input: the user picks this colour and taps Done.
        public void Choose(UIColor color)
        {
            SelectedColor = color;
            Shown = null;
            DismissViewController(true, null);
            done?.TrySetResult(color);
        }
    }
}
