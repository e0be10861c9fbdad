/*
 * Holds the callback that object links use to find root objects and types.
 */
namespace Tortevio.Savable
{
    public static class SavableOptions
    {
        public static ISavableCallback SavableCallback { get; set; }
    }
}
