/*
 * Acts as the static gateway to the journal database and to the logging settings it reads from a
 * watched configuration file. The static constructor prepares the database initializer, the config
 * folder and its watcher, then loads the config and applies its log level. PutRecords checks each
 * record, finds or creates the users, hosts, source hosts and parameters it names through one
 * PutRecordContext per batch, saves the batch once and then raises OnNewRecord with the saved
 * rows. GetRecords, GetCountRecords and the two Register methods each open their own short-lived
 * context. File events are debounced into a chain of delayed reload tasks guarded by _configGuard,
 * and each reload replaces _config and reapplies the log level.
 */
using Valnevia.Journal.Model.Entity;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using NLog;

namespace Valnevia.Journal.Model
{
    /// <summary>
    /// Класс для работы с журналом.
    /// </summary>
    public static class Soul
    {
        /// <summary>
        /// Invoked after a batch is saved, with a null sender and the saved rows as read records.
        /// Being a plain public field rather than an event, any caller can replace or invoke it.
        /// </summary>
        public static EventHandler<RecordsAddedEventArgs> OnNewRecord;

        /// <summary>
        /// Read by CreateContext and SetConnectionString; ReloadConfig replaces the reference with
        /// whatever Config.Load returns.
        /// </summary>
        private static Config _config;
        /// <summary>
        /// Lock shared by OnChanged and ReloadConfig so that extending the reload chain, swapping
        /// the cancellation source and replacing _config with its log level happen as single steps.
        /// </summary>
        private static readonly object _configGuard;
        private static readonly Logger _logger;
        private static FileSystemWatcher _watcher;
        /// <summary>
        /// Token source of the newest pending reload; each file event cancels it and installs a new
        /// one so only the latest event's reload reads the file.
        /// </summary>
        private static CancellationTokenSource _reloadCancellation;
        /// <summary>
        /// Tail of the reload continuation chain. It starts as a completed task so the first
        /// continuation can begin at once, and every reload is appended to it so two reloads never
        /// run at the same time.
        /// </summary>
        private static Task _reloadConfigTask;

        /// <summary>
        /// The order matters: _logger, _configGuard and _reloadConfigTask must exist before
        /// RunConfigMonitor, because the watcher may call OnChanged at any time after it starts,
        /// and the folder must exist before the watcher is created.
        /// </summary>
        static Soul()
        {
            // EF6 drops and recreates the journal database when the model differs from the one
            // stored in it, which removes all existing records.
            Database.SetInitializer(new DropCreateDatabaseIfModelChanges<JournalContext>());
            _logger = LogManager.GetCurrentClassLogger();
            _configGuard = new object();
            _reloadConfigTask = Task.CompletedTask;

            CreateConfigFolder();
            RunConfigMonitor();
            // The loaded flag is not checked here, so the returned config is used whether or not
            // the file was read.
            _config = Config.Load(out var loaded);

            ApplyConfig();
        }

        /// <summary>
        /// Устанавливает в памяти новое значение строки подключения 
        /// к БД журнала событий. Не изменяет конфигурацию службы журналирования.
        /// Параметры управления службой журналирования могут быть изменены через
        /// "Elleria Journal Settings" в Control Panel OS.
        /// </summary>
        /// <param name="connectionString">Новая строка подключения.</param>
        public static void SetConnectionString(string connectionString)
        {
            // Changes only the config now in memory; contexts made afterwards by CreateContext()
            // use the new string until a reload replaces _config.
            _config.ConnectionString = connectionString;
        }

        /// <summary>
        /// Создает контекст подключения к БД журнала событий.
        /// </summary>
        /// <returns>Созданный контекст. Контекст указывает на текущую строку подключения.</returns>
        public static JournalContext CreateContext()
        {
            return new JournalContext(_config.ConnectionString);
        }

        /// <summary>
        /// Создает контекст подключения к БД, используя переданную строку подключения.
        /// </summary>
        /// <param name="connectionString">Строка подключения.</param>
        public static JournalContext CreateContext(string connectionString)
        {
            return new JournalContext(connectionString);
        }

