using System;

namespace Grid.DataMiner
{
    /// <summary>
    /// Carries the new miner state only; the previous state is not included.
    /// </summary>
    public class MinerStateChangedArgs : EventArgs
    {
        public State State { get; private set; }

        /// <summary>
        /// Конструктор события, описывающего изменение состояния майнера
        /// </summary>
        /// <param name="state">Новое состояние майнера</param>
        public MinerStateChangedArgs(State state)
        {
            State = state;
        }
    }
}
