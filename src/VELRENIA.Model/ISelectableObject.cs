/*
 * Object with expand and select state that exposes SelectedChanged and keeps the tags of its
 * chosen children.
 */
using System;
using System.Collections.Generic;
using Grid;

namespace VELRENIA.Model
{
    public interface ISelectableObject : IObjectBase
    {
        bool IsExpanded { get; set; }
        bool Selected { get; set; }
        IEnumerable<TagID> SelectedChildTags { get; set; }

        event EventHandler<ObjectSelectedChangedArgs> SelectedChanged;
    }
}
