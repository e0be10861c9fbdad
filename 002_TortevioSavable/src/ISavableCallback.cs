/*
 * Lets the host resolve type names and find root objects by type string and ID.
 */
using System;

namespace Tortevio.Savable
{
    public interface ISavableCallback
    {
        (Type typ, ISavable savable) GetRootObject(string typeString, string typeID);

        Type GetTypeFromString(string typeString);
    }
}
