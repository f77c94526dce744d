/*
 * Reacts to address-space events by counting nested change sessions in a LockerClients instance
 * and deferring follow-up work until the outermost change ends. Link-created events pick matching
 * handlers from _dictionaryLinkObjects and either run them at once or queue them in
 * _actionsLinkObjects. OnChangeEnd then drains that queue, asks _coreProp for pending work,
 * refreshes reserve-channel lists when flagged and applies queued wizard parameters, restarting
 * after each step that reports more work. A load sets the counter high at its start and resets it
 * to zero at its end, so everything queued during loading runs once afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grid;
using TalriVex.Static;
using TalriVex.Internal;

namespace TalriVex
{
    public class Core : General
    {
        /// <summary>
        /// Замок для установки и сброса флага, что есть подключение ⇒ изменений будет много ⇒  
        /// запрашивать PostChange не натурально ⇒ нужно дождаться конца
        /// </summary>
        protected LockerClients _locker;

        /// <summary>
        /// Интервал опроса Locker-а изменения перед вызовом OnChange. Иначе при большом потоке изменений 
        /// значений параметров все страдает.
        /// </summary>
        private const int _DELAY = 100;

        /// <summary>
        /// Supplies steps for OnChangeEnd: RunBeforeChange returning true means work was done and
        /// the loop restarts, and RefreshEnumForSettingsReserveChannel runs when the
        /// reserve-channel flag is set.
        /// </summary>
        protected IActionProperty _coreProp;
        /// <summary>
        /// Загрузчик
        /// </summary>
        protected IAddressSpaceCommon FAddressSpace;
        /// <summary>
        /// Признак необходимости обновления списков резервных каналов связи
        /// </summary>
        protected bool _isNeedRefreshReserveChannelsProp;

        protected delegate void FnOnDeleteObject(IObject parent, IObject obj);

        protected delegate void FnClearCollections();

        /// <summary>
        /// Выполнение действия на событие "перед удалением объекта"
        /// </summary>
        protected FnOnDeleteObject HandlerBeforeObjectDelete;

        /// <summary>
        /// Выполнение действия на событие "удалё объект"
        /// </summary>
        protected FnOnDeleteObject HandlerObjectDeleted;

        /// <summary>
        /// Выполнение действия на событие "очистка коллекций"
        /// </summary>
        protected FnClearCollections HandlerClearCollections;

        public delegate void FnObjectEvent(IObject parent, IObject child);
        protected delegate bool FnObjectSelect(IObject parent, IObject child);

        /// <summary>
        /// Maps a predicate on a new link's (parent, child) to the handler run for it; every
        /// matching entry fires when addressSpaceEvents_LinkCreated accepts the link.
        /// </summary>
        protected IDictionary<FnObjectSelect, FnObjectEvent> _dictionaryLinkObjects;

        private bool _pauseReactorProperty = false;
        /// <summary>
        /// While true, OnChangeEnd stops after draining queued link actions; setting false runs
        /// OnChangeEnd at once so the postponed steps are processed.
        /// </summary>
        protected bool PauseReactorProperty
        {
            set
            {
                _pauseReactorProperty = value;
                if (!value)
                {
                    OnChangeEnd("PauseReactorProperty");
                }
            }
        }

        /// <summary>
        /// Forces the counter into its in-progress state before clearing collections, so links
        /// created during loading are queued instead of handled one by one.
        /// </summary>
        protected void addressSpaceEvents_LoadingBegin(object sender, EventArgs e)
        {
            _log.Info("Начало загрузки адресного пространства");
            _locker.StopForClients();
            HandlerClearCollections();
        }

        /// <summary>
        /// Zeroes the counter rather than decrementing it, leaving InProgressChange false so the
        /// following OnChangeEnd can drain everything queued during the load.
        /// </summary>
        protected void addressSpaceEvents_LoadingCompleted(object sender, EventArgs e)
        {
            _log.Info("Загрузка адресного пространства завершена");
            _locker.ClearClients();
            OnChangeEnd("LoadingCompleted");
        }

        protected void addressSpaceEvents_ChangeBegin(object sender, EventArgs e)
        {
            MainChangeBegin("Event ChangeBegin");
        }

        protected void addressSpaceEvents_ChangeEnd(object sender, EventArgs e)
        {
            MainChangeEnd("Event ChangeEnd");
        }

        private void MainChangeBegin(string eventChangeBegin)
        {
            _locker.PostIncrementClients();
        }

        /// <summary>
        /// Runs follow-up work only for the outermost change, before the decrement. Example: two
        /// nested ChangeBegin calls raise the counter to 2; the inner ChangeEnd sees 2 and only
        /// decrements, the outer sees 1, runs OnChangeEnd, then decrements to 0.
        /// </summary>
        private void MainChangeEnd(string eventChangeEnd)
        {
            try
            {
                if (_locker.CountClients <= 1)
                {
                    OnChangeEnd("ChangeEnd");
                }
                _locker.DecrementClient();
            }
            catch (Exception ex)
            {
                ThrowTALSATORError(ex, eventChangeEnd + ": " + ToString());
            }
        }

        /// <summary>
        /// Loops until no step reports more work, returning as soon as a new change opens (counter
        /// above 1). Each step that did something restarts from the link-action queue, so actions
        /// enqueued by handlers are served before the next step. The reserve-channel flag is
        /// cleared only after a successful refresh.
        /// </summary>
        private void OnChangeEnd(string metod)
        {
            while (!_locker.InProgressChange)
            {
                RunBeforeChange();
                if (_locker.InProgressChange)
                    return;
                // When paused, only queued link actions are processed; the remaining steps wait
                // until PauseReactorProperty is set to false.
                if (_pauseReactorProperty)
                    break;
                try
                {
                    if (_coreProp.RunBeforeChange())
                        continue;
                }
                catch (Exception e)
                {
                    ThrowTALSATORError(e, "Event " + metod + ": " + ToString());
                }
                if (_locker.InProgressChange)
                    return;
                if (_isNeedRefreshReserveChannelsProp)
                    try
                    {
                        _coreProp.RefreshEnumForSettingsReserveChannel();
                        _isNeedRefreshReserveChannelsProp = false;
                        continue;
                    }
                    catch (Exception e)
                    {
                        ThrowTALSATORError(e, "Event " + metod + ": " + ToString());
                    }
                if (_locker.InProgressChange)
                    return;
                try
                {
                    if (ApplyWizardParams())
                        continue;
                }
                catch (Exception e)
                {
                    ThrowTALSATORError(e, "Event " + metod + ": " + ToString());
                }
                break;
            }
        }

        /// <summary>
        /// Очистить очередь действий при связи объектов при условии, что никаких сообщений уже нет
        /// </summary>
        /// <returns>false если очередь пуста и нет сообщений</returns>
        private bool RunBeforeChange()
        {
            // The head is taken under the lock but its handler runs with the lock released; the
            // lock is retaken for each removal and lookup, so entries added meanwhile are picked
            // up in the same pass.
            Tuple<FnObjectEvent, LinkCreatedArg> tuple;
            lock (_actionsLinkObjects)
            {
                tuple = _actionsLinkObjects.FirstOrDefault();
            }
            while (tuple != null && tuple.Item1 != null)
            {
                if (_locker.InProgressChange)
                    break;
                lock (_actionsLinkObjects)
                {
                    _actionsLinkObjects.Remove(tuple);
                }
                try
                {
                    RunActors(tuple.Item1, tuple.Item2);
                }
                catch (Exception e)
                {
                    ThrowTALSATORError(e, ToString());
                }
                lock (_actionsLinkObjects)
                {
                    tuple = _actionsLinkObjects.FirstOrDefault();
                }
            }
            lock (_actionsLinkObjects)
                return _actionsLinkObjects.Any();
        }

        /// <summary>
        /// Drains queued wizard calls the same way as the link-action queue, stopping early if a
        /// change opens; returns true when entries remain.
        /// </summary>
        protected bool ApplyWizardParams()
        {
            Tuple<FnWizardParams, IObject, IList<IProperty>> tuple;
            lock (_wizardParams)
            {
                tuple = _wizardParams.FirstOrDefault();
            }
            while (tuple != null)
            {
                if (_locker.InProgressChange)
                    break;
                lock (_wizardParams)
                {
                    _wizardParams.Remove(tuple);
                }
                // The tuple stores the node before the property list while the delegate takes the
                // list first, hence the swapped order.
                tuple.Item1(tuple.Item3, tuple.Item2);
                lock (_wizardParams)
                {
                    tuple = _wizardParams.FirstOrDefault();
                }
            }
            lock (_wizardParams)
                return _wizardParams.Any();
        }

        private void RunActors(FnObjectEvent functor, LinkCreatedArg args)
        {
            functor(args.Link.From, args.Link.To);
        }
        /// <summary>
        /// Filled by addressSpaceEvents_LinkCreated while a change is open; in this class every
        /// access locks the list itself.
        /// </summary>
        protected List<Tuple<FnObjectEvent, LinkCreatedArg>> _actionsLinkObjects = new List<Tuple<FnObjectEvent, LinkCreatedArg>>();
        public delegate void FnWizardParams(IList<IProperty> pars, IObject node);
        protected List<Tuple<FnWizardParams, IObject, IList<IProperty>>> _wizardParams = new List<Tuple<FnWizardParams, IObject, IList<IProperty>>>();

        /// <summary>
        /// Returns the first relation of parentDef whose object has the same ID as childDef, or
        /// null when there is none.
        /// </summary>
        protected IObjectRelation GetIncludeRule(IObjectDefinition parentDef, IObjectDefinition childDef)
        {
            return parentDef.Relations.FirstOrDefault(r => r.Object.ID == childDef.ID);
        }

        /// <summary>
        /// Only links whose source is Source.Load or Source.Проводник trigger handlers. With the
        /// counter at 0 handlers run immediately and OnChangeEnd follows; with any open change or
        /// load they are queued for a later OnChangeEnd.
        /// </summary>
        protected void addressSpaceEvents_LinkCreated(object sender, LinkCreatedArg e)
        {
            try
            {
                var parent = e.Link.From;
                var child = e.Link.To;
                if (e.Source == Source.Load || e.Source == Source.Проводник)
                    foreach (var it in _dictionaryLinkObjects.Where(it => it.Key(parent, child)))
                    {
                        if (_locker.CountClients <= 0)
                            it.Value(parent, child);
                        else
                            lock (_actionsLinkObjects)
                            {
                                _actionsLinkObjects.Add(new Tuple<FnObjectEvent, LinkCreatedArg>(it.Value, e));
                            }
                    }
            }
            catch (Exception ex)
            {
                ThrowTALSATORError(ex, "Event LinkCreated: " + ToString());
            }
            if (_locker.CountClients <= 0)
            {
                OnChangeEnd("LinkCreated");
            }
        }

        /// <summary>
        /// The handler receives null as parent because the event supplies only the object being
        /// deleted.
        /// </summary>
        protected void addressSpaceEvents_BeforeObjectDelete(object sender, ObjectArg e)
        {
            try
            {
                HandlerBeforeObjectDelete(null, e.Object);
            }
            catch (Exception ex)
            {
                ThrowTALSATORError(ex, "BeforeObjectDelete: " + ToString());
            }
        }

        protected void addressSpaceEvents_ObjectDeleted(object sender, ObjectArg e)
        {
            try
            {
                HandlerObjectDeleted(null, e.Object);
            }
            catch (Exception ex)
            {
                ThrowTALSATORError(ex, "ObjectDeleted: " + ToString());
            }
        }
    }
}
