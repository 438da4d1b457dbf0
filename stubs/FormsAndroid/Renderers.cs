// Stand-in for Xamarin.Forms' Android renderers (Xamarin.Forms.Platform.Android): each makes the
// stand-in native view of its element and hands both to OnElementChanged.
using System;
using Android.Content;
using Android.Widget;

namespace Xamarin.Forms
{
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public sealed class ExportRendererAttribute : HandlerAttribute
	{
		public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
		{
		}
	}
}

namespace Xamarin.Forms.Platform.Android
{
	public interface IVisualElementRenderer : IRegisterable
	{
		void SetElement(VisualElement element);
	}

	public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
	{
		public TElement OldElement { get; }
		public TElement NewElement { get; }

		public ElementChangedEventArgs(TElement oldElement, TElement newElement)
		{
			OldElement = oldElement;
			NewElement = newElement;
		}
	}

	public abstract class ViewRenderer<TView, TNativeView> : IVisualElementRenderer where TView : View where TNativeView : class
	{
		protected Context Context { get; }
		public TView Element { get; private set; }
		public TNativeView Control { get; private set; }

		protected ViewRenderer(Context context)
		{
			Context = context;
		}

		public void SetElement(VisualElement element)
		{
			var oldElement = Element;
			Element = (TView)element;
			OnElementChanged(new ElementChangedEventArgs<TView>(oldElement, Element));
		}

		protected virtual void OnElementChanged(ElementChangedEventArgs<TView> e)
		{
		}

		protected void SetNativeControl(TNativeView control) => Control = control;
	}

	public class WebViewRenderer : ViewRenderer<WebView, global::Android.Webkit.WebView>
	{
		public WebViewRenderer(Context context) : base(context)
		{
		}

		protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
		{
			base.OnElementChanged(e);
			// Each element change makes a new native web view, and only a URL source is loaded. In
			// Xamarin.Forms the renderer keeps an existing control and also loads HTML sources.
			SetNativeControl(new global::Android.Webkit.WebView(Context));
			if (e.NewElement.Source is UrlWebViewSource source)
				Control.LoadUrl(source.Url);
		}
	}

	public class EntryRenderer : ViewRenderer<Entry, EditText>
	{
		static VisualElement focused;

		public EntryRenderer(Context context) : base(context)
		{
		}

		protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
		{
			base.OnElementChanged(e);
			SetNativeControl(new EditText(Context));
			e.NewElement.FocusChangeRequested += OnFocusChangeRequested;
		}

		/// <summary>Moves the focus as Android does: the entry that had it loses it first.</summary>
		void OnFocusChangeRequested(object sender, VisualElement.FocusRequestArgs e)
		{
			var previous = focused;
			focused = e.Focus ? Element : null;
			if (e.Focus && previous != null && previous != Element)
				((IElementController)previous).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
			((IElementController)Element).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, e.Focus);
			e.Result = true;
		}
	}
}
