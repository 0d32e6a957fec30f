/*
 * Draws a bonus card from seven bindable properties, each change either writing one child view
 * directly or calling UpdateCard, which recomputes colours, tints and texts from the current
 * values. The logo and child picture share the grid's top row, the number sits in the middle, and
 * the expiry date and balance share the bottom row at opposite ends. Colours, tints and fonts are
 * set as dynamic resource keys, so a theme change restyles the card without another UpdateCard. A
 * SizeChanged handler keeps the height proportional to whatever width the parent gives.
 */
using System;
using Elvinia.Tickets.Data.Models;
using Elvinia.Tickets.Helpers;
using Elvinia.Tickets.Views.Effects;
using Xamarin.Forms;

namespace Elvinia.Tickets.Views.BonusCard
{
    /// <summary>
    /// The bonus card drawn as a card: its colour by CardType (grey while not IsActive), the logo,
    /// the family club child picture when IsFamilyFilmClubCard, the Number, the ExpiryDate and,
    /// when HasBalance, the Balance as a price. It keeps the card's proportions at any width.
    /// </summary>
    public class BonusCardView : Frame
    {
        /// <summary>
        /// Height over width. For a width of 338 the height is 216; for a width of 300 it is 300 ×
        /// 216 / 338 ≈ 191.7.
        /// </summary>
        public const double AspectRatio = 216d / 338d;

        /// <summary>
        /// Changing the type only matters together with IsActive, so the whole colour set is
        /// recomputed rather than one value.
        /// </summary>
        public static readonly BindableProperty CardTypeProperty = BindableProperty.Create(nameof(CardType), typeof(BonusCardType), typeof(BonusCardView), BonusCardType.None,
            propertyChanged: (bindable, oldValue, newValue) => ((BonusCardView)bindable).UpdateCard());

        public static readonly BindableProperty IsActiveProperty = BindableProperty.Create(nameof(IsActive), typeof(bool), typeof(BonusCardView), false,
            propertyChanged: (bindable, oldValue, newValue) => ((BonusCardView)bindable).UpdateCard());

        /// <summary>
        /// Skips UpdateCard and just shows or hides the child picture; the default false matches
        /// the picture's initial IsVisible = false.
        /// </summary>
        public static readonly BindableProperty IsFamilyFilmClubCardProperty = BindableProperty.Create(nameof(IsFamilyFilmClubCard), typeof(bool), typeof(BonusCardView), false,
            propertyChanged: (bindable, oldValue, newValue) => ((BonusCardView)bindable)._childImage.IsVisible = (bool)newValue);

        /// <summary>
        /// Written straight to the label; a null number leaves the label empty.
        /// </summary>
        public static readonly BindableProperty NumberProperty = BindableProperty.Create(nameof(Number), typeof(string), typeof(BonusCardView), null,
            propertyChanged: (bindable, oldValue, newValue) => ((BonusCardView)bindable)._number.Text = (string)newValue);

        /// <summary>
        /// The default DateTime means "no date", and UpdateCard then clears the expiry label
        /// instead of printing it.
        /// </summary>
        public static readonly BindableProperty ExpiryDateProperty = BindableProperty.Create(nameof(ExpiryDate), typeof(DateTime), typeof(BonusCardView), default(DateTime),
            propertyChanged: (bindable, oldValue, newValue) => ((BonusCardView)bindable).UpdateCard());

        public static readonly BindableProperty HasBalanceProperty = BindableProperty.Create(nameof(HasBalance), typeof(bool), typeof(BonusCardView), false,
            propertyChanged: (bindable, oldValue, newValue) => ((BonusCardView)bindable).UpdateCard());

        public static readonly BindableProperty BalanceProperty = BindableProperty.Create(nameof(Balance), typeof(double), typeof(BonusCardView), 0d,
            propertyChanged: (bindable, oldValue, newValue) => ((BonusCardView)bindable).UpdateCard());

        /// <summary>
        /// Tinting is turned on in the constructor, so the colour UpdateCard picks replaces the
        /// picture's own colours.
        /// </summary>
        private readonly Image _logo = new Image { Source = "ic_bonuscard_logo.png", WidthRequest = 120, HeightRequest = 50, HorizontalOptions = LayoutOptions.Start };
        /// <summary>
        /// Placed in the same grid cell as the logo but aligned to the end and top, so the two sit
        /// side by side in the top row.
        /// </summary>
        private readonly Image _childImage = new Image { Source = "ic_bonuscard_ffc_child.png", WidthRequest = 42, HeightRequest = 115, HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Start, IsVisible = false };
        private readonly Label _number = new Label();
        private readonly Label _expiryDate = new Label();
        /// <summary>
        /// End-aligned so it can share the bottom row with the start-aligned expiry date.
        /// </summary>
        private readonly Label _balance = new Label { HorizontalOptions = LayoutOptions.End };

