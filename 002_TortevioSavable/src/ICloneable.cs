/*
 * Declares cloning of an object into a copy attached to a given parent.
 */
using System;

namespace Tortevio.Savable
{
    public interface ICloneable<T>
    {
        T Clone(ISavable parent);
    }
}