        /// <summary>
        /// Вставляет запись в журнал.
        /// </summary>
        public static OperationResult[] PutRecords(params Record[] records)
        {
            // Each slot starts as Success and index i always matches records[i]; an empty array
            // gives an empty result and a save with nothing added.
            List<OperationResult> results = records.Select(r => OperationResult.Success).ToList();
            // Holds the entity built for each input index, or null where the record was rejected;
            // the catch block uses it to decide which slots become DbSaveFail.
            Entity.Record[] entityRecords = new Entity.Record[records.Length];

            try
            {
                using (var context = CreateContext())
                {
                    // One per batch, so that two records naming the same new host, user or
                    // parameter share one new entity instead of adding two rows before the save.
                    PutRecordContext putContext = new PutRecordContext();
                    for (int i = 0; i < records.Length; i++)
                    {
                        Record record = records[i];
                        results[i] = CreateRecord(context, record, putContext, out entityRecords[i]);
                    }

                    // Rejected records keep their error code and are left out of the insert.
                    var addedRecords = entityRecords.Where(r => r != null).ToArray();
                    context.Records.AddRange(addedRecords);

                    // A single SaveChanges covers the whole batch. The event is raised only after
                    // it, so subscribers see stored rows; if a subscriber throws, rows whose
                    // RecordId is already positive keep Success and the failure is only logged.
                    context.SaveChanges();
                    SendOnNewRecords(addedRecords);
                }
            }
            catch (Exception e)
            {
                LogException(e, "Сбой при сохранении записей в базу данных: ");
                for (int i = 0; i < results.Count; i++)
                {
                    // Example: three records where the second was rejected as UnknownModuleId and
                    // SaveChanges throws. Slots 0 and 2 still have RecordId 0 and slot 1 has no
                    // entity, so all three become DbSaveFail. If CreateContext itself throws,
                    // every slot becomes DbSaveFail.
                    if (entityRecords[i] == null || entityRecords[i].RecordId <= 0)
                    {
                        results[i] = OperationResult.DbSaveFail;
                    }
                }
            }

            return results.ToArray();
        }

        /// <summary>
        /// Получает список записей журнала из БД за заданный период.
        /// </summary>
        /// <param name="fromDateTime">Таймштамп фильтра "От".</param>
        /// <param name="toDateTime">Таймштамп фильтра "До".</param>
        /// <returns>Список записей, удовлетворяющих условиям фильтра.</returns>
        public static JournalReadRecord[] GetRecords(DateTime fromDateTime, DateTime toDateTime)
        {
            // Times the whole query, including materialisation, for the Info message at the end.
            Stopwatch sw = Stopwatch.StartNew();

            List<JournalReadRecord> records = new List<JournalReadRecord>();
            using (var context = CreateContext())
            {
                // Routes the SQL that EF generates to the trace level of this class's logger.
                context.Database.Log = msg =>
                {
                    _logger.Trace("Entity log: {0}", msg);
                };

                // The conversion follows DateTime.Kind: Utc values get a zero offset, while Local
                // and Unspecified values take the local time zone offset.
                DateTimeOffset fromDate = new DateTimeOffset(fromDateTime);
                DateTimeOffset toDate = new DateTimeOffset(toDateTime);

                // The window is half-open: a record stamped exactly at toDateTime is excluded.
                var baseQuery =
                    context.Records.AsNoTracking()
                        .Where(r => r.Timestamp >= fromDate && r.Timestamp < toDate)
                        .Include(r => r.Product)
                        .Include(r => r.Module)
                        .Include(r => r.User)
                        .Include(r => r.Host)
                        .Include(r => r.SourceHost)
                        .Include(r => r.Parameter);

                // Runs in SQL and returns only the columns listed; ToList executes the query here.
                var selectQuery = baseQuery.Select(r => new
                {
                    Id = r.RecordId,
                    Code = r.Code,
                    ProductName = r.Product.ProductName,
                    ModuleName = r.Module.ModuleName,
                    UserName = r.User.UserName,
                    HostName = r.Host.HostName,
                    SourceHostName = r.SourceHost.SourceHostName,
                    ParameterName = r.Parameter.ParameterName,
                    Value = r.Value,
                    Timestamp = r.Timestamp,
                    Data = r.ExtendedData
                }).ToList();

                // Built in memory in a second step because LINQ to Entities cannot translate a
                // constructor that takes arguments.
                records.AddRange(selectQuery.Select(r => new JournalReadRecord(r.Id, r.ProductName, r.ModuleName, r.HostName,
                    r.SourceHostName, (Code)r.Code, r.Data, r.Timestamp, r.UserName, r.ParameterName, r.Value)));
            }

            _logger.Info("Запрос {0} записей выполнен за {1} мс", records.Count, sw.ElapsedMilliseconds);

            return records.ToArray();
        }

        /// <summary>
        /// Counts every record with no filter, using its own context.
        /// </summary>
        public static int GetCountRecords()
        {
            int count = 0;
            using (JournalContext context = CreateContext())
            {
                count = context.Records.Count();
            }

            return count;
        }

