/*
 * Wraps an embedded resource path as a bindable ImageSource for display.
 */
using Xamarin.Forms;

namespace TraceApp
{
	public class DemoImage
	{
		public ImageSource Source { get; set; }

		public DemoImage(string path)
		{
			this.Source =  ImageSource.FromResource (path, (System.Reflection.Assembly)null);
		}
	}
}
