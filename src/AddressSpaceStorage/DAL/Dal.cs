/*
 * Reads and writes the address-space tables (objects, links with their install and uninstall
 * history, properties and their history, blobs, meterings and events) by building SQL condition
 * text and handing it to the ICrudWrapper, which also owns the session, the transactions and the
 * provider. Id lists become either an IN list through GetIn, which throws on an empty list, or
 * OR-joined range batches through GetWhere; each batch runs as its own select and the results are
 * concatenated. Several paths branch on Provider: SqlCe stores property values as strings, and
 * PostgreSQL gets parameterized upserts and inline subqueries instead of T-SQL variables and
 * @@ROWCOUNT, with square brackets stripped from event queries. AddOrUpdateMeterings and
 * RemoveMeterings begin and commit their own transaction, while the other writers begin none.
 * RemoveObject only flags an object as deleted, and the event selects built on DeletedObjFilter
 * leave out events of such objects.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using Common.Strings.Properties;
using static AddressSpaceStorage.DAL.DbObjects;
using Valnevia.Journal;

namespace AddressSpaceStorage.DAL
{
    using NLog;

    using Dapper;

    using Grid.Events;

    /// <summary>
    /// Holds no state except the wrapper, so every SQL fragment is rebuilt on each call from the
    /// table attributes and the arguments.
    /// </summary>
    internal class Dal : IDal
    {
        /// <summary>
        /// Passed as the whole condition text of several event selects. It starts with the alias P
        /// of the selected table, joins OBJECTS on IDOBJECT and keeps only rows whose object has
        /// IsDelete 0 or null. RemoveObject moves an object out of that state by setting IsDelete
        /// to 1.
        /// </summary>
        private const string DeletedObjFilter =
            " P inner join OBJECTS o on o.IDOBJECT = p.IDOBJECT where (o.IsDelete = 0 or o.IsDelete is null)";

        /// <summary>
        /// Set once by the constructor. Every query, the session, the transactions and Provider all
        /// go through this one wrapper.
        /// </summary>
        private ICrudWrapper CrudWrapper { get; set; }

        /// <summary>
        /// Провайдер
        /// </summary>
        public EProvider Provider
        {
            get { return CrudWrapper.Provider; }
        }
        public Dal(ICrudWrapper crudWrapper)
        {
            CrudWrapper = crudWrapper;
        }

        /// <summary>
        /// The session and transaction calls pass straight to the wrapper. Note that
        /// AddOrUpdateMeterings and RemoveMeterings call BeginTransaction, CommitTransaction and
        /// RollbackTransaction themselves.
        /// </summary>
        public void OpenSession()
        {
            CrudWrapper.OpenSession();
        }


        public void CloseSession()                                            
        {
            CrudWrapper.CloseSession();                                       
        }

        public void BeginTransaction()
        {
            CrudWrapper.BeginTransaction();
        }

        public void CommitTransaction()
        {
            CrudWrapper.CommitTransaction();
        }

        public void RollbackTransaction()
        {
            CrudWrapper.RollbackTransaction();
        }

        /// <summary>
        /// Создать команду sql.
        /// </summary>
        public System.Data.IDbCommand CreateCommand()
        {
            return CrudWrapper.CreateCommand();
        }

        #region Private methods

        /// <summary>
        /// Reads MyTableAttribute from the static type T; most queries below take their table name
        /// and ident column from it. UpdateIdentityObject treats a null result as an error.
        /// </summary>
        private static MyTableAttribute GetTableAttribute<T>()
        {
            return typeof (T).GetAttributeValue((MyTableAttribute t) => t);
        }

        /// <summary>
        /// Same lookup, but on the runtime type of obj, so a derived row type is read by its own
        /// attribute. AddIdentityObject uses this overload for its check.
        /// </summary>
        private static MyTableAttribute GetTableAttribute<T>(T obj)
        {
            return obj.GetType().GetAttributeValue((MyTableAttribute t) => t);
        }

        #endregion

        #region IDal implementations

        public void ClearObjects()
        {
            CrudWrapper.Delete<TblObjects>();
        }

        public void ClearBlobs()
        {
            CrudWrapper.Delete<TblBlobs>();
        }

        /// <summary>
        /// Получить корневые объекты
        /// </summary>
        public IEnumerable<TblObjects> GetRoots()
        {
            // Roots are the objects whose ident never appears as IDOBJECT_TO of a link. Links of
            // type -1 are left out of that subquery, so being the target of such a link does not
            // stop an object from being a root. GetIn renders the array as "(-1)".
            var objectTable = GetTableAttribute<TblObjects>();
            var linkObjTable = GetTableAttribute<TblLinkObjects>();
            var contents = CrudWrapper.Select<TblObjects>(
             String.Format(
                 "where {0} not in (select IDOBJECT_TO from {2} where IDTYPE_OBJECT_LINK not in {1}) ",
                 objectTable.IdentColumn, GetIn(new[] {-1}), linkObjTable.TableName));
            return contents;
        }

        /// <summary>
        /// Получить все связи
        /// </summary>
        public IEnumerable<TblLinkObjects> GetLinks(int objectId, bool bFromObject)
        {
            // With bFromObject true, the select returns links that start at objectId
            // (IDOBJECT_FROM). With false, it returns links that end at it (IDOBJECT_TO).
            return CrudWrapper.Select<TblLinkObjects>(String.Format("where {0}={1}", bFromObject ? "IDOBJECT_FROM" : "IDOBJECT_TO", objectId.ToString()));
        }

        /// <summary>
        /// Получить связи по id объекта и типа связи 
        /// </summary>
        /// <param name="bFromObject">основной объект первый параметр связки в таблице TblLinkObjects, вспомогательный - второй</param>
        public IEnumerable<TblLinkObjects> GetLinksMany(IEnumerable<int> objectIds, IEnumerable<int> relations, bool bFromObject)
        {
            // A null list throws ArgumentOutOfRangeException rather than ArgumentNullException. An
            // empty list returns an empty array before GetWhere is reached, since GetWhere would
            // throw on it.
            if (objectIds == null) throw new ArgumentOutOfRangeException("objectIds");
            if (!objectIds.Any()) return new TblLinkObjects[] { };
            // GetWhere groups the ids into range conditions that may span several batches. One
            // select runs per batch, and the rows are appended in batch order.
            var wherees = GetWhere(objectIds, bFromObject ? "IDOBJECT_FROM" : "IDOBJECT_TO");
            List<TblLinkObjects> result = new List<TblLinkObjects>();
            foreach (var where in wherees)
            {
                var w = where;
                // The relation clause is appended to the text of each batch. A null or empty
                // relations list adds nothing.
                if (relations != null && relations.Any())
                {
                    w += string.Format(" AND IDTYPE_OBJECT_LINK IN {0}", GetIn(relations));
                }
                var res = CrudWrapper.Select<TblLinkObjects>(w);
                result.AddRange(res);
            }
            return result;
        }

        public TblLinkObjects GetLinkByIdLink(int linkId)
        {
            // Matches the ident column of the link table and returns null when no row has that id.
            return CrudWrapper.Select<TblLinkObjects>(string.Format("where {0}={1}", GetTableAttribute<TblLinkObjects>().IdentColumn, linkId)).FirstOrDefault();
        }

        public void ClearLinks()
        {
            CrudWrapper.Delete<TblLinkObjects>();
        }

        public IEnumerable<TblLinkObjects> GetLinks(int fromId, int toId)
        {
            // Returns only links in the from-to direction. The reverse pair needs a second call
            // with the arguments swapped.
            return
                CrudWrapper.Select<TblLinkObjects>(
                    String.Format("where {0}={1} and {2}={3}", 
                    "IDOBJECT_FROM", 
                    fromId,
                    "IDOBJECT_TO",
                    toId));
        }


        public Dictionary<int, TblLinkObjectsTime[]> GetLinksHistory(IEnumerable<int> ids)
        {
            // The history rows are matched on the ident column of TblLinkObjectsTime, the same
            // column UninstallLink and RemoveLinksForever compare with link ids. The rows are
            // fetched in GetWhere batches, so an empty id list throws.
            var wherees = GetWhere(ids, GetTableAttribute<TblLinkObjectsTime>().IdentColumn);

            List<TblLinkObjectsTime> result = new List<TblLinkObjectsTime>();
            foreach (var where in wherees)
            {
                var res = CrudWrapper.Select<TblLinkObjectsTime>(where);
                result.AddRange(res);
            }
             
 
            // Grouping by IdLinkObjects maps each link id to all of its history rows. An id with
            // no rows gets no key, so indexing the result directly with such an id throws.
            var hashLinks =
                result.GroupBy(lh => lh.IdLinkObjects)
                    .ToDictionary(g => g.Key, g => g.ToArray());

            return hashLinks;
        }

        public void AddLinkObjectsTime(TblLinkObjectsTime linkObjectsTime)
        {
            CrudWrapper.Insert(linkObjectsTime);
        }

        public void UninstallLink(int idLink, DateTime timeUninstall)
        {
            // Only the open period is closed. The TIME_UNINSTALL is null test leaves a link's
            // earlier, already uninstalled rows as they are, and calling this again on a closed
            // link changes nothing.
            var table = GetTableAttribute<TblLinkObjectsTime>();
            var args = new Dictionary<string, object>()
                                      {
                                          {"TimeUninstall", timeUninstall}
                                      };
            CrudWrapper.Update<TblLinkObjectsTime>(
                args, String.Format("{0} = {1} and TIME_UNINSTALL is null", table.IdentColumn, idLink));
        }

        public void UninstallLinks(List<int> linksIds, DateTime uninstallTime)
        {
            // Same as UninstallLink, but for a set of links in one update. An empty list throws
            // from GetIn.
            var table = GetTableAttribute<TblLinkObjectsTime>();
            var args = new Dictionary<string, object>()
            {
                {"TimeUninstall", uninstallTime}
            };
            CrudWrapper.Update<TblLinkObjectsTime>(
                args, String.Format("{0} in {1} and TIME_UNINSTALL is null", table.IdentColumn, GetIn(linksIds)));
        }

        /// <summary>
        /// Deletes the history rows first and then the link rows, in the caller's transaction (the
        /// storage runs every removal in one), so both commit or roll back together. An empty id
        /// list throws.
        /// </summary>
        public void RemoveLinksForever(IEnumerable<int> linksIds)
        {
            var table = GetTableAttribute<TblLinkObjectsTime>();

            // The ids are materialized once because they are formatted into two deletes; a lazy
            // sequence would otherwise be enumerated twice.
            var ids = linksIds is IList<int> ? (IList<int>)linksIds : linksIds.ToList();
            CrudWrapper.Delete<TblLinkObjectsTime>(String.Format("{0} in {1}", table.IdentColumn, GetIn(ids)));

            var linksTab = GetTableAttribute<TblLinkObjects>();
            CrudWrapper.Delete<TblLinkObjects>(String.Format("{0} in {1}", linksTab.IdentColumn, GetIn(ids)));
        }

        public void UpdateLinkHistory(LinkObjectUpdateArgs linkObjectUpdateArgs)
        {
            // Only the parts set in the args are written. A null NewCoef or NewTimeInstall leaves
            // that column alone. ChangeTimeUninstall writes NewTimeUninstall even when it is null,
            // which is how a stored uninstall time can be cleared.
            var args = new Dictionary<string, object>();
            if (linkObjectUpdateArgs.NewCoef != null)
                args.Add("Coef", linkObjectUpdateArgs.NewCoef);

            if (linkObjectUpdateArgs.NewTimeInstall != null)
                args.Add("TimeInstall", linkObjectUpdateArgs.NewTimeInstall);

            if (linkObjectUpdateArgs.ChangeTimeUninstall)
                args.Add("TimeUninstall", linkObjectUpdateArgs.NewTimeUninstall);

            var table = GetTableAttribute<TblLinkObjectsTime>();
            // The row is found by link id plus its current install time, formatted to milliseconds
            // with the invariant culture. TimeInstall must therefore be the stored value, not
            // NewTimeInstall.
            CrudWrapper.Update<TblLinkObjectsTime>(args,
                String.Format(CultureInfo.InvariantCulture, "{0} = {1} and TIME_INSTALL = '{2:yyyy-MM-dd HH:mm:ss.fff}'", table.IdentColumn, linkObjectUpdateArgs.LinkId, linkObjectUpdateArgs.TimeInstall));
        }

        #region
        /// <summary>
        /// Собрать "where ... in (...)" запрос
        /// </summary>
        private string GetIn<T>(IEnumerable<T> vals)
        {
            // Null or empty input throws AssException before any SQL is built. Values are joined
            // with their ToString, so [3, 7] gives "(3, 7)". Every caller in this class passes int
            // lists.
            if (vals == null || !vals.Any()) throw new AssException("Вызов GetIn<T>(IEnumerable<T> vals) c пустым списком!");
            return string.Format("({0})", string.Join(", ", vals));
        }

        #endregion


        #region SetOfObjects

        /// <summary>
        /// Sorts the ids and turns each run of consecutive values into one clause on
        /// comparedParameter. For [5, 3, 4, 9] it returns the single batch "WHERE (col &gt;= 3 AND
        /// col &lt;= 5) OR (col = 9)". Null or empty input throws AssException.
        /// </summary>
        private IEnumerable<string> GetWhere(IEnumerable<int> vals, string comparedParameter)
        {
            if (vals == null || !vals.Any()) throw new AssException(string.Format("Вызов {0} c пустым списком!","GetWhere"));
            var wheres = new List<string>();
            // Sorting is what lets consecutive ids collapse into a single range.
            var valsArr = vals.OrderBy(v => v).ToArray();
            var len = 0;
            var sb = new StringBuilder();
            sb.Append("WHERE ");
            var iStart = 0;

            for (int i = 1; i < valsArr.Length; i++)
            {
                // A gap closes the run from iStart to i-1: one id gives an equality, more give an
                // inclusive range. Duplicates count as a gap, so [2, 2, 3] yields (col = 2) OR
                // (col >= 2 AND col <= 3), which selects the same rows.
                if (valsArr[i] - valsArr[i - 1] != 1)
                {
                    string subs;
                    if (valsArr[iStart] == valsArr[i - 1])
                        subs = String.Format("({0} = {1})", comparedParameter, valsArr[iStart]);
                    else
                        subs = String.Format("({0} >= {1} AND {0} <= {2})", comparedParameter, valsArr[iStart], valsArr[i - 1]);

                    if (len != 0)
                        sb.Append(" OR ");
                    sb.Append(subs);
                    len++;
                    iStart = i;
                }

                // len counts clauses, not characters. After 8000 clauses the text so far is stored
                // as one batch, and a fresh WHERE is started for the following clauses.
                if (len >= 8000)
                {
                    wheres.Add(sb.ToString());
                    sb.Clear();
                    len = 0;
                    sb.Append("WHERE ");
                }
            }

            if (len == 0 && wheres.Count != 0)
            {
                return wheres;
            }


            // The last run, from iStart to the largest id, is written here. A single id such as
            // [7] reaches this point without any loop pass and gives "WHERE (col = 7)".
            if (len != 0)
                sb.Append(" OR ");
            if (valsArr[iStart] == valsArr.Last())
                sb.Append(String.Format("({0} = {1})", comparedParameter, valsArr[iStart]));
            else
                sb.Append(String.Format("({0} >= {1} AND {0} <= {2})", comparedParameter, valsArr[iStart], valsArr.Last()));

            wheres.Add(sb.ToString());
            return wheres;
        }


        public IEnumerable<TblObjects> GetObjects(IEnumerable<int> ids)
        {
            // A null list throws ArgumentNullException and an empty one
            // ArgumentOutOfRangeException. The ids are copied to an array once unless they already
            // are one.
            if (ids == null) throw new ArgumentNullException("ids");
            var idsArr = ids as int[] ?? ids.ToArray();
            if (idsArr.Length == 0) throw new ArgumentOutOfRangeException("ids");
            var objectTable = GetTableAttribute<TblObjects>();

            var wherees = GetWhere(idsArr, objectTable.IdentColumn);

            List<TblObjects> result = new List<TblObjects>();
            foreach (var where in wherees)
            {
                var res = CrudWrapper.Select<TblObjects>(where);
                result.AddRange(res);
            }

            return result;
        }

        public IEnumerable<TblObjects> GetObjectsByType(IEnumerable<int> ids)
        {
            if (ids == null) throw new ArgumentNullException("ids");
            // Matches IDTYPE_OBJECT, not the object ident, so the ids here are type ids. Every
            // object of those types comes back, including objects flagged as deleted. An empty
            // list throws from GetIn.
            return CrudWrapper.Select<TblObjects>(String.Format("where IDTYPE_OBJECT in {0}", GetIn(ids)));
        }

        #endregion

        #region Properties


        /// <summary>
        /// Получить все свойства за объекта.
        /// </summary>
        /// <param name="objectId">идентификатор объекта. Reсordset. имя поля "IDOBJECT"</param>
        public IEnumerable<TblProperties> GetProperties(int objectId)
        {
            // Properties belong to an object through IDOBJECT_PARENT. All of the object's
            // properties are returned, whatever their type.
            return CrudWrapper.Select<TblProperties>(String.Format("where IDOBJECT_PARENT={0}", objectId));
        }

        /// <summary>
        /// Получить все свойства за объектов.
        /// </summary>
        /// <param name="objectsIds">список идентификаторов объекта. Reсordset. имя поля "IDOBJECT"</param>
        IEnumerable<TblProperties> IDalProperties.GetProperties(IEnumerable<int> objectsIds)
        {
            var wherees = GetWhere(objectsIds, "IDOBJECT_PARENT");

            List<TblProperties> result = new List<TblProperties>();
            foreach (var where in wherees)
            {
                var res = CrudWrapper.Select<TblProperties>(where);
                result.AddRange(res);
            }

            return result;
        }

        /// <summary>
        /// Получить историю изменений свойств.
        /// </summary>
        /// <param name="idsProps">Id свойств</param>
        public IEnumerable<TblHistoryChangeProperties> GetPropertiesHistory(IEnumerable<int> idsProps)
        {
            // An empty id list throws from GetIn.
            return CrudWrapper.Select<TblHistoryChangeProperties>(String.Format("where IDPROPERTY in {0}", GetIn(idsProps)));
        }

        /// <summary>
        /// Получить свойства для объекта по id типа свойства.
        /// </summary>
        /// <param name="objectId">Id объекта</param>
        /// <param name="propertyType">Id типа свойства</param>
        public TblProperties GetPropertyByType(int objectId, int propertyType)
        {
            // Returns the first row when several properties of the object share the type, and null
            // when none does.
            var property = CrudWrapper.Select<TblProperties>(String.Format("where IDOBJECT_PARENT={0} and IDTYPE_PROPERTY={1}", objectId.ToString(), propertyType.ToString()));
            if (property == null) return null;
            return property.FirstOrDefault();
        }


        public IEnumerable<TblProperties> GetPropertiesByIds(IEnumerable<int> propsIds)
        {
            var prop = GetTableAttribute<TblProperties>();
            // Matches the property ident column. An empty list throws from GetIn.
            return CrudWrapper.Select<TblProperties>(String.Format("where {0} in {1}", prop.IdentColumn, GetIn(propsIds)));
        }

        #endregion

        #region History

        /// <summary>
        /// Возвращает метки последних метрований в выборке с условием filters
        /// </summary>
        public IEnumerable<TblMeterings> GetLastMeterings(DalMeteringsFilters filters)
        {
            // A null channel list throws. An empty one returns an empty list without running a
            // query. The filter's SqlCondition goes into the inner select.
            if (filters.Channels == null) throw new ArgumentNullException("Channels");
            if (!filters.Channels.Any())
                return new List<TblMeterings>(0);
            // The inner select finds the latest TIME_END for each object, type, aggregate and
            // average, and the join brings back the full row with that end time. The column
            // aliases match the TblMeterings property names. If one key has rows ending at t1 and
            // at a later t2, only the t2 row is returned.
            string sqlCondition = "select m.IDOBJECT as Idobject,m.IDTYPE_OBJECT as IdtypeObject,TIME_BEGIN as TimeBegin, TIME_END as TimeEnd,m.IDOBJECT_AGGREGATE as IdobjectAggregate,m.IDOBJECT_AVERAGE as IdobjectAverage, STATUS as Status,VALUE_METERING as ValueMetering,TIME_INSERT as TimeInsert from meterings m inner join (select idobject, idtype_object, IDOBJECT_AGGREGATE, IDOBJECT_AVERAGE, max(time_end) as te from meterings ";

            sqlCondition += string.Format("where {0} ", filters.SqlCondition);
            sqlCondition +=
                "group by idobject, idtype_object, IDOBJECT_AGGREGATE, IDOBJECT_AVERAGE ) s on m.IDOBJECT = s.IDOBJECT and m.IDTYPE_OBJECT = s.IDTYPE_OBJECT and m.IDOBJECT_AGGREGATE = s.IDOBJECT_AGGREGATE and m.IDOBJECT_AVERAGE = s.IDOBJECT_AVERAGE and m.TIME_END = s.te";

            return CrudWrapper.Select<TblMeterings>(sqlCondition);
        }

        public IEnumerable<TblMeterings> GetMeterings(DalMeteringsFilters filters)
        {
            if (filters.Channels == null) throw new ArgumentNullException("Channels");
            if (!filters.Channels.Any())
                return new List<TblMeterings>(0);
            // Returns every metering row the filter's condition matches, with the same rules for
            // null and empty channels as GetLastMeterings.
            return CrudWrapper.Select<TblMeterings>("where " + filters.SqlCondition);
        }

        public IEnumerable<TblMeteringHole> GetMeteringHoles(DalMeteringHolesFilters filters)
        {
            if(filters == null)
                throw new ArgumentNullException("filters");

            if (filters.Channels == null)
                throw new ArgumentNullException("Channels");
            if (!filters.Channels.Any())
                return new List<TblMeteringHole>(0);

            // Null filters or null Channels throw, and an empty channel list returns an empty
            // list. The whole query text comes from ToSql and runs through Get rather than Select.
            return CrudWrapper.Get<TblMeteringHole>(filters.ToSql());
        }

        #endregion

        #region Writers

        /// <summary>
        /// Внести данные об объекте
        /// </summary>
        public int AddObject(TblObjects objectInfo) 
        {
            // The returned value is the newly assigned id, which is also written into objectInfo.
            return AddIdentityObject(objectInfo);    
        }

        /// <summary>
        /// Внести данные о связи
        /// </summary>
        public int AddLinkObjects(TblLinkObjects linkObjects)
        {
            return AddIdentityObject(linkObjects);
        }

        private string PropertyValueAsString(object value)
        {
            // Renders the value in the SQL text form that SqlQueryHelper builds for the current
            // provider. A null value is passed along with a null type.
            var h = new SqlQueryHelper(Provider);
            return h.PutValueToString(value?.GetType(), value, true);
        }

        /// <summary>
        /// Добавить свойство объекта
        /// </summary>
        public int AddProperty(TblProperties property) 
        {
            // On SqlCe the value is first turned into its string form. The 8000-byte check that
            // follows can therefore fire only for other providers, where a byte array is stored as
            // is.
            if (Provider == EProvider.SqlCe)
            {
                property.PropertyValue = PropertyValueAsString(property.PropertyValue);
            }
            if (property.PropertyValue != null && property.PropertyValue.GetType() == typeof(byte[]) && ((byte[])property.PropertyValue).Length > 8000)
            {
                throw new AssException("Ошибка значения свойства!Размер бинарных данных превышает 8Kb");
            }
            return AddIdentityObject(property);    
        }

        /// <summary>
        /// Удалить свойства
        /// </summary>
        public void RemoveProperties(IEnumerable<int> ids)
        {
            // Deletes the history rows first, then the blob rows, then the properties. Blob rows
            // are matched on their own ident column against these property ids, so a property's
            // blob is the one that shares its id.
            CrudWrapper.Delete<TblHistoryChangeProperties>(string.Format(" IDPROPERTY in ({0})", string.Join(",",ids)));
            var blobTab = GetTableAttribute<TblBlobs>();
            CrudWrapper.Delete<TblBlobs>(string.Format(" {0} in ({1})", blobTab.IdentColumn, string.Join(",", ids)));

            var propertyTab = GetTableAttribute<TblProperties>();
            CrudWrapper.Delete<TblProperties>(String.Format(" {0} in ({1})", propertyTab.IdentColumn, string.Join(",", ids)));
        }

        /// <summary>
        /// Добавить метку сигнала
        /// </summary>
        public void AddMetering(TblMeterings metering)
        {
            // Inserts the row without the update-first step that AddOrUpdateMeterings uses.
            CrudWrapper.Insert(metering);
        }

        public string AddOrUpdateMeterings(IEnumerable<TblMeterings> mm)
        {
            var ans = AddOrUpdateMeteringsBuffered(mm);
            // Returns null when no metering reported an error; otherwise returns the collected
            // error messages, one per line.
            return ans.Length <= 0 ? null : ans.ToString();
        }

        private StringBuilder AddOrUpdateMeteringsBuffered(IEnumerable<TblMeterings> mm)
        {
            StringBuilder ans = new StringBuilder();
            // Statements for providers other than PostgreSQL are collected in this buffer, which
            // passes text on through CrudWrapper.Exec. The buffer is cleared in finally, whatever
            // the outcome.
            var bufQuery = new BufferedQuery(500000, "", CrudWrapper.Exec);
            try
            {
                // Begins its own transaction, so all meterings in mm are committed together or
                // rolled back together.
                CrudWrapper.BeginTransaction();
                var helper = new SqlQueryHelper(Provider);
                foreach (var meterings in mm)
                {
                    // On PostgreSQL a parameterized upsert runs at once for each metering instead
                    // of buffering the update-then-insert text.
                    if (Provider == EProvider.PostgreSql)
                    {
                        CrudWrapper.Execute(helper.GetUpsertQueryWithParameters<TblMeterings>(), helper.GetParameters(meterings));
                        continue;
                    }
                    // Only errors raised while building or buffering one metering's query are
                    // caught here. They are journaled and collected, and the loop moves on to the
                    // next metering. Failures from Execute, Flush or the commit reach the outer
                    // catch, which rolls back and rethrows.
                    try
                    {
                        string query = GetQueryAddOrUpdateMetering(meterings);
                        bufQuery.AddQuery(query);
                    }
                    catch (Exception e)
                    {
                        JournalWriter.Put("DAL", Code.DALError, Resources.Error, e.Message, null);
                        ans.AppendLine(e.Message);
                    }
                }
                // Flush is inside the try and before CommitTransaction, so a failure during it is
                // rolled back together with the rest.
                bufQuery.Flush();
                CrudWrapper.CommitTransaction();
            }
            catch (Exception)
            {
                CrudWrapper.RollbackTransaction();
                throw;
            }
            finally
            {
                bufQuery.Clear();
            }

            return ans;
        }


        private string GetQueryAddOrUpdateMetering(TblMeterings m)
        {
            // A T-SQL upsert: the update runs first, and the insert follows when @@ROWCOUNT shows
            // the update touched no row.
            return String.Format("{0}; IF @@ROWCOUNT=0 {1} ;", CrudWrapper.GetUpdateQuery(m), CrudWrapper.GetInsertQuery(m));
        }


        private string MeteringWhereQuery(TblMeterings m)
        {
            // A metering with a nonzero status matches only stored rows whose STATUS is also
            // nonzero, while status 0 matches on the key alone. Removing a metering of status 2
            // therefore leaves a stored row of status 0 at the same key.
            var whereStatus = m.Status == 0 ? "" : " and not (STATUS = 0)";
            return MeteringWhereIdentQuery(m) + whereStatus;
        }

        private string MeteringWhereIdentQuery(TblMeterings m)
        {
            // A metering is keyed by five columns. TimeEnd is formatted to milliseconds with the
            // invariant culture so the comparison does not depend on the thread's culture.
            return String.Format("IDOBJECT = {0} and IDTYPE_OBJECT = {1} and TIME_END = '{2}' and IDOBJECT_AGGREGATE = {3} and IDOBJECT_AVERAGE = {4}", 
                m.Idobject, 
                m.IdtypeObject, 
                m.TimeEnd.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture), 
                m.IdobjectAggregate, 
                m.IdobjectAverage);
        }

        public void AddUpdatedMetering(TblMeterings m)
        {
            // The key columns are not among the updated ones, so the row keeps its identity. The
            // row to update is found with the status rule of MeteringWhereQuery.
            var args = new Dictionary<string, object>()
                   {
                       {"TimeBegin", m.TimeBegin},
                       {"Status", m.Status},
                       {"ValueMetering", m.ValueMetering},
                       {"TimeInsert", m.TimeInsert}
                   };
            CrudWrapper.Update<TblMeterings>(args, MeteringWhereQuery(m));
        }

        public int RemoveMetering(TblMeterings m)
        {
            var whereQ = MeteringWhereQuery(m);
            // Returns the number of rows the delete removed, which is 0 when none matched.
            return CrudWrapper.DeleteWithRowcount<TblMeterings>(whereQ);
        }

        public int RemoveMeterings(IEnumerable<TblMeterings> meterings)
        {
            var rows = 0;
            try
            {
                // Begins its own transaction. If any delete fails, the earlier deletes of this
                // call are rolled back and the exception is rethrown, so a count is returned only
                // after a commit.
                CrudWrapper.BeginTransaction();
                foreach (var meter in meterings)
                {
                    var whereQ = MeteringWhereQuery(meter);
                    rows += CrudWrapper.DeleteWithRowcount<TblMeterings>(whereQ);
                }
                CrudWrapper.CommitTransaction();
            }
            catch (Exception)
            {
                CrudWrapper.RollbackTransaction();
                throw;
            }
            return rows;
        }
        #endregion

        #region Updaters

        /// <summary>
        /// Внести идентификатор в таблицу 
        /// </summary>
        /// <returns>возвращает id объекта</returns>
        private int AddIdentityObject<T>(T obj) where T : IIdentityTable
        {
            // The attribute check uses the runtime type. The new id comes from GetNewId for T, is
            // written into obj before the insert and is then returned, so the caller's object
            // carries its id afterwards.
            if (GetTableAttribute<T>(obj) == null) throw new AssException("Не найдены аттрибуты таблицы");
            var id = CrudWrapper.GetNewId<T>();
            obj.SetId(id);
            CrudWrapper.Insert(obj);
            return id;
        }

        /// <summary>
        /// Отметить объект как удаленный
        /// </summary>
        public void RemoveObject(int id, DateTime timeDeleted)
        {
            // A soft delete: the row stays, with IsDelete 1 and the deletion time.
            // DeletedObjFilter then leaves out this object's events.
            var updates = new Dictionary<string, object>
                                {
                                    {"IsDelete",1},
                                    {"TimeDelete",timeDeleted}
                                };
            UpdateIdentityObject<TblObjects>(updates, id);
        }

        public void RemoveObjectForever(int id)
        {
            var tableTab = GetTableAttribute<TblObjects>();

            // Deletes only the OBJECTS row with that ident; this method leaves links, properties
            // and events that refer to the object untouched.
            CrudWrapper.Delete<TblObjects>(string.Format(" {0} = {1}", tableTab.IdentColumn, id.ToString()));
        }

        public void UpdateObject(int id, string newName)
        {
            var updates = new Dictionary<string, object>
                                {
                                    {"ObjectName", newName}
                                };
            UpdateIdentityObject<TblObjects>(updates, id);
        }

        private Dictionary<string, object> GetPropertyUpdates(object value, int quality, DateTime timestamp)
        {
            // Applies the same SqlCe string conversion and 8000-byte rule as AddProperty, so both
            // update overloads store values exactly as an insert would.
            if (Provider == EProvider.SqlCe)
            {
                value = PropertyValueAsString(value);
            }

            if (value != null && value.GetType() == typeof(byte[]) && ((byte[])value).Length > 8000)
            { 
                throw new AssException("Ошибка значения свойства!Размер бинарных данных превышает 8Kb"); 
            }

            var updates = new Dictionary<string, object>
                                {
                                    {"PropertyValue",value},
                                    {"Quality",quality},
                                    {"TimeStamp",timestamp}
                                };
            return updates;
        }

        /// <summary>
        /// Обновить свойство объекта
        /// </summary>
        public void UpdateProperty(int idProperty, object value, int quality, DateTime timestamp)
        {
            // Ids of zero or below are rejected before any query runs.
            if (idProperty <= 0) throw new AssException("idProperty isn't correct:" + idProperty);
            var updates = GetPropertyUpdates(value, quality, timestamp);
            UpdateIdentityObject<TblProperties>(updates, idProperty);
        }

        /// <summary>
        /// Обновить свойство объекта
        /// </summary>
        public void UpdateProperty(int objectId, int idTypeProperty, object value, int quality, DateTime timestamp)
        {
            // objectId must be positive, but idTypeProperty may be 0. Every property row of that
            // type under the object gets the new value, quality and timestamp.
            if (objectId <= 0 || idTypeProperty < 0) throw new AssException(string.Format("Args isn't correct:ObjectId={0} typeId={1} ", objectId, idTypeProperty));
            var updates = GetPropertyUpdates(value, quality, timestamp);
            CrudWrapper.Update<TblProperties>(updates, String.Format("IDTYPE_PROPERTY={0} and IDOBJECT_PARENT={1}", 
                idTypeProperty,
                objectId));
        }

        #endregion

        #region Blobs

        /// <summary>
        /// With byId 5 and column NUM_RECORD this gives "select max(NUM_RECORD) from &lt;table&gt;
        /// where &lt;ident&gt;=5". Without byId the maximum is taken over the whole table.
        /// </summary>
        private string MaxValueQuery<T>(string maxColumn, int? byId = null)
        {
            var table = GetTableAttribute<T>();
            
            return byId.HasValue ? 
                string.Format("select max({3}) from {1} where {0}={2}", table.IdentColumn, table.TableName, byId.Value, maxColumn) :
                string.Format("select max({1}) from {0}", table.TableName, maxColumn);
        }

        private string GetPrepareMaxNumBlob(int? idBlob = null)
        {
            return
                String.Format(
                    "declare @maxnum int;set @maxnum=ISNULL(({0}),0);",
                    idBlob != null ? MaxValueQuery<TblBlobs>("NUM_RECORD", idBlob) : MaxValueQuery<TblBlobs>("NUM_RECORD"));
        }

        public void UpdateBlob(int idBlob, byte[] value, DateTime timestamp, bool isHist)
        {
            if (idBlob <= 0) throw new AssException("idBlob isn't correct:" + idBlob);
            var blobTab = GetTableAttribute<TblBlobs>();
            // Without isHist, the blob's latest record (the one with the highest NUM_RECORD) is
            // overwritten. With isHist, a new record is added and the old ones stay as history.
            if (!isHist)
            {
                //Обновляем запись по идентификатору блоба с максимальным номером
                var prepareMaxNumBlob = GetPrepareMaxNumBlob(idBlob);
                var updates = new Dictionary<string, object>
                    {
                        { "BlobValue", value }, { "TimeStamp", timestamp}
                    };
                // PostgreSQL gets the max subquery inline, because the @maxnum script is T-SQL.
                if (Provider == EProvider.PostgreSql)
                    CrudWrapper.Update<TblBlobs>(updates, String.Format("{0}={1} and NUM_RECORD=({2})", blobTab.IdentColumn, idBlob, MaxValueQuery<TblBlobs>("NUM_RECORD", idBlob)));
                else
                    CrudWrapper.Update<TblBlobs>(updates, String.Format("{0}={1} and NUM_RECORD=@maxnum", blobTab.IdentColumn, idBlob), prepareMaxNumBlob);
                return;
            }
            AddBlob(idBlob, value, timestamp);
        }

        public void AddBlob(int idBlob, byte[] value, DateTime timestamp)
        {
            //Добавляем запись с  инкрементированным номером
            var prepareMaxNumBlob = GetPrepareMaxNumBlob();
            var exprParam = new Dictionary<string, string>
                                {
                                    {"NumRecord", "@maxnum+1"}
                                };
            var blobRecord = new TblBlobs
            {
                BlobValue = value,
                IdBlob = idBlob,
                TimeStamp = timestamp
            };
            if (Provider == EProvider.PostgreSql)
            {
                var helper = new SqlQueryHelper(Provider);
                // The @NumRecord placeholder in the insert text is replaced by the coalesce
                // subquery, so the database computes NumRecord in the same statement.
                CrudWrapper.Execute(helper.GetInsertQueryWithParameters<TblBlobs>().Replace("@NumRecord",
                    string.Format("coalesce(({0}),0)+1", MaxValueQuery<TblBlobs>("NUM_RECORD"))), helper.GetParameters(blobRecord));
                return;
            }
            CrudWrapper.Insert(blobRecord, exprParam, prepareMaxNumBlob);
        }

        public TblBlobs GetBlob(int idBlob)
        {
            if (idBlob <= 0) throw new AssException("idBlob isn't correct:" + idBlob);
            var blobTab = GetTableAttribute<TblBlobs>();
            // Sorted newest first, so FirstOrDefault gives the latest record, or null when the
            // blob has none.
            var blobRes = CrudWrapper.Select<TblBlobs>(String.Format("where {0}={1} order by NUM_RECORD desc", blobTab.IdentColumn, idBlob));
            return blobRes.FirstOrDefault();
        }

        public IEnumerable<TblBlobs> GetBlobs(IEnumerable<int> idBlobs)
        {
            // Every id is checked before the query, and a non-positive one throws. An empty list
            // passes the check and then throws from GetIn.
            foreach (var idBlob in idBlobs)
                if (idBlob <= 0) throw new AssException("idBlob isn't correct:" + idBlob);
            var blobTab = GetTableAttribute<TblBlobs>();
            // The latest record of each blob, as GetBlob gives it.
            var blobRes = CrudWrapper.Select<TblBlobs>(String.Format("where {0} in {1} and NUM_RECORD = (select max(b.NUM_RECORD) from {2} b where b.{0} = {2}.{0})",
                blobTab.IdentColumn, GetIn(idBlobs), blobTab.TableName));
            return blobRes;
        }

        #endregion

        /// <summary>
        /// Добавить историю об обновлении свойства.
        /// </summary>
        public void AddHistoryProperty(TblHistoryChangeProperties historyChangeProperties)
        {
            // Uses the same SqlCe string conversion as AddProperty, but does not check the byte
            // size.
            if (Provider == EProvider.SqlCe)
            {
                historyChangeProperties.PropertyValue =
                    PropertyValueAsString(historyChangeProperties.PropertyValue);
            }
            CrudWrapper.Insert(historyChangeProperties);
        }

        public void Exec(string query)
        {
            CrudWrapper.Exec(query);
        }

        /// <summary>
        /// Обновить объект при помощи словаря
        /// </summary>
        private void UpdateIdentityObject<T>(Dictionary<string, object> updates, int id)
        {
            // Throws when T carries no table attribute; otherwise updates the single row whose
            // ident column equals id.
            var tab = GetTableAttribute<T>();
            if (tab == null) throw new AssException("GetTableAttribute failed " + typeof(T));
            CrudWrapper.Update<T>(updates, string.Format("{0}={1}", tab.IdentColumn, id));
        }

        #endregion

        #region Lib requests

        public IEnumerable<TblLibTypeObjects> GetLibTypeObjects(IEnumerable<int> typesIds)
        {
            var prop = GetTableAttribute<TblLibTypeObjects>();
            // Matches the ident column of the type table. An empty list throws from GetIn.
            return CrudWrapper.Select<TblLibTypeObjects>(string.Format("where {0} in {1}", prop.IdentColumn, this.GetIn(typesIds)));
        }

        public IEnumerable<TblLibLinkObjectObject> GetLibLinkObjectObject(IEnumerable<int> objectsFromIds)
        {
            // Selects the link rules whose IDTYPE_OBJECT_FROM is one of the given types. An empty
            // list throws from GetIn.
            return CrudWrapper.Select<TblLibLinkObjectObject>(string.Format("where {0} in {1}", "IDTYPE_OBJECT_FROM", this.GetIn(objectsFromIds)));
        }

        public IEnumerable<TblLibTypeProperties> GetLibTypeProperties(IEnumerable<int> typesIds = null)
        {
            var prop = GetTableAttribute<TblLibTypeProperties>();
            // A null list returns every row, while an empty one throws from GetIn.
            if (typesIds != null)
                return CrudWrapper.Select<TblLibTypeProperties>(string.Format("where {0} in {1}", prop.IdentColumn, this.GetIn(typesIds)));
            return CrudWrapper.Select<TblLibTypeProperties>();
        }

        public IEnumerable<TblLibLinkObjectProperty> GetLibLinkObjectProperty(IEnumerable<int> objectsTypesIds)
        {
            // Matches IDTYPE_OBJECT against the given object type ids. An empty list throws from
            // GetIn.
            return CrudWrapper.Select<TblLibLinkObjectProperty>(string.Format("where {0} in {1}", "IDTYPE_OBJECT", this.GetIn(objectsTypesIds)));
        }

        #endregion

        public void Dispose()
        {
            // Dispose closes the session, so wrapping a Dal in a using block ends its session.
            CloseSession();
        }

        #region Events

        public void AddEvents(TblEvents events)
        {
            CrudWrapper.Insert(events);
        }

        /// <summary>
        /// Обновляет данные для переходов состояний
        /// </summary>
        public void AddEventUpdating(TblEvents e)
        {
           // The nine listed columns are overwritten, null values included. IdObject, TimeEvent
           // and IdCodeEvent only locate the row through EventsKey and are not changed.
           var args = new Dictionary<string, object>();

            args["ValueFormula"] = e.ValueFormula;
            args["PrevValueFormula"] = e.PrevValueFormula;
            args["TimeReceipt"] = e.TimeReceipt;
            args["Severity"] = e.Severity;
            args["Ack"] = e.Ack;
            args["AckTime"] = e.AckTime;
            args["AckFamily"] = e.AckFamily;
            args["Comment"] = e.Comment;
            args["TimeInsert"] = e.TimeInsert;
            
            CrudWrapper.Update<TblEvents>(args, EventsKey(new[] { e }));
        }
        public IEnumerable<TblEvents> GetEvents(IEnumerable<int> objects, DateTime timeBegin, DateTime timeEnd)
        {
            // A null list throws, and an empty one returns an empty list before GetIn is reached.
            // Both ends of the time range are inclusive. Unlike the overloads built on
            // DeletedObjFilter, this one also returns events of objects flagged as deleted.
            if (objects == null) throw new ArgumentNullException("objects");
            if (!objects.Any()) return new List<TblEvents>(0);
            return
                CrudWrapper.Select<TblEvents>(String.Format("P where IDOBJECT in {0} and TIME_EVENT>='{1}' and TIME_EVENT<='{2}'",
                    GetIn(objects), timeBegin.SqlTime(), timeEnd.SqlTime()));
        }

        public IEnumerable<TblEvents> GetEvents(IEnumerable<int> ids, DateTime time, bool isTimeBegin)
        {
            if (ids == null) throw new ArgumentNullException("ids");
            if (!ids.Any()) return new List<TblEvents>(0);
            // With isTimeBegin true, the select keeps events at or after time; with false, those
            // at or before it.
            var dateCheck = isTimeBegin ? " >= " : " <= ";
            return
                CrudWrapper.Select<TblEvents>(String.Format("P where IDOBJECT in {0} and TIME_EVENT{1}'{2}'",
                    GetIn(ids), dateCheck, time.SqlTime()));
        }

        public IEnumerable<TblEvents> GetEvents(IEnumerable<int> objects)
        {
            if (objects == null) throw new ArgumentNullException("objects");
            if (!objects.Any()) return new List<TblEvents>(0);
            // Returns every event of the listed objects with no time limit, deleted objects
            // included.
            return
                CrudWrapper.Select<TblEvents>(String.Format("P where IDOBJECT in {0}", GetIn(objects)));
        }

        public IEnumerable<TblEvents> GetEvents(DateTime timeBegin, DateTime timeEnd)
        {
            // Both bounds are inclusive, and only events of objects not flagged as deleted are
            // returned.
            return
                CrudWrapper.Select<TblEvents>(String.Format("{2} and TIME_EVENT>='{0}' and TIME_EVENT<='{1}'", timeBegin.SqlTime(), timeEnd.SqlTime(), DeletedObjFilter));
        }

        public IEnumerable<TblEvents> GetEvents(DateTime time, bool isTimeBegin)
        {
            // Same direction rule as the id-list overload, restricted by DeletedObjFilter to
            // objects not flagged as deleted.
            var dateCheck = isTimeBegin ? " >= " : " <= ";
            return
                CrudWrapper.Select<TblEvents>(String.Format("{0} and TIME_EVENT{1}'{2}'", DeletedObjFilter, dateCheck, time.SqlTime()));
        }

        public IEnumerable<TblEvents> GetEvents()
        {
            //Берем не удаленные (не null) объекты и события
            string where = DeletedObjFilter;
            // If the select throws, the exception is caught and null is returned instead of a
            // list, so callers get null rather than an exception.
            try
            {
                return CrudWrapper.Select<TblEvents>(where);
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Квитирование событий
        /// </summary>
        /// <param name="events">Список квитируемых событий</param>
        /// <param name="time">Время квитирования</param>
        /// <param name="ackFamily">Идентификатор оператора</param>
        /// <param name="comment">Комментарии</param>
        public void AckEvents(IEnumerable<TblEvents> events, DateTime time, string ackFamily, string comment)
        {
            // Sets Ack to 1 along with the time and the operator. A null comment leaves any stored
            // comment in place, while a non-null one replaces it. An empty event list throws from
            // EventsKey.
            var args = new Dictionary<string, object> { { "Ack", 1 }, { "AckTime", time }, { "AckFamily", ackFamily } };
            if (comment != null)
                args.Add("Comment", comment);
            CrudWrapper.Update<TblEvents>(args, EventsKey(events));
        }

        /// <summary>
        /// Matches each event by its object, time (to the millisecond, as AddEvents stores it)
        /// and code.
        /// </summary>
        private string EventsKey(IEnumerable<TblEvents> events)
        {
            if (events == null || !events.Any()) throw new AssException("Вызов EventsKey c пустым списком!");
            // For object 12 with code 3, each term reads (IDOBJECT = 12 and TIME_EVENT = '<time>'
            // and IDOBJECT_CODE_EVENT = 3), and the terms are joined with " or ". An empty list
            // throws AssException.
            return string.Join(" or ", events.Select(e => string.Format(CultureInfo.InvariantCulture, "(IDOBJECT = {0} and TIME_EVENT = '{1:yyyy-MM-dd HH:mm:ss.fff}' and IDOBJECT_CODE_EVENT = {2})",
                e.IdObject, e.TimeEvent, e.IdCodeEvent)));
        }

        public void CommentEvents(IEnumerable<TblEvents> events, string comment)
        {
            var args = new Dictionary<string, object>();
            if (comment != null)
                args.Add("Comment", comment);
            // Writes only the comment column of the events that EventsKey matches. An empty list
            // throws.
            CrudWrapper.Update<TblEvents>(args, EventsKey(events));
        }

        public int GetEventsCount(EventsRequestParams request)
        {
            // The request builds its select with COUNT(*) aliased as RowsCount so the result maps
            // onto TblRowsCount. When no row comes back, the count is 0.
            var query = ForProvider(request.ToSqlSelect("COUNT(*) AS RowsCount"));
            var eventsCount = CrudWrapper.Get<TblRowsCount>(query).FirstOrDefault();
            return eventsCount == null ? 0 : eventsCount.RowsCount;
        }

        /// <summary>
        /// PostgreSQL takes the bracketed names of the event queries bare.
        /// </summary>
        private string ForProvider(string query)
        {
            // Every square bracket in the text is removed, so [TIME_EVENT] becomes TIME_EVENT.
            // Other providers get the query unchanged.
            return Provider == EProvider.PostgreSql ? query.Replace("[", "").Replace("]", "") : query;
        }

        public IEnumerable<TblEvents2> GetEvents(EventsRequestParamsFull request)
        {
            var query = ForProvider(request.ToSqlSelect());

            // The final query text is written at NLog's Trace level before it runs.
            LogManager.GetCurrentClassLogger().Trace(query);

            return CrudWrapper.Get<TblEvents2>(query);
        }

        #endregion 
    }
}
