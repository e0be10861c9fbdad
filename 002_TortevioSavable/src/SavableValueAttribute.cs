/*
 * Attribute for properties that carries a numeric ID, a Type and an optional Name; properties that
 * override the marked one in derived classes do not inherit it.
 */
using System;

namespace Tortevio.Savable
{
    [AttributeUsage(AttributeTargets.Property, Inherited = false)]
    public class SavableValueAttribute : Attribute
    {
        public SavableValueAttribute(long id, Type type, string name = null)
        {
            this.ID = id;
            this.Name = name;
            this.Type = type;
        }

        public long ID { get; set; }
        public string Name { get; set; }
        public Type Type { get; set; }
    }
}
