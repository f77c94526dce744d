/*
 * Declares a predicate type that takes a parent object and a relation.
 */
using Grid;

namespace RightLogic
{
	internal delegate bool FnIsSupportNewNodes(IObjectBase parent, IObjectRelation rel);
}
