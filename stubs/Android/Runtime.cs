// Stand-in for the Java binding and annotation types of Mono.Android and AndroidX that the app names.
using System;

namespace Android.Runtime
{
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Method)]
	public sealed class RegisterAttribute : Attribute
	{
		public string Name { get; }

		public RegisterAttribute(string name)
		{
			Name = name;
		}
	}

	public static class ResourceIdManager
	{
		/// <summary>Resource ids here are the ones compiled in, so there is nothing to update.</summary>
		public static void UpdateIdValues()
		{
		}
	}
}

namespace Java.Lang
{
	public class Object : IDisposable
	{
		public void Dispose()
		{
		}
	}
}

namespace Java.Interop
{
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class ExportAttribute : Attribute
	{
	}
}

namespace AndroidX.Annotations
{
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Class)]
	public sealed class MainThreadAttribute : Attribute
	{
	}
}

namespace Android.Graphics
{
	public class Bitmap : Java.Lang.Object
	{
	}

	public struct Color
	{
		public byte A, R, G, B;

		public static Color Transparent => new Color();
	}
}

namespace Android.Widget
{
	public class EditText : Java.Lang.Object
	{
		public Graphics.Color? BackgroundColor { get; private set; }

		public EditText(Content.Context context)
		{
		}

		public void SetBackgroundColor(Graphics.Color color) => BackgroundColor = color;
	}
}
