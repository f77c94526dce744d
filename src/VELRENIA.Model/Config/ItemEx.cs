/*
 * Extends a parameter-list item with the device property it came from; Clone copies the item and
 * keeps the current name or value wherever null is passed.
 */
using Grid;

namespace VELRENIA.Model.Config
{
    //Элемент списка параметров прибора
    public class ItemEx : Item
    {
        public IPropertyBase Property;


        public ItemEx Clone(object value = null, string name = null)
        {
            return new ItemEx
                       {
                           Name = name ?? Name, 
                           Obis = Obis,
                           Property = Property, 
                           Value = value ?? Value
                       };
        }
    }
}
