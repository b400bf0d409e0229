/*
 * Mirrors the view's binding context into a Model property of type ViewModelWithProduct, which
 * raises a change notification when set.
 */
using System;
using TraceApp.Abstract;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TraceApp.UserControl
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ProductHeader : ContentView
	{
		public ProductHeader()
		{
			InitializeComponent();
		}


		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();
			// A context of any other type becomes null through the as cast, which clears Model.
			Model = BindingContext as ViewModelWithProduct;
		}

		ViewModelWithProduct model;
		public ViewModelWithProduct Model
		{
			get => model; set
			{
				// Reassigning an equal object, or null over null, raises no notification.
				if (object.Equals(model, value)) return;
				model = value;
				OnPropertyChanged("Model");
			}
		}
	}
}
