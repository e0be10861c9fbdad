/*
 * Marks an object that carries a SavableSettings collection.
 */
namespace Tortevio.Savable
{
    public interface ISavableSettings
    {
        SavableSettings Settings { get; set; }

    }
}
