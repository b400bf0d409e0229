/*
 * A ContentView that wraps a child Entry and exposes bindable properties for a title, text, a
 * validity flag, colors and a tail image source. Each wrapper property reads through GetValue,
 * returns early when the new value equals the current one, then calls SetValue and raises
 * OnPropertyChanged. Title and the two entry colors are registered with static callbacks that copy
 * their values onto the Entry, so changing them by binding or in code updates that child control.
 * The other properties have no callback here.
 */
using System;
using TraceApp.Extensions;
using TraceApp.Resx;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TraceApp.UserControl
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ValidateLabel : ContentView,System.ComponentModel.INotifyPropertyChanged
	{
		/// <summary>
		/// Defaults to green and binds two-way, so a change made inside the view flows back to the
		/// bound source.
		/// </summary>
		public static readonly BindableProperty ValidateBackgroundColorProperty =
			BindableProperty.Create(
				"ValidateBackgroundColor",
				typeof(Color),
				typeof(ValidateLabel), Color.Green,
				BindingMode.TwoWay,
				propertyChanged: null);
		public Color ValidateBackgroundColor
		{
			get { return (Color)GetValue(ValidateBackgroundColorProperty); }
			set
			{
				// A repeated assignment returns before SetValue, so it raises no extra
				// PropertyChanged.
				if (ValidateBackgroundColor == value)
					return;
				
				SetValue(ValidateBackgroundColorProperty, value);
				OnPropertyChanged(nameof(ValidateBackgroundColor));
			}
		}

		public static readonly BindableProperty IsValidProperty =
			BindableProperty.Create(
				nameof(IsValid),
				typeof(bool),
				typeof(ValidateLabel), false,
				BindingMode.TwoWay,
				propertyChanged: null);
		public bool IsValid
		{
			get { return (bool)GetValue(IsValidProperty); }
			set
			{
				if (IsValid == value)
					return;
				
				SetValue(IsValidProperty, value);
				OnPropertyChanged(nameof(IsValid));
			}
		}

		public static readonly BindableProperty TitleProperty =
			BindingExtensions.CreateWithEvent(
				nameof(TitleProperty),
				typeof(string),
				typeof(ValidateLabel), 
				TitleCallBack);

		/// <summary>
		/// Runs on every change of TitleProperty, including binding changes that bypass the Title
		/// setter, and forwards to the instance so the placeholder is refreshed.
		/// </summary>
		static void TitleCallBack(BindableObject bindable, object oldvalue, object newvalue)
		{
			((ValidateLabel)bindable).TitleChanged();
		}
		
		public string Title
		{
			get { return (string)GetValue(TitleProperty); }
			set
			{
				// The comparison is ordinal, so values that differ only in letter case count as a
				// change.
				if (string.Equals(Title, value, StringComparison.Ordinal))
				return;
				
				SetValue(TitleProperty, value);
				OnPropertyChanged(nameof(Title));
			}
		}

		public static readonly BindableProperty TextProperty =
			BindableProperty.Create(
				"Text",
				typeof(string),
				typeof(ValidateLabel), string.Empty,
				BindingMode.TwoWay,
				propertyChanged: null);
		public string Text
		{
			get { return (string)GetValue(TextProperty); }
			set
			{
				if (string.Equals(Text, value, StringComparison.Ordinal))
					return;
				
				SetValue(TextProperty, value);
				OnPropertyChanged(nameof(Text));
			}
		}
		
		/// <summary>
		/// Uses the same EntryBackgroundCallBack as EntryTextColorProperty, so a change to either
		/// color reapplies both.
		/// </summary>
		public static readonly BindableProperty EntryBackgroundColorProperty = BindingExtensions.CreateWithEvent(
			nameof(EntryBackgroundColor), typeof(Color?),
			typeof(ValidateLabel),
			EntryBackgroundCallBack);
		public Color? EntryTextColor
		{
			get { return (Color?)GetValue(EntryTextColorProperty); }
			set
			{
				// Equals on the boxed nullable treats two nulls as equal, so clearing a color that
				// is already null does nothing.
				if (Equals(EntryTextColor, value))
					return;
				
				SetValue(EntryTextColorProperty, value);
				OnPropertyChanged(nameof(EntryTextColor));
			}
		}

		public static readonly BindableProperty EntryTextColorProperty = 
			BindingExtensions.CreateWithEvent(
				nameof(EntryTextColor),
				typeof(Color?),
				typeof(ValidateLabel),
				EntryBackgroundCallBack);
		public Color? EntryBackgroundColor
		{
			get { return (Color?)GetValue(EntryBackgroundColorProperty); }
			set
			{
				if (Equals(EntryBackgroundColor, value))
					return;
				
				SetValue(EntryBackgroundColorProperty, value);
				OnPropertyChanged(nameof(EntryBackgroundColor));
			}
		}
		
		static void EntryBackgroundCallBack(BindableObject bindable, object oldvalue, object newvalue)
		{
			((ValidateLabel)bindable).EntryBackgroundChanged();
		}
		
		public ValidateLabel()
		{
			// InitializeComponent builds the XAML tree, including the Entry that the change
			// callbacks write to.
			InitializeComponent();
		}
		
		void EntryBackgroundChanged()
		{
			// A null color leaves the Entry's current value unchanged. For example, setting only
			// EntryTextColor to red makes the text and the placeholder red while the background
			// keeps its value.
			if(EntryBackgroundColor != null)
				Entry.BackgroundColor = (Color)EntryBackgroundColor;
			if (EntryTextColor != null)
			{
				Entry.TextColor = (Color)EntryTextColor;
				Entry.PlaceholderColor = (Color)EntryTextColor;
			}
		}

		void TitleChanged()
		{
			// Title is shown only as the Entry's placeholder text.
			Entry.Placeholder = Title;
		}
		
		/// <summary>
		/// OneWay by default and given no default value, so it stays null until set.
		/// </summary>
		public static readonly BindableProperty TailImageSourceProperty = BindableProperty.Create(
			nameof(TailImageSource), typeof(string),
			typeof(ValidateLabel),
			defaultBindingMode: BindingMode.OneWay);
		public string TailImageSource
		{
			get { return (string) GetValue(TailImageSourceProperty); }
			set
			{
				if (string.Equals(TailImageSource, value, StringComparison.Ordinal))
					return;
					
				SetValue(TailImageSourceProperty, value);
				OnPropertyChanged(nameof(TailImageSource));
			}
		}
	}
}