        /// <summary>
        /// Регистрирует продукты в БД.
        /// </summary>
        /// <param name="productNames">Продукты для регистрации.</param>
        /// <returns>Id продуктов.</returns>
        public static int[] RegisterProducts(String[] productNames)
        {
            // Each name is looked up and, if absent, added; one SaveChanges then stores the new
            // rows. FirstOrDefault queries the database and not rows added earlier in this loop,
            // so a name repeated within one call gets a new Product for each occurrence.
            try
            {
                _logger.Info("Регистрация продуктов: {0}", string.Join(", ", productNames));
                using (var context = CreateContext())
                {
                    var products = new Entity.Product[productNames.Length];
                    for (var i = 0; i < productNames.Length; i++)
                    {
                        var productName = productNames[i];
                        products[i] = context.Products.FirstOrDefault(p => p.ProductName == productName);
                        if (products[i] == null)
                        {
                            products[i] = new Entity.Product(productName);
                            context.Products.Add(products[i]);
                        }

                    }
                    context.SaveChanges();
                    // After the save, new products carry their generated ids. Example: for
                    // ["A","B"] where A exists with id 3 and B is new, the result is [3, B's new
                    // id], in input order.
                    return products.Select(p => p.ProductId).ToArray();
                }
            }
            catch (Exception e)
            {
                LogException(e, $"Сбой при регистрации продуктов {string.Join(", ", productNames)}: ");

                // On any failure every slot is -1, even for names that already existed; the length
                // still matches the input.
                return productNames.Select(p => -1).ToArray();
            }
        }

        /// <summary>
        /// Регистрирует модули в БД.
        /// </summary>
        /// <param name="moduleNames">Модули для регистрации.</param>
        /// <returns>Id модулей.</returns>
        public static int[] RegisterModules(String[] moduleNames)
        {
            // Same find-or-add steps as RegisterProducts, applied to modules, with -1 for every
            // slot on failure.
            try
            {
                _logger.Info("Регистрация модулей: {0}", string.Join(", ", moduleNames));
                using (var context = CreateContext())
                {
                    var modules = new Entity.Module[moduleNames.Length];
                    for (var i = 0; i < moduleNames.Length; i++)
                    {
                        var moduleName = moduleNames[i];
                        modules[i] = context.Modules.FirstOrDefault(m => m.ModuleName == moduleName);
                        if (modules[i] == null)
                        {
                            modules[i] = new Entity.Module(moduleName);
                            context.Modules.Add(modules[i]);
                        }
                    }

                    context.SaveChanges();
                    return modules.Select(p => p.ModuleId).ToArray();
                }
            }
            catch (Exception e)
            {
                LogException(e, $"Сбой при регистрации модулей {string.Join(", ", moduleNames)}: ");
                return moduleNames.Select(m => -1).ToArray();
            }
        }

        #region Private

        private static void CreateConfigFolder()
        {
            try
            {
                // The folder must exist before RunConfigMonitor, because FileSystemWatcher rejects
                // a directory that does not exist; a failure here is logged and startup continues.
                Directory.CreateDirectory(Path.GetDirectoryName(Config.GetConfigPath()));
            }
            catch (Exception e)
            {
                LogManager.GetCurrentClassLogger().Error(e);
            }
        }

        private static void SendOnNewRecords(Entity.Record[] entityRecords)
        {
            // With no subscriber the null-conditional call skips the whole argument expression, so
            // no read records are built.
            OnNewRecord?.Invoke(null,
                new RecordsAddedEventArgs(entityRecords.Select(r => ToJournalReadRecord(r)).ToArray()));
        }

        private static JournalReadRecord ToJournalReadRecord(Entity.Record src)
        {
            // Product, Module, Host and SourceHost are dereferenced directly because CreateRecord
            // always sets them, while User and Parameter use ?. because GetUserInstance and
            // GetParameterInstance return null for an empty name.
            return new JournalReadRecord(src.RecordId, src.Product.ProductName, src.Module.ModuleName,
                src.Host.HostName,
                src.SourceHost.SourceHostName, src.GetCode(), src.ExtendedData, src.Timestamp,
                src.User?.UserName,
                src.Parameter?.ParameterName, src.Value);
        }

        /// <summary>
        /// Logs the exception and then each inner exception in turn under the same message, so
        /// every level of a wrapped database error is written.
        /// </summary>
        private static void LogException(Exception e, string msg)
        {
            _logger.Error(e, msg);
            if (e.InnerException != null)
            {
                LogException(e.InnerException, msg);
            }
        }

