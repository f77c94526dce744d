/*
 * Counts open change sessions under a single lock; InProgressChange is true only above one, so a
 * single open session counts as idle. StopForClients pins the count high until ClearClients resets
 * it to zero.
 */
namespace TalriVex
{
	public class LockerClients
	{
		public bool InProgressChange { get { return CountClients > 1; } }

		protected int _countClients = 0;
		/// <summary>
		/// Замок для флага, что есть подключение ⇒ изменений будет много ⇒ 
		/// запрашивать PostChange не натурально ⇒ нужно дождаться конца
		/// </summary>
		protected readonly object _lockEnterChange = new object();

		public int CountClients
		{
			get 
			{ 
                lock (_lockEnterChange)
                {
                    return _countClients;
                }
			}
		}

		/// <summary>
		/// Returns the count as it was before the increment.
		/// </summary>
		public int PostIncrementClients()
		{
			lock (_lockEnterChange)
			{
				return _countClients++;
			}
		}

        /// <summary>
        /// Never goes below zero; returns the new count.
        /// </summary>
        public int DecrementClient()
        {
            lock (_lockEnterChange)
            {
                if (_countClients > 0)
                    _countClients--;
                return _countClients;
            }
        }

        public void ClearClients()
        {
            lock (_lockEnterChange)
            {
                _countClients = 0;
            }
        }

        public void StopForClients()
        {
            lock (_lockEnterChange)
            {
                _countClients = 1000000;
            }
        }
	}
}
