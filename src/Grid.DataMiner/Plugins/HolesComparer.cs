using System.Collections.Generic;
using Grid.Measures;

namespace Grid.DataMiner.Plugins
{
    /// <summary>
    /// Для сравнения объектов на равенство
    /// </summary>
    class HolesComparer : IEqualityComparer<MeteringHole>
    {
        /// <summary>
        /// Объекты равны, если у них свойства Begin End IdObject IntervalType и фаза равны попарно
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public bool Equals(MeteringHole x, MeteringHole y)
        {   
            // Both values being the same reference, including both null, count as equal; if only
            // one is null, the property access below throws.
            if (ReferenceEquals(x, y))
                return true;

            // The measure type is compared only by phase, so two types that map to the same phase
            // count as the same hole.
            return 
                x.Begin == y.Begin &&
                x.End == y.End &&
                x.Identity.IdObject == y.Identity.IdObject &&
                x.Identity.IntervalType == y.Identity.IntervalType &&
                x.Identity.Type.ToPhase() == y.Identity.Type.ToPhase();
        }

        public int GetHashCode(MeteringHole obj)
        {
            // Each field that takes part in Equals is XORed in, phase included, so equal holes
            // always get equal hashes.
            var result = 
                obj.Identity.IdObject.GetHashCode() ^
                obj.Begin.GetHashCode() ^
                obj.End.GetHashCode() ^
                obj.Identity.IntervalType.GetHashCode() ^
                obj.Identity.Type.ToPhase().GetHashCode();

            return result;
        }
    }
}