        /// <summary>
        /// Checks run in order: product id, module id, then host names. The first failure is
        /// returned with entityRecord left null, and any exception gives GeneralFail.
        /// </summary>
        private static OperationResult CreateRecord(JournalContext context, Record record, PutRecordContext putContext,
            out Entity.Record entityRecord)
        {
            entityRecord = null;
            try
            {
                // Find looks at entities the context already tracks before querying, so repeated
                // product ids in a batch reach the database once.
                var product = context.Products.Find(record.ProductId);
                if (product == null)
                {
                    // No product name is known at this point, so the raw ids are passed where
                    // names go.
                    _logger.Error("Получена запись с неизвестныйм кодом продукта. {0}",
                        record.GetText(record.ProductId.ToString(), record.ModuleId.ToString()));
                    return OperationResult.UnknownProductId;
                }

                var module = context.Modules.Find(record.ModuleId);
                if (module == null)
                {
                    _logger.Error("Получена запись с неизвестным кодом модуля. {0}",
                        record.GetText(product.ProductName, record.ModuleId.ToString()));
                    return OperationResult.UnknownModuleId;
                }

                // Skips building the record text when trace logging is off.
                if (_logger.IsTraceEnabled)
                {
                    _logger.Trace(record.GetText(product.ProductName, module.ModuleName));
                }

                // Host names are checked before CreateEntityRecord because GetHostInstance and
                // GetSourceHostInstance call ToLower on them and would throw on null.
                var checkResult = CheckRecord(record);

                if (checkResult != OperationResult.Success)
                {
                    return checkResult;
                }

                entityRecord = CreateEntityRecord(context, product, module, record, putContext);
                return OperationResult.Success;
            }
            catch (Exception e)
            {
                LogException(e, "Сбой при обработке полученной записи журнала: ");
                return OperationResult.GeneralFail;
            }
        }

        private static Entity.Record CreateEntityRecord(JournalContext context, Entity.Product product, Entity.Module module,
            Record record, PutRecordContext putContext)
        {
            // Each lookup may add a new entity to the context; these are stored by the single
            // SaveChanges in PutRecords together with the record.
            var user = GetUserInstance(context, record.User, putContext);
            var host = GetHostInstance(context, record.Host, putContext);
            var sourceHost = GetSourceHostInstance(context, record.SourceHost, putContext);
            var parameter = GetParameterInstance(context, record.Parameter, putContext);

            return new Entity.Record(product, module, host, sourceHost, user, parameter, record);
        }

        private static Entity.Parameter GetParameterInstance(JournalContext context, string parameterName,
            PutRecordContext putContext)
        {
            // A null or empty name means the record has no parameter.
            if (String.IsNullOrEmpty(parameterName))
            {
                return null;
            }
            // The batch cache is checked first because entities added to the context but not yet
            // saved are not returned by the FirstOrDefault query. Only new entities are cached;
            // existing ones are queried again for each record.
            if (putContext.NewParameters.TryGetValue(parameterName, out Entity.Parameter parameter))
            {
                return parameter;
            }
            else
            {
                parameter = context.Parameters.FirstOrDefault(p => p.ParameterName == parameterName);
                if (parameter == null)
                {
                    parameter = new Entity.Parameter(parameterName);
                    context.Parameters.Add(parameter);
                    putContext.NewParameters[parameterName] = parameter;
                }

                return parameter;
            }
        }

        private static Entity.Host GetHostInstance(JournalContext context, string hostName, PutRecordContext putContext)
        {
            // Lowercased with the current culture so names differing only in case share one Host;
            // for example "SRV01" and "srv01" both map to "srv01".
            hostName = hostName.ToLower();
            if (putContext.NewHosts.TryGetValue(hostName, out Entity.Host host))
            {
                return host;
            }
            else
            {
                host = context.Hosts.FirstOrDefault(h => h.HostName == hostName);
                if (host == null)
                {
                    host = new Entity.Host(hostName);
                    context.Hosts.Add(host);
                    putContext.NewHosts[hostName] = host;
                }

                return host;
            }
        }

        private static Entity.SourceHost GetSourceHostInstance(JournalContext context, string hostName,
            PutRecordContext putContext)
        {
            // Same lowercasing and batch caching as GetHostInstance, applied to the SourceHosts
            // table.
            hostName = hostName.ToLower();
            if (putContext.NewSourceHosts.TryGetValue(hostName, out Entity.SourceHost host))
            {
                return host;
            }
            else
            {
                host = context.SourceHosts.FirstOrDefault(h => h.SourceHostName == hostName);
                if (host == null)
                {
                    host = new Entity.SourceHost(hostName);
                    context.SourceHosts.Add(host);
                    putContext.NewSourceHosts[hostName] = host;
                }

                return host;
            }
        }

