/*
 * Sets up dependency injection and the first screen. The constructor registers service
 * implementations on a shared Autofac builder and builds the container once. It then points
 * Xamarin's DependencyResolver at that container, so DependencyService.Resolve calls on pages are
 * served from it. Only after that does it create MainPage inside a NavigationPage, because
 * MainPage resolves its services in its own constructor. The public static RegisterType helpers
 * write to the same builder, so they only count if they run before BuildContainer.
 */
using System;
using System.Collections.Generic;
using Autofac;
using Autofac.Core;
using DorvoTia.Wallet.Services;
using DorvoTia.Wallet.Services.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace DorvoTia.Wallet
{
	public partial class App : Application
	{
		/// <summary>
		/// One static builder is shared by every App instance; Autofac allows Build only once per
		/// builder, so an App constructed a second time keeps the container the first one built.
		/// </summary>
		private static readonly ContainerBuilder builder = new ContainerBuilder();

		public App()
		{
			InitializeComponent();
            RegisterTypes();
            
            try
            {
                // Types the container knows are built by it. For any other type the lambda returns
                // null, which leaves Xamarin's own DependencyService lookup to supply it.
                DependencyResolver.ResolveUsing(type =>
                    container.IsRegistered(type) ? container.Resolve(type) : null);
            }
            catch (Exception exception)
            {
                // ignored
            }

            MainPage = new NavigationPage(new MainPage())
            {
                BackgroundColor = Color.White,
                BarBackgroundColor = Color.FromHex("#00999a"),
                BarTextColor = Color.White
            };
		}

		protected override void OnStart()
		{
		}

		protected override void OnSleep()
		{
		}

		protected override void OnResume()
		{
		}

		/// <summary>
		/// The resolver lambda reads this field at each resolve, so BuildContainer must assign it
		/// before the first page asks for a service.
		/// </summary>
		private static IContainer container;

		private void RegisterTypes()
		{
			RegisterType<IPropertiesService, PropertiesService>();
            // MainPage takes the properties service from DependencyService rather than the container.
            DependencyService.Register<IPropertiesService, PropertiesService>();
            RegisterType<IBarcodeService, BarcodeService>();
            RegisterType<IEncryptionService, EncryptionService>();
            RegisterType<IUserService, UserService>();
            RegisterType<INavigationService, NavigationService>();
            RegisterType<ITicketApiService, TicketApiService>();

            BuildContainer();
        }
        
        public static void RegisterType<T>() where T : class
        {
            builder.RegisterType<T>();
        }

        public static void RegisterType<TInterface, T>() where TInterface : class where T : class, TInterface
        {
            builder.RegisterType<T>().As<TInterface>();
        }

        public static void RegisterTypeWithParameters<T>(Type param1Type, object param1Value, Type param2Type, string param2Name) where T : class
        {
            // The first value is matched to a constructor parameter by type alone. The second is
            // matched by both type and name and resolved from the container, e.g. (typeof(string),
            // "x", typeof(IUserService), "userService") fills any string parameter with "x" and
            // the one named userService from the container. This overload registers T as itself
            // only.
            builder.RegisterType<T>().WithParameters(new List<Autofac.Core.Parameter>
            {
                new TypedParameter(param1Type, param1Value),
                new ResolvedParameter((pi, ctx) => pi.ParameterType == param2Type && pi.Name == param2Name, (pi, ctx) => ctx.Resolve(param2Type))
            });
        }
        public static void RegisterTypeWithParameters<TInterface, T>(Type param1Type, object param1Value, Type param2Type, string param2Name) where TInterface : class where T : class, TInterface
        {
            builder.RegisterType<T>().WithParameters(new List<Autofac.Core.Parameter>
            {
                new TypedParameter(param1Type, param1Value),
                new ResolvedParameter((pi, ctx) => pi.ParameterType == param2Type && pi.Name == param2Name, (pi, ctx) => ctx.Resolve(param2Type))
            }).As<TInterface>();
        }

        public static void BuildContainer()
        {
            container = container ?? builder.Build();
        }
    }
}
