/*
 * Holds the checker's selection state: the loaded products, the chosen product, its environments,
 * the chosen environment and its services, plus user-added proxies and endpoints and the chosen
 * users and services. Choosing a product starts a cascade: it replaces the environment list, which
 * picks an environment, which replaces the service list, and each step raises its change event. A
 * list with one item has that item picked automatically; with several, the item whose name matches
 * the configured default is picked, or none.
 */
using JalviBex.Api;
using JalviBex.Tools.OneClient.ConnectionChecker.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using Default = JalviBex.Tools.OneClient.ConnectionChecker.Configuration.Default;

namespace JalviBex.Tools.OneClient.ConnectionChecker.Model
{
    class Data
    {
        /// <summary>
        /// Default must be assigned before SelectedProduct, because choosing a product and then an
        /// environment reads Default.ProductName and Default.EnvironmentName. No handlers are
        /// attached yet, so the events raised here reach nobody.
        /// </summary>
        public Data(ISettings settings, Default defaultConfig = null)
        {
            InternalProducts = Loader.Load(settings)?.ToArray();
            Default = defaultConfig ?? new Default(settings);

            if (InternalProducts == null)
            {
                SelectedProduct = null;
            }
            else if (InternalProducts.Length == 1)
            {
                SelectedProduct = InternalProducts.First();
            }
            else
            {
                // With several products and no name equal to the default, FirstOrDefault yields
                // null and no environments are loaded.
                SelectedProduct = InternalProducts.Where(p => p.Name == Default.ProductName).FirstOrDefault();
            }
        }

        public Default Default { get; }

        private Product[] InternalProducts { get; }
        public IEnumerable<Product> Products => InternalProducts ?? Enumerable.Empty<Product>();
        private Product _selectedProduct;
        public Product SelectedProduct
        {
            get => _selectedProduct;
            // The change event fires before the environment list is replaced, so
            // SelectedProductChanged handlers still see the previous product's environments. The
            // cascade then raises EnvironmentsChanged, SelectedEnvironmentChanged and
            // ServicesChanged, in that order.
            set
            {
                _selectedProduct = value;
                RaiseEvent(SelectedProductChanged);
                InternalEnvironments = SelectedProduct?.Environments;
            }
        }
        public EventHandler SelectedProductChanged;

        private Environment[] _environments;
        private Environment[] InternalEnvironments
        {
            get => _environments;
            // Setting null, as when the product is cleared, also clears the selected environment
            // and, through it, the service list.
            set
            {
                _environments = value;
                RaiseEvent(EnvironmentsChanged);
                if (InternalEnvironments == null)
                {
                    SelectedEnvironment = null;
                }
                else if (InternalEnvironments.Length == 1)
                {
                    SelectedEnvironment = InternalEnvironments.First();
                }
                else
                {
                    SelectedEnvironment = InternalEnvironments.Where(e => e.Name == Default.EnvironmentName).FirstOrDefault();
                }
            }
        }
        public IEnumerable<Environment> Environments => InternalEnvironments ?? Enumerable.Empty<Environment>();
        public event EventHandler EnvironmentsChanged;

        private Environment _selectedEnvironment;
        public Environment SelectedEnvironment
        {
            get => _selectedEnvironment;
            set
            {
                _selectedEnvironment = value;
                RaiseEvent(SelectedEnvironmentChanged);
                InternalServices = SelectedEnvironment?.Services;
            }
        }
        public EventHandler SelectedEnvironmentChanged;

        private Service[] _services;
        private Service[] InternalServices
        {
            get => _services;
            set
            {
                _services = value;
                RaiseEvent(ServicesChanged);
            }
        }
        public IEnumerable<Service> Services => InternalServices ?? Enumerable.Empty<Service>();
        public event EventHandler ServicesChanged;

        public EventHandler CustomProxiesChanged;
        private readonly List<Uri> _customProxies = new List<Uri>();
        public IEnumerable<Uri> CustomProxies => _customProxies;
        /// <summary>
        /// Duplicates are judged by Uri equality, and a repeated URI returns false without an
        /// event. A null entry can be added once, and the report shows it as no proxy.
        /// </summary>
        public bool AddCustomProxy(Uri uri)
        {
            if (CustomProxies.Contains(uri))
            {
                return false;
            }

            _customProxies.Add(uri);
            RaiseEvent(CustomProxiesChanged);
            return true;
        }
        public bool RemoveCustomProxy(Uri uri)
        {
            if (_customProxies.Remove(uri))
            {
                RaiseEvent(CustomProxiesChanged);
                return true;
            }

            return false;
        }

        public EventHandler CustomEndPointsChanged;
        private readonly List<EndPoint> _customEndPoints = new List<EndPoint>();
        public IEnumerable<EndPoint> CustomEndPoints => _customEndPoints;
        /// <summary>
        /// Endpoints are unique by URI alone, so one with the same URI but different ignore flags
        /// or ignored codes is rejected.
        /// </summary>
        public bool AddCustomEndPoint(EndPoint endPoint)
        {
            if (CustomEndPoints.Any(ep => ep.Uri == endPoint.Uri))
            {
                return false;
            }

            _customEndPoints.Add(endPoint);
            RaiseEvent(CustomEndPointsChanged);
            return true;
        }
        public bool RemoveCustomEndPoint(EndPoint endPoint)
        {
            // Removal also matches by URI only, so passing any endpoint with the stored URI
            // removes the stored instance, whatever its flags.
            var i = _customEndPoints.FindIndex(ep => ep.Uri == endPoint.Uri);

            if (i != -1)
            {
                _customEndPoints.RemoveAt(i);
                RaiseEvent(CustomEndPointsChanged);
                return true;
            }

            return false;
        }

        private UserType[] _selectedUsers;
        public IEnumerable<UserType> SelectedUsers
        {
            get => _selectedUsers ?? Enumerable.Empty<UserType>();
            set
            {
                // The sequence is copied into an array, so later changes to the caller's
                // collection are not seen. Null reads back as empty, and the event fires on every
                // assignment, even when the contents are equal.
                _selectedUsers = value?.ToArray();
                RaiseEvent(SelectedUsersChanged);
            }
        }
        public EventHandler SelectedUsersChanged;

        private Service[] _selectedServices;
        public IEnumerable<Service> SelectedServices
        {
            get => _selectedServices ?? Enumerable.Empty<Service>();
            set
            {
                _selectedServices = value?.ToArray();
                RaiseEvent(SelectedServicesChanged);
            }
        }
        public EventHandler SelectedServicesChanged;

        private void RaiseEvent(EventHandler eventHandler)
        {
            eventHandler?.Invoke(this, EventArgs.Empty);
        }
    }
}