        /// <summary>
        /// Only Host and SourceHost are required; an empty User or Parameter is stored as null.
        /// </summary>
        private static OperationResult CheckRecord(Record record)
        {
            if (String.IsNullOrEmpty(record.Host))
            {
                _logger.Error("Не указано имя хоста");
                return OperationResult.HostNameNotSet;
            }

            if (String.IsNullOrEmpty(record.SourceHost))
            {
                _logger.Error("Не указано имя хоста-источника");
                return OperationResult.SourceHostNameNotSet;
            }

            return OperationResult.Success;
        }

        private static Entity.User GetUserInstance(JournalContext context, string userName,
            PutRecordContext putContext)
        {
            // A null or empty name means the record has no user. Unlike host names, user names are
            // not lowercased before lookup.
            if (String.IsNullOrEmpty(userName))
            {
                return null;
            }

            if (putContext.NewUsers.TryGetValue(userName, out Entity.User user))
            {
                return user;
            }
            else
            {
                user = context.Users.FirstOrDefault(u => u.UserName == userName);
                if (user == null)
                {
                    user = new Entity.User(userName);
                    context.Users.Add(user);
                    putContext.NewUsers[userName] = user;
                }

                return user;
            }
        }

        private static void RunConfigMonitor()
        {
            try
            {
                _logger.Info("Запускаем монитор конфигурации службы журналирования");
                // The filter "*" plus the file name matches the config file itself and any name
                // ending with it. On failure the error is logged and the journal runs without live
                // reload.
                _watcher = new FileSystemWatcher(Config.GetConfigFolder(),
                    $"*{Config.GetConfigFileName()}");
                // Changed, Deleted and Created all lead to OnChanged; renames are not subscribed.
                _watcher.Changed += OnChanged;
                _watcher.Deleted += OnChanged;
                _watcher.Created += OnChanged;
                _watcher.EnableRaisingEvents = true;
            }
            catch (Exception e)
            {
                _logger.Error(e, "Сбой при создании монитора изменений папки конфигурации клиента службы журналирования");
            }
        }

        // Изменения конфигурации приходят пачками
        // С задержкой в пять секунд
        private static void OnChanged(object sender, FileSystemEventArgs e)
        {
            lock (_configGuard)
            {
                // The watcher raises events on pool threads, possibly several at once, so the
                // chain is changed only inside the lock.
                _reloadCancellation?.Cancel();
                var cancellation = _reloadCancellation = new CancellationTokenSource();
                var token = cancellation.Token;

                _reloadConfigTask =
                    _reloadConfigTask.ContinueWith(t =>
                    {
                        // The delay blocks a pool thread for five seconds.
                        System.Threading.Thread.Sleep(5000);
                        ReloadConfig(token);
                    }, token);
            }
        }

        /// <summary>
        /// The check after the delay turns a superseded reload into a no-op.
        /// </summary>
        private static void ReloadConfig(CancellationToken cancellation)
        {
            if (cancellation.IsCancellationRequested)
            {
                return;
            }
            _logger.Info("Запускаем чтение параметров клиента службы журналирования");
            var config = Config.Load(out bool loaded);
            if (!loaded)
            {
                // A failed read schedules another try in 5 s with the same token, so a later file
                // event ends the retry loop, and until then the old config stays in use.
                lock (_configGuard)
                {
                    _reloadConfigTask =
                        _reloadConfigTask.ContinueWith(t =>
                        {
                            System.Threading.Thread.Sleep(5000);
                            ReloadConfig(cancellation);
                        }, cancellation);
                }
                _logger.Error("Сбой чтения параметров клиента службы журналирования");
                return;
            }

            // The new config and its log level are applied together under the lock.
            lock (_configGuard)
            {
                _config = config;
                ApplyConfig();
            }
        }

        /// <summary>
        /// Sets the NLog global threshold from the config's level name. Any exception, such as an
        /// unrecognised name, is swallowed, leaving the previous threshold in place.
        /// </summary>
        private static void ApplyConfig()
        {
            try
            {
                LogManager.GlobalThreshold = LogLevel.FromString(_config.LogLevel);
            }
            catch (Exception)
            {
            }
        }

        #endregion
    }
}
