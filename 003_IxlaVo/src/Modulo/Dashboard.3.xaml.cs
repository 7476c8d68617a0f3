/*
 * Builds, in code, the view for one entry of a recent-sales list. Each call to LoadDataTemplate
 * creates a new tree of labels and binds them to keyed entries of the item's binding context. The
 * returned StackLayout stacks a header row (order id, dash, contact name), the date, a status and
 * value row and a thin divider.
 */
using Xamarin.Forms;

namespace IxlaVo.Modulo
{
    public partial class Dashboard : DraroVio.UI.YsPage
    {
        private sealed partial class UltimasVendasTemplate
        {
            internal Dashboard root;
            internal object[] parentValues;

            internal object LoadDataTemplate()
            {
                var headerLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal
                };

                var orderIdLabel = new Label
                {
                    TextColor = Color.Gray,
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 14
                };
                // Bracketed paths bind through the binding context's indexer, so each item must
                // expose an indexer that accepts these string keys.
                orderIdLabel.SetBinding(Label.TextProperty, new Binding("[PediId]"));
                headerLayout.Children.Add(orderIdLabel);

                var separatorLabel = new Label
                {
                    Text = "-",
                    TextColor = Color.Gray,
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 14
                };
                headerLayout.Children.Add(separatorLabel);

                var contactNameLabel = new Label
                {
                    TextColor = Color.Gray,
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 14
                };
                contactNameLabel.SetBinding(Label.TextProperty, new Binding("[ContNome]"));
                headerLayout.Children.Add(contactNameLabel);

                var dateLabel = new Label
                {
                    FontSize = 14
                };
                // The date gets its own line under the header; day and month are padded to two
                // digits, and the slash follows the culture's date separator.
                dateLabel.SetBinding(Label.TextProperty, new Binding("[PediDataCadastro]", stringFormat: "{0:dd/MM/yyyy}"));

                var detailLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };

                var statusLabel = new Label
                {
                    FontSize = 14,
                    HorizontalOptions = LayoutOptions.Start
                };
                statusLabel.SetBinding(Label.TextProperty, new Binding("[PediStatus]"));
                detailLayout.Children.Add(statusLabel);

                // EndAndExpand lets this label take the leftover width and sit at the right end,
                // while the status stays at the left edge.
                var valueLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.Green,
                    FontSize = 16
                };
                // C2 uses the current culture's currency symbol and two decimals, so 1234.5 shows
                // as $1,234.50 under en-US.
                valueLabel.SetBinding(Label.TextProperty, new Binding("[PediValor]", stringFormat: "{0:C2}"));
                detailLayout.Children.Add(valueLabel);

                // A one-unit line with 10 units of margin above and below separates consecutive
                // items.
                var divider = new BoxView
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    Margin = new Thickness(0, 10),
                    HeightRequest = 1,
                    BackgroundColor = Color.AliceBlue
                };

                // Zero spacing keeps the rows tight, and the 10-unit side margin insets every row
                // from the list edges.
                var dataTemplate = new StackLayout
                {
                    Margin = new Thickness(10, 0),
                    Spacing = 0
                };
                // The order of these Add calls sets the top-to-bottom order of the rows.
                dataTemplate.Children.Add(headerLayout);
                dataTemplate.Children.Add(dateLabel);
                dataTemplate.Children.Add(detailLayout);
                dataTemplate.Children.Add(divider);
                return dataTemplate;
            }
        }
    }
}
