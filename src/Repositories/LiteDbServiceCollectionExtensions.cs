using System;
using System.Collections.Generic;
using CalmeRel.Models;
using LiteDB;
using Microsoft.Extensions.DependencyInjection;

namespace CalmeRel.Repositories
{
    /// <summary>
    /// Where the settings database lives and the password it is encrypted with.
    /// </summary>
    public class LiteDbOptions
    {
        public string FilePath { get; set; }

        public string Password { get; set; }
    }

    public static class LiteDbServiceCollectionExtensions
    {
        /// <summary>
        /// An entity's Id is null until it is first stored. LiteDB writes a null Id as a null _id,
        /// which it refuses, so the _id is left out and the database numbers the row.
        /// </summary>
        private class EntityMapper : BsonMapper
        {
            public override BsonDocument ToDocument(Type type, object entity)
            {
                var document = base.ToDocument(type, entity);
                if (document.TryGetValue("_id", out var id) && id.IsNull)
                    document.Remove("_id");
                return document;
            }
        }

        /// <summary>
        /// Opens the program's one database and registers it as ILiteDatabase; Context works on the
        /// same instance.
        /// </summary>
        public static IServiceCollection AddLiteDb(this IServiceCollection services, Action<LiteDbOptions> configure)
        {
            var options = new LiteDbOptions();
            configure(options);

            // Versions are stored as text, since System.Version has no parameterless constructor
            // for the mapper to build it with.
            var mapper = new EntityMapper();
            mapper.RegisterType(version => version.ToString(), bson => Version.Parse(bson.AsString));

            // Dates come back as UTC, as the server's times (ServerTime) are.
            var database = new LiteDatabase(new ConnectionString { Filename = options.FilePath, Password = options.Password }, mapper) { UtcDate = true };
            Context.Database = database;

            return services.AddSingleton<ILiteDatabase>(database);
        }

        /// <summary>
        /// Stores each default setting whose Id the local settings lack; stored values are kept.
        /// </summary>
        public static IServiceCollection AddDefaultSettings(this IServiceCollection services, List<Setting> settings)
        {
            var repository = new LocalSettingRepository(Context.Database);
            foreach (var setting in settings)
            {
                if (repository.FindById(setting.Id) == null)
                    repository.Add(setting);
            }

            return services;
        }
    }
}
