// Remplaçant de CommunityToolkit.Maui (non servi ici) : seuls les membres que l'app appelle.
using System.Globalization;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Behaviors")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Converters")]

namespace CommunityToolkit.Maui
{
	public static class AppBuilderExtensions
	{
		// Les comportements et convertisseurs se créent depuis le XAML : rien à enregistrer
		public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder) => builder;
	}
}

namespace CommunityToolkit.Maui.Behaviors
{
	[Flags]
	public enum ValidationFlags
	{
		None = 0,
		ValidateOnAttaching = 1,
		ValidateOnFocusing = 2,
		ValidateOnUnfocusing = 4,
		ValidateOnValueChanged = 8,
		ForceMakeValidWhenFocused = 16,
	}

	// Valide le texte de l'entrée comme un nombre et lui applique le style valide ou invalide
	public class NumericValidationBehavior : Behavior<InputView>
	{
		public static readonly BindableProperty InvalidStyleProperty = BindableProperty.Create(nameof(InvalidStyle), typeof(Style), typeof(NumericValidationBehavior));
		public static readonly BindableProperty ValidStyleProperty = BindableProperty.Create(nameof(ValidStyle), typeof(Style), typeof(NumericValidationBehavior));
		public static readonly BindableProperty FlagsProperty = BindableProperty.Create(nameof(Flags), typeof(ValidationFlags), typeof(NumericValidationBehavior), ValidationFlags.ValidateOnUnfocusing | ValidationFlags.ForceMakeValidWhenFocused);
		public static readonly BindableProperty MinimumValueProperty = BindableProperty.Create(nameof(MinimumValue), typeof(double), typeof(NumericValidationBehavior), double.NegativeInfinity);
		public static readonly BindableProperty MaximumValueProperty = BindableProperty.Create(nameof(MaximumValue), typeof(double), typeof(NumericValidationBehavior), double.PositiveInfinity);
		public static readonly BindableProperty MaximumDecimalPlacesProperty = BindableProperty.Create(nameof(MaximumDecimalPlaces), typeof(int), typeof(NumericValidationBehavior), int.MaxValue);

		public Style InvalidStyle { get => (Style)GetValue(InvalidStyleProperty); set => SetValue(InvalidStyleProperty, value); }
		public Style ValidStyle { get => (Style)GetValue(ValidStyleProperty); set => SetValue(ValidStyleProperty, value); }
		public ValidationFlags Flags { get => (ValidationFlags)GetValue(FlagsProperty); set => SetValue(FlagsProperty, value); }
		public double MinimumValue { get => (double)GetValue(MinimumValueProperty); set => SetValue(MinimumValueProperty, value); }
		public double MaximumValue { get => (double)GetValue(MaximumValueProperty); set => SetValue(MaximumValueProperty, value); }
		public int MaximumDecimalPlaces { get => (int)GetValue(MaximumDecimalPlacesProperty); set => SetValue(MaximumDecimalPlacesProperty, value); }

		/// <summary>
		/// IsValid here is a plain property, so bindings to it never receive updates. In the
		/// toolkit it is a bindable property that a view can bind to.
		/// </summary>
		public bool IsValid { get; private set; }

		protected override void OnAttachedTo(InputView bindable)
		{
			base.OnAttachedTo(bindable);
			bindable.TextChanged += TexteChange;
			bindable.Focused += Focus;
			bindable.Unfocused += PerteFocus;
			if (Flags.HasFlag(ValidationFlags.ValidateOnAttaching)) Valide(bindable);
		}

		protected override void OnDetachingFrom(InputView bindable)
		{
			bindable.TextChanged -= TexteChange;
			bindable.Focused -= Focus;
			bindable.Unfocused -= PerteFocus;
			base.OnDetachingFrom(bindable);
		}

		void TexteChange(object sender, TextChangedEventArgs e)
		{
			if (Flags.HasFlag(ValidationFlags.ValidateOnValueChanged)) Valide((InputView)sender);
		}

		void Focus(object sender, FocusEventArgs e)
		{
			if (Flags.HasFlag(ValidationFlags.ForceMakeValidWhenFocused)) Applique((InputView)sender, true);
			else if (Flags.HasFlag(ValidationFlags.ValidateOnFocusing)) Valide((InputView)sender);
		}

		void PerteFocus(object sender, FocusEventArgs e)
		{
			if (Flags.HasFlag(ValidationFlags.ValidateOnUnfocusing)) Valide((InputView)sender);
		}

		// Nombre dans [MinimumValue, MaximumValue] avec au plus MaximumDecimalPlaces décimales
		public bool EstValide(string in_texte)
		{
			string texte = in_texte?.Trim() ?? "";
			if (!double.TryParse(texte, NumberStyles.Float, CultureInfo.CurrentCulture, out double valeur)) return false;
			string separateur = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
			int decimales = texte.Contains(separateur) ? texte.Length - texte.IndexOf(separateur) - separateur.Length : 0;
			return valeur >= MinimumValue && valeur <= MaximumValue && decimales <= MaximumDecimalPlaces;
		}

		void Valide(InputView in_vue) => Applique(in_vue, EstValide(in_vue.Text));

		void Applique(InputView in_vue, bool in_valide)
		{
			IsValid = in_valide;
			Style style = in_valide ? ValidStyle : InvalidStyle;
			if (style != null) in_vue.Style = style;
		}
	}
}

namespace CommunityToolkit.Maui.Converters
{
	public class ByteArrayToImageSourceConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
			=> value is byte[] octets ? ImageSource.FromStream(() => new MemoryStream(octets)) : null;

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
			=> throw new NotSupportedException();
	}

	public class InvertedBoolConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is bool b ? !b : throw new ArgumentException("booléen attendu", nameof(value));

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Convert(value, targetType, parameter, culture);
	}
}
