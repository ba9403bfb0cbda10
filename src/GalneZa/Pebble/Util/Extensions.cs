using System.Collections.Generic;

namespace GalneZa.Pebble.Util
{
    public static class Extensions
    {
        /// <summary>
        /// Adds items one by one, so a set ignores duplicates while a list keeps them.
        /// </summary>
        public static void AddAll<T>(this ICollection<T> collection, IEnumerable<T> newItems){
            foreach (T item in newItems) 
            {
                collection.Add (item);
            }
        }
        //Assists with the finding of keys inside of a Dictionary.KeyCollection by comparing each key with Equals.
        public static bool Contains<T,V>(this Dictionary<T,V>.KeyCollection collection, T Key){
            foreach (T item in collection) {
                if(Key != null && Key.Equals(item))
                    return true;
            }
            return false;
        }
    }
}
