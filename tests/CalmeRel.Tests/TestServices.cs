/*
 * Builds a dependency-injection container that holds the program's repositories, services and API
 * controller, wired to a password-protected LiteDB file, so tests can resolve real objects. The
 * constructor registers everything, builds the provider and resolves the database. Tests then call
 * Get for what they need and dispose the instance to close the database and the provider.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CalmeRel.Controllers;
using CalmeRel.EndpointFinders;
using CalmeRel.Models;
using CalmeRel.Repositories;
using CalmeRel.Services;
using LiteDB;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

// AddLiteDb sets the program's one database, so tests must not run side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CalmeRel.Tests
{
    /// <summary>
    /// The non-WPF part of App.ConfigureServices, on a new database file.
    /// </summary>
    internal sealed class TestServices : IDisposable
    {
        private readonly ILiteDatabase _database;

        public string DatabasePath { get; }
        public ServiceProvider Provider { get; }

        public TestServices(string databasePath = null)
        {
            // With no path given, each instance gets its own file in the temp folder, named with a
            // 32-hex-digit GUID; passing an earlier instance's DatabasePath reopens that same
            // file.
            DatabasePath = databasePath ?? Path.Combine(Path.GetTempPath(), $"calmerel-{Guid.NewGuid():N}.db");

            var services = new ServiceCollection();
            services.AddMemoryCache();
            services.AddLiteDb(options =>
                {
                    options.FilePath = DatabasePath;
                    options.Password = "test-password";
                })
                .AddDefaultSettings(new List<Setting>
                {
                    new Setting("Username", null) { Id = 1 },
                    new Setting("LastSyncDateTime", 0L) { Id = 3 },
                    new Setting("Theme", 0) { Id = 7 },
                });

            // Singletons are shared by every Get on this instance, while transient registrations
            // are built anew on each call.
            services.AddSingleton<IServerRepository, ServerRepository>();
            services.AddTransient<ILocalSettingRepository, LocalSettingRepository>();
            services.AddSingleton<IServerSettingRepository, ServerSettingRepository>();
            services.AddSingleton<IServiceRepository, ServiceRepository>();
            services.AddTransient<IPlanRepository, PlanRepository>();
            services.AddTransient<ILinkRepository, LinkRepository>();
            services.AddTransient<ITagRepository, TagRepository>();
            services.AddSingleton<IMessageRepository, MessageRepository>();
            services.AddTransient<IEndpointRepository, EndpointRepository>();
            services.AddTransient<IUserRepository, UserRepository>();
            services.AddTransient<ISoftwareUpdateRepository, SoftwareUpdateRepository>();
            services.AddSingleton<IFlurlService, FlurlService>();
            services.AddSingleton<IApiService, ApiService>();
            services.AddSingleton<IApiController, ApiController>();
            services.AddSingleton<IEndpointFinder, GoogleSheetsEndpointFinder>();
            Provider = services.BuildServiceProvider();
            // Resolved eagerly, so Dispose holds the database even when no test asked for it.
            _database = Get<ILiteDatabase>();
        }

        /// <summary>
        /// Throws InvalidOperationException when T has no registration.
        /// </summary>
        public T Get<T>() => Provider.GetRequiredService<T>();

        public void Dispose()
        {
            // The database is closed first, then the provider disposes the disposable services it
            // built.
            _database.Dispose();
            Provider.Dispose();
        }
    }
}
