/*
 * Keeps a tree-shaped address space of objects, typed links between them and object properties in
 * a database reached through IDal instances from the factory. Each public call opens its own IDal
 * and disposes it when done. Writes go through DoInTransaction, which holds a lock and commits or
 * rolls back as a unit. Helpers take an optional IDal so that nested reads stay on the same
 * connection and transaction. A link is one TblLinkObjects row plus a list of TblLinkObjectsTime
 * install/uninstall records, and it is alive while any record has no uninstall time. Removing an
 * object closes or deletes its links and then recurses into child objects that are left with no
 * incoming links.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using AddressSpaceStorage.DAL;
using static AddressSpaceStorage.DAL.DbObjects;
using Grid;
using NLog;

namespace AddressSpaceStorage.BLL
{
    /// <summary>
    /// Storage backed by IDal; the class holds no connection between calls, only the factory, the
    /// lazily filled property definition cache and the lock object.
    /// </summary>
    public class DbAddressSpaceStorage : IAddressSpaceStorage
    {
        /// <summary>
        /// Source of every IDal used here; each call to OpenDal asks it for a fresh instance, which
        /// the caller must dispose.
        /// </summary>
        private readonly IDalFactory _dalFactory;

        /// <summary>
        /// SQL text run by CreateAddressSpace; it must be set before that call or an AssException
        /// is thrown.
        /// </summary>
        public string CreateAddressSpaceScript { get; set; }

        /// <summary>
        /// Property definitions keyed by IdTypeProperty, loaded once on first use by
        /// GetPropertyDefinition and never reloaded, so definitions added later are not seen by
        /// this instance.
        /// </summary>
        private Dictionary<int, TblLibTypeProperties> _propertiesDefinitionCache;

        /// <summary>
        /// Serializes transactional writes and link loads on this instance, so two DoInTransaction
        /// calls never run at once.
        /// </summary>
        private readonly object _sync = new object();

        public DbAddressSpaceStorage(IDalFactory dalFactory)
        {
            _dalFactory = dalFactory;
        }

        /// <summary>
        /// Open and Close have no body because every operation obtains and disposes its own IDal
        /// through OpenDal.
        /// </summary>
        public void Open()
        {
        }

        public void Close()
        {
        }

        private IDal OpenDal()
        {
            return _dalFactory.GetDal();
        }

        /// <summary>
        /// Makes sure a root object exists for each of the listed library type ids; a root is added
        /// only when no live root already has that type as its DefinitionId, so repeated calls add
        /// no duplicates.
        /// </summary>
        private void AddRoots()
        {
            var typeObjectIds = new[] { 1, 2, 3, 6, 7 };
            using (var dal = OpenDal())
            {
                var eqTypes = dal.GetLibTypeObjects(typeObjectIds);
                // RootObjects opens a second IDal of its own while this one is still open, and it
                // returns only roots that are not marked deleted.
                var roots = RootObjects().ToList();
                foreach (var objlt in eqTypes)
                    if (!roots.Any(root => root.DefinitionId == objlt.IdtypeObject))
                        dal.AddObject(new TblObjects
                            {
                                IdTypeObject = objlt.IdtypeObject,
                                ObjectName = objlt.TypeObjectName
                            });
            }
        }

        /// <summary>
        /// Создание таблиц и справочника БД
        /// </summary>
        /// <param name="fast"></param>
        /// <exception cref="AssException">Если CreateAddressSpaceScript = null</exception>
        public void CreateAddressSpace(bool fast = false)
        {
            // Both null and an empty script are rejected before any database work.
            if (string.IsNullOrEmpty(CreateAddressSpaceScript))
                throw new AssException("CreateAddressSpaceScript is null");
            var logger = LogManager.GetCurrentClassLogger();
            // Slow path: the script is split on every line that begins with GO, in any letter
            // case, and each non-empty batch is run alone, so one failing batch is skipped without
            // stopping the others.
            if (!fast)
            {
                Regex regex = new Regex("^GO", RegexOptions.IgnoreCase | RegexOptions.Multiline);
                string[] parts = regex.Split(CreateAddressSpaceScript);
                using (var dal = OpenDal())
                {
                    // Regex.Split yields empty strings, for example when the script begins with
                    // GO, and these are skipped.
                    foreach (string part in parts.Where(x => x != string.Empty))
                        try
                        {
                            // Any exception from a batch is swallowed and nothing is logged, so
                            // partial failures are silent.
                            dal.Exec(part);
                        }
                        catch (Exception)
                        {
                        }
                }
            }
            else
            {
                // Fast path: the whole script goes to the database in one Exec call, and the
                // elapsed time is logged; on failure the error is logged and not rethrown.
                try
                {
                    logger.Info(@"Начат быстрый импорт справочника в базу...");
                    Stopwatch ts = new Stopwatch();
                    ts.Start();
                    using (var dal = OpenDal())
                        dal.Exec(CreateAddressSpaceScript);
                    ts.Stop();
                    logger.Info($@"Быстрый импорт справочника в базу завершен за {ts.ElapsedMilliseconds} мс");
                }
                catch (Exception ex)
                {
                    logger.Error(ex, @"Сбой при быстром импорте справочника в базу");
                }
            }
            // Runs after either path, even when the fast import failed, so root objects for the
            // listed types are added to whatever schema exists.
            AddRoots();
        }

        /// <summary>
        /// Empties links, objects and blobs, then adds the root objects back; each step is in its
        /// own try block, so a failure in one step still lets the later steps run, and no error
        /// reaches the caller.
        /// </summary>
        public void Clear()
        {
            using (var dal = OpenDal())
            {
                try
                {
                    // Links are cleared before objects, which matches the order in which links
                    // refer to objects.
                    dal.ClearLinks();
                }
                catch (Exception)
                {
                }
                try
                {
                    dal.ClearObjects();
                }
                catch (Exception)
                {
                }
                try
                {
                    dal.ClearBlobs();
                }
                catch (Exception)
                {
                }
                try
                {
                    // After the wipe no roots exist, so AddRoots adds one root for each listed
                    // type.
                    AddRoots();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Получить корневые объекты дерева
        /// </summary>
        /// <returns></returns>
        public IEnumerable<ObjectInfo> RootObjects()
        {
            // Only roots whose IsDelete is false or null are returned; a null flag is reported as
            // IsDeleted false.
            IEnumerable<TblObjects> roots;
            using (var dal = OpenDal())
                roots = dal.GetRoots();
            return roots.Where(ob => ob.IsDelete == false || ob.IsDelete == null).Select(ob => new ObjectInfo
                {
                    Id = ob.IdObjects,
                    DefinitionId = ob.IdTypeObject,
                    Name = ob.ObjectName,
                    IsDeleted = ob.IsDelete ?? false
                }).ToList();
        }

        /// <summary>
        /// Получить список связей, данного объекта По наличию 
        /// Использует LinkObjectFullInfo.FromId
        /// </summary>
        /// <param name="toObjectId"></param>
        /// <returns></returns>
        public IEnumerable<LinkObjectInfo> GetLinksTo(int toObjectId)
        {
            // Loads links ending at toObjectId; in each result FromId is toObjectId and ObjectId
            // is the other end of the link.
            return GetLinks(toObjectId, false);
        }

        /// <summary>
        ///  Получить список связей, данного объекта По наличию
        ///  Использует LinkObjectFullInfo.ToId
        /// </summary>
        /// <param name="fromObjectId"></param>
        /// <returns></returns>
        public IEnumerable<LinkObjectInfo> GetLinks(int fromObjectId)
        {
            // Loads links starting at fromObjectId; in each result FromId is fromObjectId and
            // ObjectId is the object at the far end.
            return GetLinks(fromObjectId, true);
        }

        /// <summary>
        /// Получить список связей, данных объектов По наличию 
        /// Использует LinkObjectFullInfo.FromId
        /// </summary>
        /// <param name="fromObjectIds"> </param>
        /// <param name="relations"> </param>
        /// <returns></returns>
        public IEnumerable<LinkObjectFullInfo> GetLinks(IEnumerable<int> fromObjectIds, IEnumerable<Relation> relations)
        {
            // Batch form of the outgoing query for many source objects, filtered by the given
            // relations, which are turned into link type ids before the DAL call.
            return GetLinksMany(fromObjectIds, relations, true);
        }

        /// <summary>
        /// Получить список связей данных объектов По наличию
        /// Использует LinkObjectFullInfo.ToId
        /// </summary>
        /// <param name="toObjectIds"> </param>
        /// <param name="relations"> </param>
        /// <returns></returns>
        public IEnumerable<LinkObjectFullInfo> GetLinksTo(IEnumerable<int> toObjectIds, IEnumerable<Relation> relations)
        {
            // Batch form of the incoming query; the relations filter works the same as in the
            // outgoing form.
            return GetLinksMany(toObjectIds, relations, false);
        }

        /// <summary>
        /// bFrom true loads links that start at the object, and false loads links that end at it.
        /// </summary>
        private IEnumerable<LinkObjectInfo> GetLinks(int objectId, bool bFrom, IDal dalInput = null)
        {
            // Loading happens under _sync; the conversion runs after the lock is released, because
            // it only works on the lists already loaded.
            List<TblLinkObjects> links;
            Dictionary<int, TblLinkObjectsTime[]> hists;
            lock (_sync)
            {
                // With no IDal given, a private one is opened and disposed; a given IDal is used
                // and left open, so callers inside a transaction read their own uncommitted
                // changes.
                if (dalInput == null)
                {
                    using (var dal = OpenDal())
                    {
                        LoadLinks(objectId, bFrom, dal, out links, out hists);
                    }
                }
                else
                {
                    LoadLinks(objectId, bFrom, dalInput, out links, out hists);
                }
            }
            return ConvertTblLinksToLinkInfo(links, hists, bFrom);
        }

        /// <summary>
        /// Same as the single-object GetLinks, but for a set of objects and optional relations; a
        /// null relations value is passed to the DAL as null.
        /// </summary>
        private IEnumerable<LinkObjectFullInfo> GetLinksMany(IEnumerable<int> objectIds, IEnumerable<Relation> relations, bool bFrom, IDal dalInput = null)
        {
            List<TblLinkObjects> links;
            Dictionary<int, TblLinkObjectsTime[]> hists;
            lock (_sync)
            {
                if (dalInput == null)
                {
                    using (var dal = OpenDal())
                    {
                        LoadLinksMany(objectIds, relations, bFrom, dal, out links, out hists);
                    }
                }
                else
                {
                    LoadLinksMany(objectIds, relations, bFrom, dalInput, out links, out hists);
                }
            }
            return ConvertTblLinksToLinkInfo(links, hists, bFrom);
        }

        /// <summary>
        /// Emits one LinkObjectFullInfo per history record, not per link: a link installed, removed
        /// and installed again yields two entries with the same LinkId and different TimeInstall
        /// and TimeUninstall. FromId always holds the queried object and ObjectId the opposite end,
        /// whichever direction bFrom selects.
        /// </summary>
        private IEnumerable<LinkObjectFullInfo> ConvertTblLinksToLinkInfo(List<TblLinkObjects> links, Dictionary<int, TblLinkObjectsTime[]> hists, bool bFrom)
        {
            // The loaders leave hists null when there are no links, so this early return must come
            // before any hists lookup.
            if (links.Count == 0)
                return new LinkObjectFullInfo[0];
            List<LinkObjectFullInfo> result = new List<LinkObjectFullInfo>();

            foreach (var l in links)
            {
                TblLinkObjectsTime[] hist;
                // A link with no history records gives no output at all.
                if (hists.TryGetValue(l.IdlinkObjects, out hist))
                {
                    result.AddRange(hist.Select(hist1 => new LinkObjectFullInfo
                        {
                            ObjectId = bFrom ? l.IdobjectTo : l.IdobjectFrom,
                            Relation = l.IdtypeObjectLink == null ? default(Relation) : ((int) l.IdtypeObjectLink).ToRelation(),
                            TimeInstall = hist1.TimeInstall,
                            TimeUninstall = hist1.TimeUninstall,
                            Coef = hist1.Coef,
                            LinkId = l.IdlinkObjects,
                            FromId = !bFrom ? l.IdobjectTo : l.IdobjectFrom
                        })
                    );
                }
            }
            return result;
        }

        /// <summary>
        /// Loads the links of one object in the chosen direction and then, in one batch, the
        /// history for all of them; hists stays null when no link is found.
        /// </summary>
        private void LoadLinks(int objectId, bool bFrom, IDalLinks dalInput, out List<TblLinkObjects> links, out Dictionary<int, TblLinkObjectsTime[]> hists)
        {
            hists = null;
            links = dalInput.GetLinks(objectId, bFrom).ToList();
            if (links.Count == 0)
                return;
            hists = dalInput.GetLinksHistory(links.Select(l => l.IdlinkObjects));
        }

        /// <summary>
        /// Batch form of LoadLinks; the relation filter is mapped with ToLinkObjectId and keeps a
        /// null value null.
        /// </summary>
        private void LoadLinksMany(IEnumerable<int> objectIds, IEnumerable<Relation> relations, bool bFrom, IDalLinks dalInput, out List<TblLinkObjects> links, out Dictionary<int, TblLinkObjectsTime[]> hists)
        {
            hists = null;
            links = dalInput.GetLinksMany(objectIds, relations?.Select(r => r.ToLinkObjectId()), bFrom).ToList();
            if (links.Count == 0)
                return;
            hists = dalInput.GetLinksHistory(links.Select(l => l.IdlinkObjects));
        }

        /// <summary>
        /// Получить объекты по ID
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        public IEnumerable<ObjectInfo> GetObjects(IEnumerable<int> ids)
        {
            return GetObjects(ids, null);
        }

        /// <summary>
        /// Maps object rows to ObjectInfo, including deleted objects and their TimeDeleted; ToList
        /// materializes the result before returning.
        /// </summary>
        private IEnumerable<ObjectInfo> GetObjects(IEnumerable<int> ids, IDal dal)
        {
            return LoadDalObjects(ids, dal).Select(ob =>
                new ObjectInfo
                    {
                        Id = ob.IdObjects,
                        DefinitionId = ob.IdTypeObject,
                        Name = ob.ObjectName,
                        IsDeleted = ob.IsDelete ?? false,
                        TimeDeleted = ob.TimeDelete
                    }).ToList();
        }

        /// <summary>
        /// Uses the caller's IDal when given, so it takes part in the caller's transaction;
        /// otherwise a private IDal is opened and disposed.
        /// </summary>
        private IEnumerable<TblObjects> LoadDalObjects(IEnumerable<int> ids, IDal dal)
        {
            if (dal != null)
                return dal.GetObjects(ids);
            IEnumerable<TblObjects> result;
            using (var d = OpenDal())
            {
                result = d.GetObjects(ids);
            }
            return result;
        }

        /// <summary>
        /// Returns the live objects of the given types, leaving out any object whose incoming links
        /// all have an uninstall time. An object with no incoming links, such as a root, is kept.
        /// Example: object 7 whose only parent link was uninstalled is left out, while object 8
        /// with one open parent link is returned.
        /// </summary>
        public IEnumerable<ObjectInfo> GetObjectsByTypes(IEnumerable<int> ids)
        {
            TblObjects[] objs;
            IEnumerable<LinkObjectFullInfo> links = null;
            using (var dal = OpenDal())
            {
                objs = dal.GetObjectsByType(ids).Where(o => o.IsDelete == null || o.IsDelete == false).ToArray();
                if (objs.Length > 0)
                    links = GetLinksMany(objs.Select(o => o.IdObjects), null, false, dal);
            }
            List<ObjectInfo> result = new List<ObjectInfo>();
            foreach (TblObjects obj in objs)
            {
                // FromId on incoming-link results is the queried object, so this picks the history
                // entries of links ending at obj.
                var linksTo = links.Where(l => l.FromId == obj.IdObjects);
                if (linksTo != null && linksTo.Any() && linksTo.All(l => l.TimeUninstall != null))
                    continue;
                result.Add(new ObjectInfo
                    {
                        Id = obj.IdObjects,
                        DefinitionId = obj.IdTypeObject,
                        Name = obj.ObjectName,
                        IsDeleted = obj.IsDelete ?? false,
                        TimeDeleted = obj.TimeDelete
                    });
            }
            return result;
        }

        /// <summary>
        /// All objects are added in one transaction, so an exception on any of them rolls back the
        /// whole batch and no OutId from that batch refers to a committed row.
        /// </summary>
        public void AddObjects(IEnumerable<AddObjectArgs> objects)
        {
            DoInTransaction(dal =>
                {
                    foreach (var o in objects)
                        AddObject(o, dal);
                });
        }

        /// <summary>
        /// Adds properties to existing objects in one transaction; each argument's ParentId names
        /// the owning object and its new id is written back to OutId.
        /// </summary>
        public void AddProperties(IEnumerable<AddPropertyArgs> properties)
        {
            DoInTransaction(dal =>
                {
                    foreach (var p in properties)
                        p.OutId = AddProperty(p.ParentId, p, dal);
                });
        }

        /// <summary>
        /// Добавить объект в БД
        /// </summary>
        private void AddObject(AddObjectArgs args, IDal dal)
        {
            // An object name is required; the exception rolls back the transaction that contains
            // the call.
            if (string.IsNullOrEmpty(args.Name))
            {
                throw new ArgumentNullException("args", "args.Name не задано");
            }
            var id = dal.AddObject(new TblObjects
                {
                    IdTypeObject = args.DefinitionId,
                    ObjectName = args.Name
                });
            // OutId is set as soon as the object row exists, before the link and properties are
            // added.
            args.OutId = id;
            if (!args.IsRootObject)
            {
                // Every non-root object must come with link arguments, which describe its link
                // from ParentId to the new object.
                if (args.LinkArgs == null)
                {
                    throw new ArgumentNullException("LinkArgs", "LinkArgs не заданы");
                }
                // An uninstall time is taken only when LinkArgs is a LinkObjectInfo; otherwise the
                // new link is open.
                DateTime? uninstallTime = (args.LinkArgs as LinkObjectInfo)?.TimeUninstall;
                args.OutLinkId = LinkObject(args.ParentId, id, args.LinkArgs.Relation.ToLinkObjectId(), args.LinkArgs.Coef, args.LinkArgs.TimeInstall, uninstallTime, dal);
            }
            if (args.Properties == null)
                return;
            // Properties are added after the object row exists, because they are keyed by its new
            // id.
            foreach (var pa in args.Properties)
            {
                pa.OutId = AddProperty(id, pa, dal);
            }
        }

        /// <summary>
        /// Runs the action on one IDal in one transaction while holding _sync. Any exception rolls
        /// back and is rethrown with its original stack; the commit is reached only when the action
        /// returns normally.
        /// </summary>
        private void DoInTransaction(Action<IDal> action)
        {
            lock (_sync)
            {
                using (var dal = OpenDal())
                {
                    dal.BeginTransaction();
                    try
                    {
                        action.Invoke(dal);
                    }
                    catch (Exception)
                    {
                        dal.RollbackTransaction();
                        throw;
                    }
                        dal.CommitTransaction();
                }
            }
        }

        /// <summary>
        /// Связать объекты
        /// </summary>
        /// <param name="links"></param>
        public void LinkObjects(IEnumerable<LinkObjectAddArgs> links)
        {
            // All links in the batch share one transaction, and new links are always open, with no
            // uninstall time.
            DoInTransaction(dal =>
                {
                    foreach (var o in links)
                    {
                        o.OutId = LinkObject(o.FromId, o.ToId, o.Relation.ToLinkObjectId(), o.Coef, o.TimeInstall, null, dal);
                    }
                });
        }

        /// <summary>
        /// Создать связь между объектами
        /// </summary>
        private int LinkObject(int from, int to, int rel, double coef, DateTime timeInstall, DateTime? timeUninstall, IDal dal)
        {
            // Rejects non-positive ids, a self link and a negative relation id.
            if (from <= 0 || to <= 0 || from == to || rel < 0)
            {
                //Ошибка аргументов
                throw new AssException($"arguments for link objects incorrect from {from} to {to} rel {rel} ");
            }
            //Если существет удаленный объект с данным ID то транзакция будет прервана
            foreach (var o in dal.GetObjects(new[] {from, to}).Where(o => o.IsDelete == true))
            {
                throw new AssException($"Попытка создать связь с объектом({o.ObjectName} ид={o.IdObjects}), который был удален ");
            }
            //Если существует обратная связь, она должна быть удалена перед добавлением, иначе транзакция будет прервана
            if (HasAliveLinks(from, to, dal))
                throw new AssException($"Попытка создать связь ({from}-{to}), при наличии свзяи ({to}-{from})");

            // Finds existing links between the same pair in this direction, so one with the same
            // relation can be reused instead of adding a second link row.
            var links = dal.GetLinks(from, to).ToList();
            int existingLink = -1;
            if (links.Count > 0)
            {
                var hists = dal.GetLinksHistory(links.Select(a => a.IdlinkObjects));
                foreach (var prevlink in links)
                {
                    if (prevlink.IdtypeObjectLink == rel)
                    {
                        // A matching link with an open history record is already installed and
                        // cannot be installed twice. A matching link whose records are all closed
                        // is reused, so that relinking 4 to 9 with the same relation adds a new
                        // history record to the old link id.
                        if (hists[prevlink.IdlinkObjects].Any(hist => hist.IdLinkObjects == prevlink.IdlinkObjects && (hist.TimeUninstall == null)))
                            throw new AssException("Невозможно установить связь для объекта т.к. она уже была установлена!");
                        existingLink = prevlink.IdlinkObjects;
                        break;
                    }
                }
            }
            //Связь может уже существовать, тогда создаем только запись в истории.
            if (existingLink == -1)
            {
                existingLink = dal.AddLinkObjects(new TblLinkObjects
                    {
                        IdobjectFrom = from,
                        IdobjectTo = to,
                        IdtypeObjectLink = rel
                    });
            }
            // Each install, new or reused, gets its own history record holding the coefficient and
            // time range.
            dal.AddLinkObjectsTime(new TblLinkObjectsTime
                {
                    IdLinkObjects = existingLink,
                    Coef = coef,
                    TimeInstall = timeInstall,
                    TimeUninstall = timeUninstall
                });
            return existingLink;
        }

        /// <summary>
        /// Loads links going from the to object back to the from object and reports whether any of
        /// them has a history record with no uninstall time.
        /// </summary>
        private bool HasAliveLinks(int from, int to, IDal dal)
        {
            var links = dal.GetLinks(to, from).ToList();
            if (links.Count == 0)
                return false;
            var hists = dal.GetLinksHistory(links.Select(l => l.IdlinkObjects));
            return hists.Any(l => l.Value.Any(l2 => !l2.TimeUninstall.HasValue));
        }

        /// <summary>
        /// Разорвать связи между объектами
        /// </summary>
        public void UninstallLinks(IEnumerable<LinkObjectRemoveArgs> links)
        {
            // Every listed link is uninstalled in one transaction, together with any cascading
            // object removal it causes.
            DoInTransaction(dal =>
                {
                    foreach (var l in links)
                    {
                        UninstallLink(l, dal);
                    }
                });
        }

        /// <summary>
        /// Навсегда удалить связи
        /// </summary>
        public void RemoveLinksForever(IEnumerable<int> linksIds)
        {
            // Physically deletes the given links in one transaction; no object cascade is done
            // here.
            DoInTransaction(dal => dal.RemoveLinksForever(linksIds));
        }

        /// <summary>
        /// Each update goes straight to the DAL with no transaction and no lock, so a failure
        /// partway leaves the earlier updates applied.
        /// </summary>
        public void UpdateLinksHistory(IEnumerable<LinkObjectUpdateArgs> links)
        {
            using (var dal = OpenDal())
            {
                foreach (var l in links)
                {
                    dal.UpdateLinkHistory(l);
                }
            }
        }

        /// <summary>
        /// An object counts as still attached while any incoming link has a history record without
        /// an uninstall time.
        /// </summary>
        private bool IsObjectHaveAliveLinksTo(int objId, IDal dal)
        {
            var links = GetLinks(objId, false, dal).ToList();
            return links.Any(l2 => l2.TimeUninstall == null);
        }

        private void UninstallLink(LinkObjectRemoveArgs link, IDal dal)
        {
            if (link.LinkId <= 0)
            {
                //Ошибка аргументов
                throw new AssException($"arguments for link objects incorrect linkId {link.LinkId}  ");
            }
            // The link row is read before uninstalling, because its IdobjectTo is needed for the
            // cascade check below.
            var dbLink = dal.GetLinkByIdLink(link.LinkId);
            // Uninstalling must come before the check below; otherwise this link would still count
            // as alive and the target would never be removed.
            dal.UninstallLink(link.LinkId, link.TimeUninstall);

            // A target left with no open incoming links is soft-removed at the same time, and that
            // removal cascades further down.
            if (!IsObjectHaveAliveLinksTo(dbLink.IdobjectTo, dal))
            {
                RemoveObjectRecurse(new RemoveObjectArgs() {Id = dbLink.IdobjectTo, TimeUninstall = link.TimeUninstall}, dal);
            }
        }

        /// <summary>
        /// Each id is removed in its own transaction, so a failure keeps the removals that were
        /// already committed and stops the loop.
        /// </summary>
        public void RemoveObjectsForever(IEnumerable<int> ids)
        {
            foreach (var id in ids)
            {
                // Copies the loop variable so that the lambda captures the id of this pass.
                var id1 = id;
                DoInTransaction(dal => { RemoveObjectForeverRecurse(id1, dal); });
            }
        }

        /// <summary>
        /// Deletes the object, then recurses into each former child that has no links pointing to
        /// it at all. Example: for A to B and C to B, deleting A removes A to B, but C to B
        /// remains, so B is kept.
        /// </summary>
        private void RemoveObjectForeverRecurse(int id, IDal dal)
        {
            foreach (var childId in RemoveObjectForever(id, dal))
            {
                if (!IsObjectHaveAnyLinksTo(childId, dal))
                    RemoveObjectForeverRecurse(childId, dal);
            }
        }

        /// <summary>
        /// Counts incoming links whatever their history, so a child reached only by uninstalled
        /// links still stops the recursion.
        /// </summary>
        private bool IsObjectHaveAnyLinksTo(int objId, IDal dal)
        {
            var links = GetLinks(objId, false, dal).ToList();
            return links.Count > 0;
        }

        /// <summary>
        /// Deletes the object's links, then its properties, then the object row, and returns the
        /// child ids gathered before the links were dropped.
        /// </summary>
        private IEnumerable<int> RemoveObjectForever(int id, IDal dal)
        {
            var ids = RemoveObjectLinksForever(id, dal);
            var props = dal.GetProperties(id);
            if (props != null)
            {
                // Reuses the sequence when it is already a list, to avoid enumerating it twice.
                var props0 = (props as IList<TblProperties>) ?? props.ToList();
                if (props0.Count > 0)
                    dal.RemoveProperties(props0.Select(p => p.IdProperty));
            }
            dal.RemoveObjectForever(id);
            return ids;
        }

        /// <summary>
        /// Навсегда удалить связи объекта
        /// </summary>
        /// <param name="idObject"></param>
        /// <returns></returns>
        private List<int> RemoveObjectLinksForever(int idObject, IDal dal)
        {
            // Outgoing link targets that still exist as objects are collected as children; links
            // in both directions are then deleted in one call.
            List<int> objectRemoveTo = new List<int>();
            List<int> linksToRemove = new List<int>();

            var links = GetLinks(idObject, true, dal).ToList();
            if (links.Count > 0)
            {
                // GetObjects runs on the same IDal, so only targets still present in this
                // transaction are returned; a link with several history records makes the same id
                // appear several times.
                var objs = GetObjects(links.Select(l => l.ObjectId).ToList(), dal);
               
                objectRemoveTo.AddRange(objs.Select(o => o.Id));
                linksToRemove.AddRange(links.Select(l => l.LinkId).ToList());
            }

            links = GetLinks(idObject, false, dal).ToList();
            if (links.Count > 0)
            {
                linksToRemove.AddRange(links.Select(l => l.LinkId).ToList());
            }
            if (linksToRemove.Count > 0)
                dal.RemoveLinksForever(linksToRemove);
            return objectRemoveTo;
        }

        /// <summary>
        /// Soft removal: each argument gets its own transaction, and a failure keeps the objects
        /// already removed.
        /// </summary>
        public void RemoveObjects(IEnumerable<RemoveObjectArgs> args)
        {
            foreach (var removeArgs in args)
            {
                var args1 = removeArgs;
                DoInTransaction(dal => { RemoveObjectRecurse(args1, dal); });
            }
        }

        /// <summary>
        /// Marks the object removed and closes its open links, then recurses into each child that
        /// no longer has an open incoming link, passing the same uninstall time down.
        /// </summary>
        private void RemoveObjectRecurse(RemoveObjectArgs args, IDal dal)
        {
            foreach (var childId in RemoveObject(args, dal))
            {
                if (!IsObjectHaveAliveLinksTo(childId, dal))
                    RemoveObjectRecurse(new RemoveObjectArgs() {Id = childId, TimeUninstall = args.TimeUninstall}, dal);
            }
        }

        /// <summary>
        /// Links are closed before the object is marked removed, using the same uninstall time for
        /// both.
        /// </summary>
        private IEnumerable<int> RemoveObject(RemoveObjectArgs args, IDal dal)
        {
            var ids = RemoveObjectLinks(args.Id, args.TimeUninstall, dal);
            dal.RemoveObject(args.Id, args.TimeUninstall);
            return ids;
        }


        /// <summary>
        /// Closes every open link of the object in both directions at uninstallTime and returns the
        /// targets of the open outgoing links that are not already deleted; closed links are not
        /// touched again.
        /// </summary>
        private List<int> RemoveObjectLinks(int idObject, DateTime uninstallTime, IDal dal)
        {
            List<int> objectRemoveTo = new List<int>();
            List<int> linksToUninstall = new List<int>();

            var links = GetLinks(idObject, true, dal).ToList();
            if (links.Count > 0)
            {
                // Only history entries without an uninstall time count, so a link already closed
                // gives no child and is not uninstalled twice.
                var links0 = links.Where(l => l.TimeUninstall == null).ToList();
                if (links0.Count > 0)
                {
                    var objs = GetObjects(links0.Select(l => l.ObjectId).ToList(), dal);
                    objectRemoveTo.AddRange(objs.Where(o => !o.IsDeleted).Select(o => o.Id));
                }
                linksToUninstall.AddRange(links0.Select(l => l.LinkId).ToList());
            }

            links = GetLinks(idObject, false, dal).ToList();
            if (links.Count > 0)
            {
                linksToUninstall.AddRange(links.Where(l => l.TimeUninstall == null).Select(l => l.LinkId).ToList());
            }

            if (linksToUninstall.Count > 0)
                dal.UninstallLinks(linksToUninstall, uninstallTime);

            return objectRemoveTo;
        }

        /// <summary>
        /// Only the name can be changed; the type and the links stay as they are.
        /// </summary>
        private void UpdateObject(UpdateObjectArgs updates, IDal dal)
        {
            dal.UpdateObject(updates.Id, updates.NewName);
        }

        /// <summary>
        /// All renames in the batch share one transaction.
        /// </summary>
        public void UpdateObjects(IEnumerable<UpdateObjectArgs> objects)
        {
            DoInTransaction(dal =>
                {
                    foreach (var o in objects)
                    {
                        UpdateObject(o, dal);
                    }
                });
        }

        /// <summary>
        /// Unlike the other batch writes, each property update has its own transaction, so one
        /// failure keeps the updates that came before it.
        /// </summary>
        public void UpdateProperties(IEnumerable<UpdatePropertyArgs> properties)
        {
            foreach (var p in properties)
            {
                DoInTransaction(dal =>
                    {
                        UpdateProperty(p, dal);
                    });
            }
        }

        public void RemoveProperties(IEnumerable<int> ids)
        {
            // All ids are removed in one DAL call within one transaction.
            DoInTransaction(dal => { dal.RemoveProperties(ids); });
        }

        private void UpdateProperty(UpdatePropertyArgs updateArgs, IDal dal)
        {
            //Если свойство не БЛОБ то обновляем таблицу PROPERTIES
            if (IsBlob(updateArgs.PropertyTypeId, dal) == false)
            {
                UpdateNotBlobProperty(updateArgs, dal);
            }
            //Если свойство БЛОБ сохраняем, как БЛОБ
            else
            {
                UpdateBlobProperty(updateArgs, dal);
            }
        }

        /// <summary>
        /// Throws when the object has no property of that type. When the stored property keeps
        /// history, the old value, quality and timestamp are copied into the history table before
        /// being overwritten, so this read must happen before UpdateProperty.
        /// </summary>
        private void UpdateNotBlobProperty(UpdatePropertyArgs updateArgs, IDal dal)
        {
            var dbProps = dal.GetPropertyByType(updateArgs.ObjectId, updateArgs.PropertyTypeId);
            if (dbProps == null)
                throw new AssException($"Свойство не найдено. IdObject={updateArgs.ObjectId} Type={updateArgs.PropertyTypeId}");
            if (dbProps.IsHistory != null && dbProps.IsHistory.Value)
                dal.AddHistoryProperty(new TblHistoryChangeProperties
                    {
                        IdProperty = dbProps.IdProperty,
                        PropertyValue = dbProps.PropertyValue,
                        Quality = dbProps.Quality,
                        TimeStamp = dbProps.TimeStamp
                    });
            dal.UpdateProperty(updateArgs.ObjectId,
                updateArgs.PropertyTypeId,
                updateArgs.Value,
                (int)updateArgs.Quality,
                updateArgs.Timestamp);
        }

        /// <summary>
        /// The blob value is written to the blob table, and the property row gets a null value with
        /// the new quality and timestamp.
        /// </summary>
        private void UpdateBlobProperty(UpdatePropertyArgs updateArgs, IDal dal)
        {
            var dalProp = dal.GetPropertyByType(updateArgs.ObjectId, updateArgs.PropertyTypeId);
            if (dalProp == null)
                throw new AssException($"Свойство не найдено. IdObject={updateArgs.ObjectId} Type={updateArgs.PropertyTypeId}");
            // The new timestamp is set on the row object first, because SetBlobValue stamps the
            // blob with prop.TimeStamp.
            dalProp.TimeStamp = updateArgs.Timestamp;
            SetBlobValue(dalProp, updateArgs.Value, dal);
            dal.UpdateProperty(updateArgs.ObjectId,
                updateArgs.PropertyTypeId,
                null,
                (int)updateArgs.Quality,
                updateArgs.Timestamp);
        }

        /// <summary>
        /// Добавить свойство объекта
        /// </summary>
        private int AddProperty(int idobject, PropertyArgs arg, IDal dal)
        {
            // With no definition found, which always happens under SqlCe, the property is stored
            // as plain and IsHistory is null.
            var propDef = GetPropertyDefinition(arg.PropertyDefinitionId, dal);
            if (propDef == null || propDef.IsBlob != true)
            {
                //Обычное свойство
                var prop = new TblProperties
                    {
                        IdObjectParent = idobject,
                        PropertyValue = arg.Value,
                        IdTypeProperty = arg.PropertyDefinitionId,
                        TimeStamp = arg.Timestamp,
                        Quality = (int)arg.Quality,
                        IsHistory = propDef?.IsHistory
                    };
                return dal.AddProperty(prop);
            }
            else
            {
                //БЛОБ  
                var prop = new TblProperties
                    {
                        IdObjectParent = idobject,
                        IdTypeProperty = arg.PropertyDefinitionId,
                        TimeStamp = arg.Timestamp,
                        Quality = (int)arg.Quality,
                        IsHistory = propDef?.IsHistory
                    };
                // The property row is added first because its new id is the key of the blob; Value
                // must be a byte array, or the cast throws and the transaction rolls back.
                var idProp = dal.AddProperty(prop);
                prop.IdProperty = idProp;
                dal.AddBlob(idProp, (byte[])arg.Value, arg.Timestamp);
                return idProp;
            }
        }

        /// <summary>
        /// Stores a blob for an existing property, passing the property's history flag on to the
        /// DAL. The SqlCe provider is refused, and the value's runtime type must be exactly byte
        /// array; a null value throws on GetType.
        /// </summary>
        private void SetBlobValue(TblProperties prop, object value, IDal dal)
        {
            if (dal.Provider == EProvider.SqlCe)
                throw new AssException("SqlCe не поддерживает блобы!");
            if (value.GetType() != typeof(byte[]))
                throw new AssException("Ошибка! Записываемое в БЛОБ значение должно быть byte[]!");
            dal.UpdateBlob(prop.IdProperty, (byte[])value, prop.TimeStamp, prop.IsHistory != null && prop.IsHistory.Value);
        }

        /// <summary>
        /// Collects history for all current properties of the object in one query, and converts it
        /// after the IDal is closed.
        /// </summary>
        public IEnumerable<PropertyHistory> GetObjectPropertiesHistory(int objectId)
        {
            IEnumerable<TblHistoryChangeProperties> history;
            using (var dal = OpenDal())
            {
                var props = dal.GetProperties(objectId);
                history = dal.GetPropertiesHistory(props.Select(p => p.IdProperty));
            }
            return history.Select(ConvPropertyHistory).ToList();
        }

        /// <summary>
        /// The stored ticks are kept and only marked as UTC, with no time zone conversion; Quality
        /// is cast through short into the Quality enum.
        /// </summary>
        private PropertyHistory ConvPropertyHistory(TblHistoryChangeProperties p)
        {
            return new PropertyHistory
                {
                    Id = p.IdProperty,
                    Value = p.PropertyValue,
                    Timestamp = new DateTime(p.TimeStamp.Ticks, DateTimeKind.Utc),
                    Quality = (Quality)(short)p.Quality
                };
        }

        /// <summary>
        /// Each blob property is read through a separate IDal opened by GetProperty, so many blobs
        /// mean many connections.
        /// </summary>
        public IEnumerable<PropertyBase> GetProperties(int objectId)
        {
            IEnumerable<TblProperties> dalProps;
            using (var dal = OpenDal())
            {
                dalProps = dal.GetProperties(objectId);
            }
            return dalProps.Select(GetProperty).ToList();
        }

        public IEnumerable<ObjectProperty> GetProperties(IEnumerable<int> objectsIds)
        {
            IEnumerable<TblProperties> dalProps;
            using (var dal = OpenDal())
            {
                dalProps = dal.GetProperties(objectsIds);
            }
            // GetObjectProperties is an iterator, so its database work runs when the result is
            // enumerated and runs again on each enumeration.
            return GetObjectProperties(dalProps);
        }

        /// <summary>
        /// Returns stored values as they are, with no blob lookup, so blob properties come back
        /// with their property row value.
        /// </summary>
        public IEnumerable<PropertyBase> GetPropertiesValues(IEnumerable<int> propsIds, bool getHistory)
        {
            IEnumerable<TblProperties> dalProps;
            using (var dal = OpenDal())
            {
                dalProps = dal.GetPropertiesByIds(propsIds);
            }
            return dalProps.Select(ob => new PropertyBase
            {
                Id = ob.IdProperty,
                DefinitionId = ob.IdTypeProperty,
                Timestamp = new DateTime(ob.TimeStamp.Ticks, DateTimeKind.Utc),
                Quality = (Quality)(short)ob.Quality,
                Value = ob.PropertyValue
            });
        }

        /// <summary>
        /// Prefetches all blob values for the blob properties in one query, keyed by IdBlob, which
        /// matches the property id used when the blob was added; items are then produced lazily.
        /// </summary>
        private IEnumerable<ObjectProperty> GetObjectProperties(IEnumerable<TblProperties> dalProps)
        {
            Dictionary<int, TblBlobs> blobsCache = null;
            using (var dal = OpenDal())
            {
                var blobIds = dalProps.Where(dp => IsBlob(dp.IdTypeProperty, dal)).Select(dp => dp.IdProperty).ToArray();
                if (blobIds != null && blobIds.Any())
                {
                    blobsCache = dal.GetBlobs(blobIds).ToDictionary(b => b.IdBlob);
                }
            }
            foreach (var r in dalProps)
            {
                yield return GetObjectProperty(r, blobsCache);
            }

        }

        private ObjectProperty GetObjectProperty(TblProperties ob, Dictionary<int, TblBlobs> blobsCache)
        {
            // Reading a blob property whose blob is missing from the cache or the database creates
            // an empty blob stamped with the current UTC time, so this read can write to the
            // database.
            if (IsBlob(ob.IdTypeProperty))
            {
                TblBlobs blob;
                if (blobsCache == null || !blobsCache.TryGetValue(ob.IdProperty, out blob))
                {
                    using (var dal = OpenDal())
                    {
                        blob = dal.GetBlob(ob.IdProperty);
                        if (blob == null)
                        {
                            byte[] value = new byte[] { };
                            DateTime time = DateTime.Now.ToUniversalTime();
                            dal.AddBlob(ob.IdProperty, value, time);
                            blob = new TblBlobs
                                {
                                    BlobValue = value,
                                    TimeStamp = time
                                };
                        }
                    }
                }
                // For blobs the value and timestamp come from the blob record, while the id,
                // quality and owner come from the property row.
                return new ObjectProperty
                    {
                        Id = ob.IdProperty,
                        DefinitionId = ob.IdTypeProperty,
                        Timestamp = new DateTime(blob.TimeStamp.Ticks, DateTimeKind.Utc),
                        Quality = (Quality)(short)ob.Quality,
                        Value = blob.BlobValue,
                        OwnerId = ob.IdObjectParent
                    };
            }
            return new ObjectProperty
                {
                    Id = ob.IdProperty,
                    DefinitionId = ob.IdTypeProperty,
                    Timestamp = new DateTime(ob.TimeStamp.Ticks, DateTimeKind.Utc),
                    Quality = (Quality)(short)ob.Quality,
                    Value = ob.PropertyValue,
                    OwnerId = ob.IdObjectParent
                };
        }

        private ObjectProperty GetObjectProperty(TblProperties ob)
        {
            return GetObjectProperty(ob, null);
        }

        /// <summary>
        /// Plain properties are mapped directly; blob properties open an IDal, add an empty blob if
        /// none exists and read it back, so the returned timestamp is the stored one.
        /// </summary>
        private PropertyBase GetProperty(TblProperties ob)
        {
            if (IsBlob(ob.IdTypeProperty) == false)
            {
                return new PropertyBase
                    {
                        Id = ob.IdProperty,
                        DefinitionId = ob.IdTypeProperty,
                        Timestamp = new DateTime(ob.TimeStamp.Ticks, DateTimeKind.Utc),
                        Quality = (Quality)(short)ob.Quality,
                        Value = ob.PropertyValue
                    };
            }
            else
            {
                using (var dal = OpenDal())
                {
                    var blob = dal.GetBlob(ob.IdProperty);
                    if (blob == null)
                    {
                        dal.AddBlob(ob.IdProperty, new byte[] { }, DateTime.Now.ToUniversalTime());
                        blob = dal.GetBlob(ob.IdProperty);
                    }
                    return new PropertyBase
                        {
                            Id = ob.IdProperty,
                            DefinitionId = ob.IdTypeProperty,
                            Timestamp = new DateTime(blob.TimeStamp.Ticks, DateTimeKind.Utc),
                            Quality = (Quality)(short)ob.Quality,
                            Value = blob.BlobValue
                        };
                }
            }
        }

        /// <summary>
        /// Under the SqlCe provider no definitions are used, so every property counts as plain and
        /// without history. Otherwise the cache is filled from all library property types on first
        /// call, using the caller's IDal when one is given, and an unknown id returns null.
        /// </summary>
        private TblLibTypeProperties GetPropertyDefinition(int idTypeProperty, IDal dal = null)
        {
            if (_dalFactory is SqlDalFactory)
                if ((_dalFactory as SqlDalFactory).Provider == EProvider.SqlCe)
                    return null;
            if (_propertiesDefinitionCache == null)
            {
                if (dal == null)
                    using (dal = OpenDal())
                    {
                        _propertiesDefinitionCache = LoadLibTypeProperties(dal);
                    }
                else
                {
                    _propertiesDefinitionCache = LoadLibTypeProperties(dal);
                }
            }
            TblLibTypeProperties r = null;
            _propertiesDefinitionCache.TryGetValue(idTypeProperty, out r);
            return r;
        }

        /// <summary>
        /// A missing definition or a null IsBlob flag both mean not a blob.
        /// </summary>
        private bool IsBlob(int idTypeProperty, IDal dal = null)
        {
            var prop = GetPropertyDefinition(idTypeProperty, dal);
            if (prop != null)
                if (prop.IsBlob != null)
                    return prop.IsBlob.Value;
            return false;
        }
        /// <summary>
        /// Indexing by IdTypeProperty means a repeated id keeps the last row read.
        /// </summary>
        private Dictionary<int, TblLibTypeProperties> LoadLibTypeProperties(IDal dal)
        {
            Dictionary<int, TblLibTypeProperties> dic = new Dictionary<int, TblLibTypeProperties>();
            foreach (var p in dal.GetLibTypeProperties(null))
            {
                dic[p.IdTypeProperty] = p;
            }
            return dic;
        }
    }
}
