/*
 * Declares a Map subclass whose empty constructor only runs the base Map constructor.
 */
using Xamarin.Forms.Maps;

namespace App2.Views
{
    public class UnitMap : Map
    {
        public UnitMap()
        {
        }
    }
}
