using System;
using System.Threading.Tasks;
using Autofac;
using BaseTools.Core.DI;
using BaseTools.Core.Threading;
using Elvinia.Tickets.Data.Bootstrapping;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace Elvinia.Tickets.Data.Tests
{
    /// <summary>
    /// Starts the API stand-in on a free loopback port, points the app's setting at it and builds
    /// the data layer's container the way the app does.
    /// </summary>
    public sealed class ApiFixture : IDisposable
    {
        public ApiFixture()
        {
            Server = ElviniaApi.ElviniaApiServer.Start(0);
            Environment.SetEnvironmentVariable("ELVINIA_API_ADDRESS", ElviniaApi.ElviniaApiServer.AddressOf(Server));

            var builder = new ContainerBuilder();
            builder.RegisterModule<DataBootstrappingModule>();
            builder.RegisterType<InlineMainThread>().As<IMainThreadService>().SingleInstance();
            Container = builder.Build();
            ServiceFactory.Instance = new ServiceFactory(Container);

            // The wallet check asks the current activity, as on the phone.
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity = new Android.App.Activity();
        }

        public WebApplication Server { get; }

        public ElviniaApi.State State => ElviniaApi.ElviniaApiServer.StateOf(Server);

        public IContainer Container { get; }

        public void Dispose()
        {
            Server.DisposeAsync().AsTask().Wait();
        }

        private class InlineMainThread : IMainThreadService
        {
            public bool IsMainThread => true;

            public void BeginPostToMainThread(Action action) => action();
        }
    }

    [CollectionDefinition("Api")]
    public class ApiCollection : ICollectionFixture<ApiFixture>
    {
    }
}
