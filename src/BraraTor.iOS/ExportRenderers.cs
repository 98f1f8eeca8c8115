using BraraTor.iOS.UI.Renderers;
using BraraTor.iOS.UI.Renderers.Effects;
using BraraTor.UI.Controls;
using BraraTor.UI.Controls.Custom.SignaturePad;
using BraraTor.UI.Pages.Base;
using Xamarin.Forms;
using XLabs.Forms.Controls;

// The renderers and the effect of this project that carry no registration of their own.
[assembly: ResolutionGroupName("BraraTor")]
[assembly: ExportEffect(typeof(MiracleUnderlineEffect), "MiracleUnderlineEffect")]
[assembly: ExportRenderer(typeof(MiracleNavigationPage), typeof(MiracleNavigationPageRenderer))]
[assembly: ExportRenderer(typeof(MiraclePagerView), typeof(MiraclePagerViewRenderer))]
[assembly: ExportRenderer(typeof(MiracleEditor), typeof(MiracleEditorRenderer))]
[assembly: ExportRenderer(typeof(MiracleImagePicker), typeof(MiracleImagePickerRenderer))]
[assembly: ExportRenderer(typeof(MiracleUploader), typeof(BraraTor.iOS.UI.Renderers.MiracleUploader.MiracleUploaderRenderer))]
[assembly: ExportRenderer(typeof(MiracleSwitch), typeof(MiracleSwitchRenderer))]
[assembly: ExportRenderer(typeof(MiracleCartesianChart), typeof(MiracleCartesianChartRenderer))]
[assembly: ExportRenderer(typeof(SignaturePadView), typeof(SignaturePadViewRenderer))]
[assembly: ExportRenderer(typeof(MiracleLabel), typeof(MiracleLabelRenderer))]
[assembly: ExportRenderer(typeof(MiracleButton), typeof(MiracleButtonRenderer))]
[assembly: ExportRenderer(typeof(MiracleListView), typeof(MiracleListViewRenderer))]
[assembly: ExportRenderer(typeof(MiracleImage), typeof(MiracleImageRenderer))]
[assembly: ExportRenderer(typeof(MiracleDatePicker), typeof(MiracleDatePickerRenderer))]
[assembly: ExportRenderer(typeof(CheckBox), typeof(MiracleCheckBoxRenderer))]
[assembly: ExportRenderer(typeof(Separator), typeof(MiracleSeparatorRenderer))]
