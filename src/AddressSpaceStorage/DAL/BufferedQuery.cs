using System;
using System.Text;

namespace AddressSpaceStorage.DAL
{
    /// <summary>
    /// Формирует запросы, каждый из которых имеет размер не больше ~MaxSize
    /// (исключительный случай может быть, когда размер приходящего кэша больше, чем MaxSize)
    /// для более надёжной отправки их на сервер БД
    /// </summary>
    public class BufferedQuery
    {
        private readonly int _maxSize; //макс размер сообщения в байтах

        private readonly string _beginOfNewQuery;
        private readonly Action<string> _flushAction;

        /// <param name="maxSize">макс размер сообщения в байтах</param>
        /// <param name="beginOfNewQuery">строка, которую записываем вначале</param>
        /// <param name="flushAction">действие, которое совершаем перед отправкой запроса</param>
        public BufferedQuery(int maxSize, string beginOfNewQuery, Action<string> flushAction)
        {
            _maxSize = maxSize;
            _beginOfNewQuery = beginOfNewQuery;
            _flushAction = flushAction;
            _query = new StringBuilder(_beginOfNewQuery);
        }

        readonly StringBuilder _query;

        /// <summary>
        /// добавляем строку в запрос, при необходимости отправляя запрос на сервер
        /// </summary>
        /// <param name="q">запрос</param>
        public void AddQuery(string q)
        {
            if (_query.Length + q.Length >= _maxSize)
            {
                _flushAction(_query.ToString()); //отправляем
                _query.Clear();
                _query.Append(_beginOfNewQuery);
            }

            _query.Append(q);
        }

        /// <summary>
        /// отправляем запрос, даже если размер меньше _maxSize 
        /// и очищаем объект
        /// </summary>
        public void Flush()
        {
            if (_query.Length > (_beginOfNewQuery == null ? 0 : _beginOfNewQuery.Length))
                _flushAction(_query.ToString());
            _query.Clear(); //освобождаем память
        }
        /// <summary>
        ///Очищае объект, ничего не отправляя
        /// </summary>
        public void Clear()
        {
            _query.Clear();

        }

    }
}
