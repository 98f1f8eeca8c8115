namespace BraraTor.iOS.UI.Renderers
{
    using XLabs.Forms.Controls;

    /// <summary>
    /// Defines the <see cref="SeparatorRenderer"/> that is used to render a line based
    /// upon the type of <see cref="SeparatorType"/>.
    /// </summary>
    public class MiracleSeparatorRenderer : SeparatorRenderer
    {

    }
}
