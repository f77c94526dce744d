namespace Grid
{
    /// <summary>
    /// Implicit values 0..6 follow declaration order; reordering members changes stored or
    /// serialized values.
    /// </summary>
    public enum TLGroupType
    {
        /// <summary>
        /// Группировка по типам Grid.TypeID
        /// </summary>
        GroupByTypes,
        /// <summary>
        /// Группировка по производителям счетчиков
        /// </summary>
        GroupByFactorys,
        /// <summary>
        /// Группировка по имениам
        /// </summary>
        GroupByNames,
        /// <summary>
        /// Группирует по наименованию группы
        /// </summary>
        GroupByGroups,
        /// <summary>
        /// Групприует по функциональности
        /// </summary>
        GroupByFunctions,
        GroupByPhases,
        GroupByObjects
    }
}
