/*
 * Builds address space storage and configuration objects through a SimpleIoc container. The
 * storage path reads a create script chosen by provider plus a fill script, joins them with GO
 * separators, and hands the text to a DbAddressSpaceStorage whose DAL factory is registered in a
 * static container. GetStorageDal reads from that container, so GetStorageInstance or GetAssConfig
 * has to run before it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using AddressSpaceStorage.BLL;
using AddressSpaceStorage.DAL;
using Grid;
using GalaSoft.MvvmLight.Ioc;

namespace AddressSpaceStorage
{
    public class AssException : Exception
    {
        public AssException(string message)
            : base(message)
        {

        }

        public AssException(string message, Exception e)
            : base(message, e)
        {

        }
    }

    public class StorageFactory
    {
        public const string FillDictionatyScriptName = "FillAddressSpace.sql";

        private static SimpleIoc _container;

        /// <summary>
        /// Создает экземпляр хранилища адресного пространства
        /// </summary>
        /// <param name="pathToScripts">Путь к папке со скриптами базы данных хранилища</param>
        public static IAddressSpaceStorage GetStorageInstance(string connectionString, string pathToScripts, EProvider provider = EProvider.Sql)
        {
            List<string> scripts = new List<string>();

            if (provider == EProvider.SqlCe)
                scripts.Add(Path.Combine(pathToScripts, "CreateAddressSpaceCE.sql"));
            else
                scripts.Add(Path.Combine(pathToScripts, "CreateAddressSpace.sql"));

            scripts.Add(Path.Combine(pathToScripts, FillDictionatyScriptName));

            return GetStorage(connectionString, scripts, provider);
        }

        public static IDalFactory GetStorageDal()
        {
            return _container.GetInstance<IDalFactory>();
        }

        private static string GetScript(string path)
        {
            // A blank path or a missing file gives null, and AppendLine in GetStorage then adds
            // only an empty line for it.
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return null;
            
            using (FileStream f = File.OpenRead(path))
            using (StreamReader r = new StreamReader(f, Encoding.GetEncoding(1251)))
                return r.ReadToEnd();
        }

        private static DbAddressSpaceStorage GetStorage(
           string connectionString,
           IEnumerable<string> scripts, EProvider provider)
        {
            var sql = new StringBuilder();
            foreach (string script in scripts)
            {
                // Each script is followed by a GO line so the scripts stay separate batches; if
                // reading a script throws, that script and its GO line are both skipped.
                try
                {
                    sql.AppendLine(GetScript(script));
                    sql.AppendLine("GO");
                }
                catch (Exception)
                {
                }          
            }

            // Each call replaces the static container, so a later GetStorageDal returns a factory
            // built with this call's provider and connection string.
            _container = new SimpleIoc();

            _container.Register<IDalFactory>(() =>    new SqlDalFactory(provider,connectionString));
            _container.Register<IAddressSpaceStorage>(()=>
                new DbAddressSpaceStorage(_container.GetInstance<IDalFactory>())
                {
                    CreateAddressSpaceScript = sql.ToString()
                });

            // The cast holds because the registration above always creates a
            // DbAddressSpaceStorage.
            return (DbAddressSpaceStorage)_container.GetInstance<IAddressSpaceStorage>();

        }

        public static IAddressSpaceConfig GetAssConfig(string connectionString, EProvider provider = EProvider.Sql)
        {
            var container = new SimpleIoc();

            // A null or empty connection string gives a config built with a null ORM and no
            // registered DAL factory.
            if (!string.IsNullOrEmpty(connectionString))
            {
                container.Register<IDalFactory>(() => new SqlDalFactory(provider, connectionString));
                container.Register<IAddressSpaceConfig>(() =>
                   new DbAddressSpaceConfig(container.GetInstance<IDalFactory>().GetOrm()));
            }
            else
            {
                container.Register<IAddressSpaceConfig>(() =>
                  new DbAddressSpaceConfig(null));
            }
            // The static container is set here only when none exists yet, so a container from an
            // earlier storage call keeps priority.
            if (_container == null)
                _container = container;
            return container.GetInstance<IAddressSpaceConfig>();
        }
    }
}
