/*
 * Entity type whose only member is a settable long Id property.
 */
using UnityEngine;
using SQLite4Unity3d;

namespace GalneZa.Pebble.Client.State
{
    public class GameStateEntity
    {
        public long Id
        {
            get;
            set;
        }
    }
}
