/*
 * Marks the field or property whose value identifies an object in object-link paths.
 */
using System;

namespace Tortevio.Savable
{
    public class SavableIDAttribute : Attribute
    {
        public SavableIDAttribute()
        {
        }
    }
}
