/*
 * Builds a static payment-methods screen with three fixed option tiles (credit, debit and cash)
 * and a list of cards passed in by the caller. Each saved card is shown as a single line of text.
 * Nothing is loaded or saved here; the page only displays what its constructor receives. Pressing
 * back returns to the root of the navigation stack instead of the previous page.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace MauiApp1.Views
{
    public class FormaPagoPage : ContentPage
    {
        /// <summary>
        /// savedCards may be omitted or null, and both cases are treated as an empty list.
        /// </summary>
        public FormaPagoPage(List<CardInfo> savedCards = null)
        {
            Title = "Formas de Pago";
            BackgroundColor = Color.FromHex("#FFFFDEAD");

            var mainLabel = new Label
            {
                Text = "Gestión de Formas de Pago",
                FontSize = 24,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(10),
                TextColor = Colors.Black
            };

            var mainLayout = new StackLayout
            {
                Padding = new Thickness(10),
                Spacing = 10,
                Children =
                {
                    CreatePaymentOption("Tarjeta de Crédito", "credit_card.png"),
                    CreatePaymentOption("Tarjeta de Debito", "credit_card.png"),
                    CreatePaymentOption("Efectivo", "efectivo.png")
                }
            };

            var savedCardsLayout = new StackLayout
            {
                Padding = new Thickness(10),
                Spacing = 10,
                Children =
                { 
                    new Label { FontSize = 20, TextColor = Colors.Black }
                }
            };

          
            // Each card becomes one line formatted as Name - Number - Exp: ExpiryDate, and Number
            // is printed exactly as stored on the CardInfo.
            var cards = savedCards ?? new List<CardInfo>();
            if (cards.Any())
            {
                foreach (var card in cards)
                {
                    savedCardsLayout.Children.Add(new Label
                    {
                        Text = $"{card.Name} - {card.Number} - Exp: {card.ExpiryDate}",
                        FontSize = 18,
                        TextColor = Colors.Black
                    });
                }
            }
            else
            {
                savedCardsLayout.Children.Add(new Label
                {
                    FontSize = 18,
                    TextColor = Colors.Gray
                });
            }

            Content = new ScrollView
            {
                Content = new StackLayout
                {
                    Padding = new Thickness(10),
                    Children =
                    {
                        mainLabel,
                        mainLayout,
                        savedCardsLayout
                    }
                }
            };
        }

        /// <summary>
        /// Returning true marks the back press as handled, so the default single-page pop does not
        /// run; the whole stack is popped to its root instead. The pop task is not awaited because
        /// this override is synchronous.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Navigation.PopToRootAsync();
            return true;
        }

        /// <summary>
        /// Builds one tile: a 24 by 24 icon beside a label, laid out horizontally inside a rounded,
        /// shadowed Frame. The image name is resolved as an app resource.
        /// </summary>
        private View CreatePaymentOption(string text, string imageName)
        {
            var stackLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    new Image { Source = imageName, WidthRequest = 24, HeightRequest = 24, VerticalOptions = LayoutOptions.Center },
                    new Label { Text = text, VerticalOptions = LayoutOptions.Center, Margin = new Thickness(10, 0, 0, 0), TextColor = Colors.Black }
                }
            };

            return new Frame
            {
                Content = stackLayout,
                BackgroundColor = Color.FromHex("#F5F5F5"),
                CornerRadius = 10,
                Padding = new Thickness(10),
                HasShadow = true,
                Margin = new Thickness(0, 5, 0, 5)
            };
        }
    }
}