        public BonusCardView()
        {
            CornerRadius = 16;
            HasShadow = false;
            Padding = new Thickness(16);
            TintImage.SetHasTint(_logo, true);
            // Fonts come from resource keys, so they follow the app's resource dictionary.
            _number.SetDynamicResource(Label.FontSizeProperty, "VeryHugeFontSize");
            _number.SetDynamicResource(Label.FontFamilyProperty, "MainFontMedium");
            _expiryDate.SetDynamicResource(Label.FontSizeProperty, "SmallerFontSize");
            _balance.SetDynamicResource(Label.FontSizeProperty, "VeryHugeFontSize");
            _balance.SetDynamicResource(Label.FontFamilyProperty, "MainFontBold");

            var grid = new Grid { RowSpacing = 4 };
            // The star row takes all height left after the two auto rows, pushing the number and
            // the date line to the bottom of the card.
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.Children.Add(_logo, 0, 0);
            grid.Children.Add(_childImage, 0, 0);
            grid.Children.Add(_number, 0, 1);
            grid.Children.Add(_expiryDate, 0, 2);
            grid.Children.Add(_balance, 0, 2);
            Content = grid;

            // Only the height is derived; the width still comes from the parent, so the card
            // scales with its container.
            SizeChanged += (sender, args) => HeightRequest = Width * AspectRatio;
            // Bindable properties do not raise propertyChanged for their default values, so this
            // call is what gives a fresh card its inactive colours and empty texts.
            UpdateCard();
        }

        public BonusCardType CardType
        {
            get => (BonusCardType)GetValue(CardTypeProperty);
            set => SetValue(CardTypeProperty, value);
        }

        public bool IsActive
        {
            get => (bool)GetValue(IsActiveProperty);
            set => SetValue(IsActiveProperty, value);
        }

        public bool IsFamilyFilmClubCard
        {
            get => (bool)GetValue(IsFamilyFilmClubCardProperty);
            set => SetValue(IsFamilyFilmClubCardProperty, value);
        }

        public string Number
        {
            get => (string)GetValue(NumberProperty);
            set => SetValue(NumberProperty, value);
        }

        public DateTime ExpiryDate
        {
            get => (DateTime)GetValue(ExpiryDateProperty);
            set => SetValue(ExpiryDateProperty, value);
        }

        public bool HasBalance
        {
            get => (bool)GetValue(HasBalanceProperty);
            set => SetValue(HasBalanceProperty, value);
        }

        public double Balance
        {
            get => (double)GetValue(BalanceProperty);
            set => SetValue(BalanceProperty, value);
        }

        private void UpdateCard()
        {
            // Inactive wins over type: an inactive black card is still drawn in the free colour.
            // When active, BonusCardBlack and FamilyFilmClub have their own colours, and every
            // other type, None included, falls to the default colour.
            var colorKey = !IsActive ? "BonusCardFreeColor"
                : CardType == BonusCardType.BonusCardBlack ? "BonusCardCBCBlackLightColor"
                : CardType == BonusCardType.FamilyFilmClub ? "BonusCardFFCColor"
                : "BonusCardCBCColor";
            // Dark text is used only on an active family club card; every other case, inactive
            // ones included, uses white.
            var textColorKey = IsActive && CardType == BonusCardType.FamilyFilmClub ? "BlackLightColor" : "WhiteColor";
            SetDynamicResource(BackgroundColorProperty, colorKey);
            foreach (var label in new[] { _number, _expiryDate, _balance })
            {
                label.SetDynamicResource(Label.TextColorProperty, textColorKey);
            }
            // The logo is white only on an active plain BonusCard; it is red on every other type
            // and on any inactive card.
            _logo.SetDynamicResource(TintImage.TintColorProperty, IsActive && CardType == BonusCardType.BonusCard ? "WhiteColor" : "MainRedColor");

            // "d" is the short date pattern of the current culture.
            _expiryDate.Text = ExpiryDate == default(DateTime) ? null : ExpiryDate.ToString("d");
            _balance.IsVisible = HasBalance;
            // The text is cleared as well as hidden when there is no balance.
            _balance.Text = HasBalance ? CurrencyFormatter.Instance.FormatPrice(Balance) : null;
        }
    }
}
