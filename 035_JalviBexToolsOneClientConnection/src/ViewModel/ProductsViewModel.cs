/*
 * Shows the model's products sorted by name and stores the user's choice directly in the shared
 * Data, so other pages see it at once. A change made to the selection elsewhere is passed on as a
 * property notification. The page can be skipped when exactly one product exists. Moving on still
 * requires a selected product, so a skip halts here while nothing is selected.
 */
using JalviBex.Tools.OneClient.ConnectionChecker.Model;

using System;
using System.Collections.Generic;
using System.Linq;

namespace JalviBex.Tools.OneClient.ConnectionChecker.ViewModel {
    internal class ProductsViewModel : NotifyPropertyChangedBase, IWizardPage {
        readonly Data _data;

        public ProductsViewModel( Data data ) {
            _data = data;
            _data.SelectedProductChanged += ( sender, eventArgs ) => RaisePropertyChanged( nameof( SelectedProduct ) );
        }

        public IEnumerable<Product> Products => _data.Products.OrderBy( p => p.Name );

        public Product SelectedProduct {
            get => _data.SelectedProduct;
            set => _data.SelectedProduct = value;
        }

        public bool CanGoNext => SelectedProduct != null;
        public bool CanSkip => Products.Count() == 1;

        public IEnumerable<NamedCommand> Commands => null;
    }
}
